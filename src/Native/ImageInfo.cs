/*
 * Defines plain structs for native calls: RECT stores edges rather than width and height, POINT
 * stores a coordinate pair, and ImageInfo holds format, size, tiling, resolution and flags, its
 * constructor zeroing all fields but the pixel format.
 */
using System;
using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	#region Private Gdi+ structures

	internal struct RECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;

		public RECT(int l, int t, int r, int b)
		{
			left = l;
			top = t;
			right = r;
			bottom = b;
		}

		/// <summary>
		/// Right and Bottom are X + Width and Y + Height, so Rectangle(2, 3, 10, 5) becomes left 2,
		/// top 3, right 12, bottom 8.
		/// </summary>
		public RECT(Rectangle r)
		{
			left = r.X;
			top = r.Y;
			right = r.Right;
			bottom = r.Bottom;
		}
	}

	internal struct POINT
	{
		public int X;
		public int Y;

		public POINT(int x, int y)
		{
			X = x;
			Y = y;
		}

		public POINT(Point p)
		{
			X = p.X;
			Y = p.Y;
		}
	}

	#endregion

	internal struct ImageInfo
	{
		public uint	GuidPart1;
		public uint	GuidPart2;
		public uint	GuidPart3;
		public uint	GuidPart4;
		public PixelFormatID pixelFormat;
		public	int	Width;
		public	int	Height;
		public	uint TileWidth;
		public	uint TileHeight;
		public	double Xdpi;
		public	double Ydpi;
		public	ImageFlags Flags;

		public ImageInfo(PixelFormatID format)
		{
			GuidPart1 = 0;
			GuidPart2 = 0;
			GuidPart3 = 0;
			GuidPart4 = 0;
			pixelFormat = format;
			Width = 0;
			Height = 0;
			TileWidth = 0;
			TileHeight = 0;
			Xdpi = 0;
			Ydpi = 0;
			Flags = 0;
		}
	}
}
