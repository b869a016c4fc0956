namespace Renvaren.ImageManager
{
	/// <summary>
	/// Specifies where an <see cref="ImageManager"/> takes its images from.
	/// </summary>
	public enum ImageManagerType
	{
		/// <summary>
		/// Images stored in a .resources file embedded in the assembly.
		/// </summary>
		ResX,
		/// <summary>
		/// Image files in a content folder.
		/// </summary>
		Content,
		/// <summary>
		/// Image files embedded in the assembly as manifest resources.
		/// </summary>
		Embedded,
	}
}
