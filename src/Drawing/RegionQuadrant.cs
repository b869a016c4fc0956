/*
 * Names the four quadrants of a region; the numbering does not follow declaration order.
 */
namespace Renvaren.Drawing
{
	public enum RegionQuadrant
	{
		TopLeft = 2,
		TopRight = 3,
		BottomRight = 0,
		BottomLeft = 1,
	}
}
