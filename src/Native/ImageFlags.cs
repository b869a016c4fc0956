namespace Renvaren.Drawing.Imaging
{
	internal enum ImageFlags : uint
	{
		// Specifies that, if the pixel format of the file has an alpha channel, the object should use it.
		HasAlpha = 0x00000002,
	}
}
