using System;
using System.Runtime.InteropServices;


namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// Each member's position sets its vtable slot. The entries without parameters keep the later
	/// methods aligned, so none may be removed or reordered.
	/// </summary>
	[ComImport,
		InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("327ABDA7-072B-11D3-9D7B-0000F81EF32E"),
		ComVisible(true)]

	// For more about the ImagingFactory object, <see: ms-help://MS.WCECHH.3078.1033/wceimage5/html/_wceimg_ImagingFactory_Overview.htm>
	// Provides methods for creating and handling image thumbnail objects. 
	// Image thumbnail objects store scaled-down representations of images.
	internal interface IImagingFactory
	{
		int CreateImageFromStream();
		
		// Associates an Image object with a file.
		int CreateImageFromFile(
			[MarshalAs(UnmanagedType.LPWStr)] 
			string filename, 
			[Out] 
			out IImage image);

		// Returns a new Image object initialized from a specified buffer.
		int CreateImageFromBuffer(
			[MarshalAs(UnmanagedType.LPArray)]
			byte[] buffer, 
			int size, 
			BufferDisposalFlag disposalFlag, 
			[Out] 
			out IImage image);

		int CreateNewBitmap();

		// Returns a low-level Bitmap object from a given image.
		int CreateBitmapFromImage(
			IImage image, 
			int width, 
			int height, 
			PixelFormatID pixelFormat,
			InterpolationHint hints, 
			out IBitmapImage bitmap);
		
		// Returns a low-level Bitmap object from a specified lockedBitmapData structure.
		int CreateBitmapFromBuffer
			(ref ImageData bitmapData, out IBitmapImage bitmap);

		int CreateImageDecoder();

		// Returns a low-level ImageEncoder object that encodes an image to a Stream
		// object.
		int CreateImageEncoderToStream(ref System.Guid clsid, IStream stream, out
			IImageEncoder encoder);

		// Returns a low-level ImageEncoder object that encodes an image to a specified
		// file.
		int CreateImageEncoderToFile(ref System.Guid clsid, string filename, out
			IImageEncoder encoder);

		int GetInstalledDecoders();

		int GetInstalledEncoders();

		int InstallImageCodec();

		int UninstallImageCodec();
	}
}
