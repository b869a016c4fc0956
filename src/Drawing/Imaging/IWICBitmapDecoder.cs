/*
 * Declares the WIC bitmap decoder for COM interop; methods map to vtable slots in declaration
 * order, so the list must not be reordered, and only GetFrame declares parameters.
 */
using System;
using System.Runtime.InteropServices;


namespace Renvaren.Drawing.Imaging
{

	[ComImport, Guid("9EDDE9E7-8DEE-47ea-99DF-E6FAF2ED44BF"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IWICBitmapDecoder
	{
		int QueryCapability();
		int Initialize();
		int GetContainerFormat();
		int GetDecoderInfo();
		int CopyPalette();
		int GetMetadataQueryReader();
		int GetPreview();
		int GetColorContexts();
		int GetThumbnail();
		int GetFrameCount();
		int GetFrame(uint index, out IWICBitmapFrameDecode ppIBitmapFrame);

	}
}
