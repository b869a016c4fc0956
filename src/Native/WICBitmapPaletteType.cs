namespace Renvaren.Drawing.Imaging
{
	internal enum WICBitmapPaletteType
	{
		// An arbitrary custom palette provided by caller.
		WICBitmapPaletteTypeCustom = 0x00000000,
	}
}
