using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// COM interface whose members bind to native vtable slots by declaration order. Keep every
	/// member in place, including those declared without parameters.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
		ComVisible(true), Guid("327ABDAA-072B-11D3-9D7B-0000F81EF32E")]
	// Defines a collection of pixels whose size is specified in physical pixels.
	internal interface IBitmapImage
	{
		int GetSize();
		
		int GetPixelFormatID();

		int LockBits(
			ref RECT rect,
			BitmapLockMode flags,
			PixelFormatID pixelFormat,
			ref ImageData lockedBitmapData);

		int UnlockBits(
			ref ImageData lockedBitmapData);

		int GetPalette();

		int SetPalette();
	}
}
