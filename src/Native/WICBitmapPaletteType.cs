namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// The explicit values are those of the native WIC constants of the same names, so they must
	/// not be renumbered.
	/// </summary>
	internal enum WICBitmapPaletteType
	{
		// An arbitrary custom palette provided by caller.
		WICBitmapPaletteTypeCustom = 0x00000000,

		// An optimal palette generated using a median-cut algorithm from the colours of the image.
		WICBitmapPaletteTypeMedianCut = 0x00000001,
	}
}
