using System;
using System.Drawing.Imaging;

namespace Renvaren.Drawing.Imaging
{
	//A BitmapData contains attributes of a bitmap image. It is used by the LockBits and 
	//UnlockBits methods of the Bitmap class, and is also used by the BitmapData method 
	//of the Image class.

	// For more about the ImageData structure, <see: ms-help://MS.WCECHH.3078.1033/wceimage5/html/_wceimg_ImageData.htm>
	internal struct ImageData
	{
		// Number of pixels in each row.
		public uint Width;

		// Number of rows of pixels.
		public uint Height;
		
		// Number of pixels between the leftmost pixels in two adjacent scan lines.
		private int __stride;
		public PixelFormatID PixelFormat
		{
			get { return (PixelFormatID) __stride; }
			set { __stride = (int) value; }
		}


		// Pointer to the first scan line of the bitmap in memory. This pointer can
		// point to the bottom scan line of the bitmap in memory.
		public IntPtr Scan0;
		
		// Reserved. Must be zero.
		public uint Reserved;
	}
}
