/*
 * A flag set of text-drawing options; its power-of-two members combine with bitwise OR.
 */
namespace Renvaren.Drawing
{
	[System.Flags]
	public enum DrawStringOptions
	{
		None = 0x00,
		NoClip = 0x01,
		NoWrap = 0x02,
		RightToLeft = 0x04,
		DrawEllipsis = 0x08,
		RestrictSelectedTextToStart = 0x10,
	}
}
