/*
 * Declares the WIC imaging factory from which decoders, encoders, palettes, format converters,
 * scalers and memory-backed bitmaps are created. Entries without parameters still occupy vtable
 * slots, so they keep the declared methods at their right positions and must not be removed or
 * reordered.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
		Guid("ec5ec8a9-c395-4314-9c77-54d7a935ff70"),
		ComVisible(true)]
	internal interface IWICImagingFactory
	{
		/// <summary>
		/// pguidVendor is a raw pointer to a vendor GUID rather than a Guid value, so callers pass
		/// an address or IntPtr.Zero.
		/// </summary>
		int CreateDecoderFromFilename([MarshalAs(UnmanagedType.LPWStr)]string wzFilename, IntPtr pguidVendor, DesiredAccess dwDesiredAccess, WICDecodeOptions metadataOptions,out IWICBitmapDecoder ppIDecoder);
		int CreateDecoderFromStream([MarshalAs(UnmanagedType.Interface)]IStream pIStream, IntPtr pguidVendor, WICDecodeOptions metadataOptions, out IWICBitmapDecoder ppIDecoder);
		int CreateDecoderFromFileHandle();
		int CreateComponentInfo();
		int CreateDecoder();
		int CreateEncoder(ref Guid guidContainerFormat, IntPtr pguidVendor, out IWICBitmapEncoder ppIEncoder);
		int CreatePalette([MarshalAs(UnmanagedType.Interface)]out IWICPalette ppIPalette);
		int CreateFormatConverter([MarshalAs(UnmanagedType.Interface)]out IWICFormatConverter ppIFormatConverter);
		
		int CreateBitmapScaler(out IWICBitmapScaler ppIBitmapScaler); 
		int CreateBitmapClipper();
		int CreateBitmapFlipRotator();
		int CreateStream();
		int CreateColorContext();
		int CreateColorTransformer();
		int CreateBitmap();
		int CreateBitmapFromSource();
		int CreateBitmapFromSourceRect();
		/// <summary>
		/// Wraps a caller buffer as a bitmap source; cbStride is bytes per row, and the buffer must
		/// hold uiHeight rows of that stride.
		/// </summary>
		int CreateBitmapFromMemory(uint uiWidth, uint uiHeight, ref Guid pixelFormat, uint cbStride, uint cbBufferSize, IntPtr pbBuffer, out IWICBitmapSource ppIBitmap);
		int CreateBitmapFromHBITMAP();
		int CreateBitmapFromHICON();
		int CreateComponentEnumerator();
		int CreateFastMetadataEncoderFromDecoder();
		int CreateFastMetadataEncoderFromFrameDecode();
		int CreateQueryWriter();
		int CreateQueryWriterFromReader();
		
	}

	

}
