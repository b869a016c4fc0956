/*
 * Border style choices for controls; each member has an explicit numeric value.
 */
namespace Renvaren.Controls
{
	public enum RenvarenBorderStyle
	{
		None = 0,
		FixedSingle = 1,
		Rounded = 3
	}
}
