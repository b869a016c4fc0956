/*
 * Declares a decoded WIC frame. It repeats the IWICBitmapSource methods first, because COM interop
 * builds the vtable only from this interface's own declarations.
 */
using System;
using System.Runtime.InteropServices;


namespace Renvaren.Drawing.Imaging
{
	[ComImport, Guid("3B16811B-6A43-4ec9-A813-3D930C13B940"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	interface IWICBitmapFrameDecode : IWICBitmapSource
	{
		int GetSize(out uint puiWidth, out uint puiHeight);
		int GetPixelFormat(out Guid pPixelFormat);
		int GetResolution();
		int CopyPalette(IWICPalette pIPalette);
		int CopyPixels(ref WICRect prc, uint cbStride, uint cbBufferSize, IntPtr pbBuffer);
		int GetMetadataQueryReader();
		int GetColorContexts();
		int GetThumbnail();

	}
}
