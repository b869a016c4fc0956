/*
 * Image file format choices; their declaration order gives the values zero to three.
 */
namespace Renvaren.Drawing
{
	public enum ImageFormatEx
	{
		Bmp,
		Png,
		Jpeg,
		Gif
	}
}
