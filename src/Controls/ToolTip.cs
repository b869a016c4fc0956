/*
 * A two-value enum that selects a tooltip's visual type.
 */
namespace Renvaren.Controls
{
	public enum ToolTipType
	{
		Triangle,
		Dots
	}
}
