/*
 * Bit flags choosing which corners are rounded; All combines the four bits into 0x0F.
 */
namespace Renvaren.Drawing
{
	[System.Flags]
	public enum RoundedCornerStyles
	{
		None =		0x00,
		TopLeft =	0x01,
		TopRight =	0x02,
		BottomLeft = 0x04,
		BottomRight = 0x08,
		All = TopLeft |TopRight| BottomLeft | BottomRight,
	}

}
