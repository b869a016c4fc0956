/*
 * A two-value orientation choice for fills: horizontal or vertical.
 */
namespace Renvaren.Drawing
{
	public enum FillDirection
	{
		Horizontal,
		Vertical
	}
}
