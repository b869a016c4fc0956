/*
 * In both enums the low two bits pick the horizontal placement and the next two bits pick the
 * vertical one; AlignmentDefault adds -1 for a default.
 */
namespace Renvaren.Drawing
{
	public enum Alignment
	{
		MiddleCenter = 0,
		MiddleRight = 1,
		MiddleLeft = 2,
		BottomCenter = 4,
		BottomRight = 5,
		BottomLeft = 6,
		TopCenter = 8,
		TopRight = 9,
		TopLeft = 10,
	}

	public enum AlignmentDefault
	{
		Default = -1,
		MiddleCenter = 0,
		MiddleRight = 1,
		MiddleLeft = 2,
		BottomCenter = 4,
		BottomRight = 5,
		BottomLeft = 6,
		TopCenter = 8,
		TopRight = 9,
		TopLeft = 10,
	}
}
