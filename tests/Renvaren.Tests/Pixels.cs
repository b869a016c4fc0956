/*
 * Helpers shared by the drawing tests. Canvas makes a bitmap cleared to one colour. The other
 * methods compare pixels by full ARGB value or within a per-channel tolerance, count matching
 * pixels, and find the bounding box of matching pixels.
 */
using System;
using System.Drawing;

namespace Renvaren.Tests
{
	/// <summary>
	/// Makes canvases and reads their pixels back.
	/// </summary>
	internal static class Pixels
	{
		public static Bitmap Canvas(int width, int height, Color background)
		{
			Bitmap bmp = new Bitmap(width, height);
			using (Graphics gr = Graphics.FromImage(bmp))
			{
				gr.Clear(background);
			}
			return bmp;
		}

		public static bool Is(Bitmap bmp, int x, int y, Color color)
		{
			// Compares ToArgb values, so alpha counts and a named colour matches an unnamed one
			// with the same channels.
			return bmp.GetPixel(x, y).ToArgb() == color.ToArgb();
		}

		public static bool Near(Color actual, Color expected, int tolerance)
		{
			// Each of the four channels, alpha included, may differ by at most the tolerance.
			return Math.Abs(actual.A - expected.A) <= tolerance && Math.Abs(actual.R - expected.R) <= tolerance &&
				Math.Abs(actual.G - expected.G) <= tolerance && Math.Abs(actual.B - expected.B) <= tolerance;
		}

		public static int Count(Bitmap bmp, Func<Color, bool> match)
		{
			int count = 0;
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
					if (match(bmp.GetPixel(x, y)))
						count++;
			return count;
		}

		/// <summary>
		/// The bounding box of the pixels that match, or Rectangle.Empty.
		/// </summary>
		public static Rectangle Bounds(Bitmap bmp, Func<Color, bool> match)
		{
			// right stays -1 when nothing matches, which selects Rectangle.Empty below.
			int left = int.MaxValue, top = int.MaxValue, right = -1, bottom = -1;
			for (int y = 0; y < bmp.Height; y++)
				for (int x = 0; x < bmp.Width; x++)
					if (match(bmp.GetPixel(x, y)))
					{
						left = Math.Min(left, x);
						top = Math.Min(top, y);
						right = Math.Max(right, x);
						bottom = Math.Max(bottom, y);
					}
			// FromLTRB takes exclusive right and bottom edges, hence the + 1. A single match at
			// (3,4) gives (3,4,1,1).
			return right < 0 ? Rectangle.Empty : Rectangle.FromLTRB(left, top, right + 1, bottom + 1);
		}

		public static Func<Color, bool> Of(Color color)
		{
			// Like Is, these compare full ARGB values.
			return c => c.ToArgb() == color.ToArgb();
		}

		public static Func<Color, bool> NotOf(Color color)
		{
			return c => c.ToArgb() != color.ToArgb();
		}
	}
}
