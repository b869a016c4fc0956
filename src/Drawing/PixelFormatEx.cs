namespace Renvaren.Drawing
{
	// this enum contains few constants not defined in WM PixelFormats class

	public enum PixelFormatEx{
		Format16bppRgb555 = 0x00021005,
		Format16bppRgb565 = 0x00021006,
		Format24bppRgb = 0x00021808,
		Format32bppRgb = 0x00022009,
		Format32bppArgb = 0x0026200A,
	}

}
