/*
 * Internal bitmap lock modes; only a read mode is defined.
 */
namespace Renvaren.Drawing.Imaging
{
	enum BitmapLockMode
	{
		Read = 0x0001,
	}
}
