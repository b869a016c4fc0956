/*
 * Pixel format identifiers packed as bit fields: the low byte is a format index, the second byte
 * is the bits per pixel, and the higher bits are category flags.
 */
namespace Renvaren.Drawing.Imaging
{
	internal enum PixelFormatID
	{
		PixelFormatIndexed = 0x00010000,
		PixelFormatGDI = 0x00020000,
		PixelFormatAlpha = 0x00040000,
		PixelFormatPAlpha = 0x00080000,
		PixelFormatExtended = 0x00100000,
		PixelFormatCanonical = 0x00200000,
		
		/// <summary>
		/// Undefined and DontCare share zero, so converting zero back to a name is ambiguous.
		/// </summary>
		PixelFormatUndefined = 0,
		PixelFormatDontCare = 0,

		PixelFormat1bppIndexed = (1 | (1 << 8) | PixelFormatIndexed | PixelFormatGDI),
		PixelFormat4bppIndexed = (2 | (4 << 8) | PixelFormatIndexed | PixelFormatGDI),
		/// <summary>
		/// For example, 3 | 0x800 | 0x10000 | 0x20000 gives 0x00030803.
		/// </summary>
		PixelFormat8bppIndexed = (3 | (8 << 8) | PixelFormatIndexed | PixelFormatGDI),
		PixelFormat16bppRGB555 = 0x00021005,
		PixelFormat16bppRGB565 = 0x00021006,
		PixelFormat16bppARGB1555 = (7 | (16 << 8) | PixelFormatAlpha | PixelFormatGDI),
		PixelFormat24bppRGB   = 0x00021808,
		PixelFormat32bppRGB   = 0x00022009,
		PixelFormat32bppARGB = 0x0026200A,
		PixelFormat32bppPARGB = (11 | (32 << 8) | PixelFormatAlpha | PixelFormatPAlpha | PixelFormatGDI),
		PixelFormat48bppRGB = (12 | (48 << 8) | PixelFormatExtended),
		PixelFormat64bppARGB = (13 | (64 << 8) | PixelFormatAlpha  | PixelFormatCanonical | PixelFormatExtended),
		PixelFormat64bppPARGB = (14 | (64 << 8) | PixelFormatAlpha  | PixelFormatPAlpha | PixelFormatExtended),
		/// <summary>
		/// This member has no flags or bit depth; it is one more than 14, the largest index used in
		/// the formulas above.
		/// </summary>
		PixelFormatMax = 15,
	}
}
