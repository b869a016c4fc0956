namespace Renvaren.ImageManager
{
	/// <summary>
	/// Tells how an image name is resolved: through the manager's own source or a mapped file.
	/// </summary>
	internal enum ImageManagerMappingType
	{
		// The image comes from the image manager's own source (resources, embedded resources or content folder).
		Default,
		// The image comes from a file mapped by name.
		Content,
	}
}
