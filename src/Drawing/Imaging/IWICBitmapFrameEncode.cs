/*
 * Declares a WIC frame encoder in vtable order: after Initialize a caller sets size and pixel
 * format, supplies pixels with WritePixels or WriteSource, then calls Commit.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000105-a8f2-4877-ba0a-fd2b6645fb94")]
	interface IWICBitmapFrameEncode
	{
		int Initialize();
		int SetSize(uint uiWidth, uint uiHeight);
		int SetResolution();
		int SetPixelFormat(ref Guid pPixelFormat);
		int SetColorContexts();
		int SetPalette();
		int SetThumbnail();
		int WritePixels(uint lineCount, uint cbStride, uint cbBufferSize, IntPtr pbPixels);
		int WriteSource(IWICBitmapSource pIBitmapSource, IntPtr prc);
		int Commit();
		int GetMetadataQueryWriter();
	}
}
