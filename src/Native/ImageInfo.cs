using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	internal struct ImageInfo
	{
		// Device-independent bitmap (DIB) format for this object.
		public Guid RawDataFormat;
		// Currently one of the following: PixelFormat16bppRGB555, PixelFormat16bppRGB565, PixelFormat24bppRGB, 
		// PixelFormat32bppRGB, PixelFormat32bppARGB.
		public PixelFormatEx PixelFormat;

		public uint Width;
		public uint Height;
		public double HorizontalResolution;
		public double VerticalResolution;
		public uint Flags;  // Image flags.
		public uint FrameCount;
	}
}
