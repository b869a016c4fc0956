/*
 * Declares the base WIC bitmap source: size, pixel format GUID, and CopyPixels, which copies a
 * rectangle into a caller buffer described by row stride and total size.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000120-a8f2-4877-ba0a-fd2b6645fb94")]
	interface IWICBitmapSource
	{
		int GetSize(out uint puiWidth, out uint puiHeight);
		int GetPixelFormat(out Guid pPixelFormat);
		int GetResolution();
		int CopyPalette(IWICPalette pIPalette);
		int CopyPixels(ref WICRect prc, uint cbStride, uint cbBufferSize, IntPtr pbBuffer);
		
	}
}
