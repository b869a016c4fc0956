/*
 * Declares the WIC bitmap encoder in vtable order: Initialize binds it to an output stream,
 * CreateNewFrame yields a frame to fill, and Commit finishes the encoded output.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000103-a8f2-4877-ba0a-fd2b6645fb94")]
	interface IWICBitmapEncoder
	{
		int Initialize(IStream pIStream, WICBitmapEncoderCacheOption cacheOption);
		int GetContainerFormat();
		int GetEncoderInfo();
		int SetColorContexts();
		int SetPalette();
		int SetThumbnail();
		int SetPreview();
		int CreateNewFrame(out IWICBitmapFrameEncode ppIFrameEncode, IntPtr ppIEncoderOptions);
		int Commit();
		int GetMetadataQueryWriter();
	}
}
