/*
 * Value holder for a pixel block: its size, bytes per row, pixel format and the address of the
 * first row; the constructor sets Reserved to zero.
 */
using System;

namespace Renvaren.Drawing.Imaging
{
	internal struct ImageData
	{
		public int Width;
		public int Height;
		public int Stride;

		public PixelFormatID PixelFormat;

		public IntPtr Scan0;
		public int Reserved;

		public ImageData(int width, int height, int stride, PixelFormatID pixelFormat, IntPtr scan0)
		{
			Width = width;
			Height = height;
			Stride = stride;
			PixelFormat = pixelFormat;
			Scan0 = scan0;
			Reserved = 0;
		}
	}
}
