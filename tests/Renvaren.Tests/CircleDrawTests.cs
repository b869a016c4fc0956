/*
 * Draws CircleDraw's discs, rings, anti-aliased circles and rounded borders onto plain white
 * canvases. It then checks the painted pixels through the Pixels helpers: bounding boxes, single
 * pixels, mirror symmetry, band thickness and whether a ring is closed. Two local helpers walk the
 * pixels. Notches counts gaps in a border band along one scan line. Reaches flood-fills over
 * unpainted pixels to test whether a ring leaves an opening. Every drawing call passes
 * Rectangle.Empty as its last argument.
 */
using System.Collections.Generic;
using System.Drawing;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class CircleDrawTests
	{
		static readonly Color Pen = Color.Red;
		static readonly Color Back = Color.White;

		[Fact]
		public void FillCircle_PaintsASymmetricDiscOfTheRadiusAroundTheCentre()
		{
			using (Bitmap bmp = Pixels.Canvas(41, 41, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					CircleDraw.FillCircle(gr, new Point(20, 20), 10, Pen, Rectangle.Empty);

				// With centre 20 and radius 10, the disc spans 10 to 30 inclusive in each
				// direction, a 21-pixel box.
				Assert.Equal(new Rectangle(10, 10, 21, 21), Pixels.Bounds(bmp, Pixels.Of(Pen)));
				Assert.True(Pixels.Is(bmp, 20, 20, Pen));
				// (13, 13) is about 9.9 from the centre, inside radius 10, while (12, 12) is about
				// 11.3 away and stays background.
				Assert.True(Pixels.Is(bmp, 13, 13, Pen));
				Assert.True(Pixels.Is(bmp, 12, 12, Back));
				for (int y = 0; y < 41; y++)
					for (int x = 0; x < 41; x++)
					{
						// The disc mirrors across both x = 20 and y = 20, pixel for pixel.
						Assert.Equal(bmp.GetPixel(x, y), bmp.GetPixel(40 - x, y));
						Assert.Equal(bmp.GetPixel(x, y), bmp.GetPixel(x, 40 - y));
					}
			}
		}

		[Theory]
		[InlineData(10)]
		[InlineData(11)]
		public void FillCircle_InARectangle_FitsTheRectangle(int side)
		{
			using (Bitmap bmp = Pixels.Canvas(30, 30, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					CircleDraw.FillCircle(gr, new Rectangle(5, 6, side, side + 4), Pen, Rectangle.Empty);

				// The disc takes the rectangle's width as its diameter for both even and odd
				// sides. It starts at the rectangle's top-left corner, so the 4 extra rows of
				// height stay unpainted below it.
				Assert.Equal(new Rectangle(5, 6, side, side), Pixels.Bounds(bmp, Pixels.Of(Pen)));
			}
		}

		[Fact]
		public void DrawCircle_OnePixelLine_IsAClosedHollowRing()
		{
			using (Bitmap bmp = Pixels.Canvas(41, 41, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					CircleDraw.DrawCircle(gr, new Point(20, 20), 10, 1, Pen, Rectangle.Empty);

				Assert.Equal(new Rectangle(10, 10, 21, 21), Pixels.Bounds(bmp, Pixels.Of(Pen)));
				// The rightmost pixel (30, 20) is painted and the one just inside it is not, so
				// the line is one pixel wide.
				Assert.True(Pixels.Is(bmp, 30, 20, Pen));
				Assert.True(Pixels.Is(bmp, 29, 20, Back));
				// No path of white pixels leads from the centre to the corner, so the ring has no
				// gap.
				Assert.False(Reaches(bmp, new Point(20, 20), new Point(0, 0)));
			}
		}

		[Fact]
		public void DrawCircle_ThickLine_PaintsARingOfThatThickness()
		{
			using (Bitmap bmp = Pixels.Canvas(41, 41, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					CircleDraw.DrawCircle(gr, new Rectangle(10, 10, 21, 21), 3, Pen, Rectangle.Empty);

				// A 3-pixel ring in a box from 10 to 30 paints columns 10 to 12 and 28 to 30 on
				// the middle row and nothing between.
				for (int x = 10; x <= 30; x++)
					Assert.Equal(x <= 12 || x >= 28, Pixels.Is(bmp, x, 20, Pen));
				Assert.False(Reaches(bmp, new Point(20, 20), new Point(0, 0)));
			}
		}

		[Fact]
		public void AliasedCircles_BlendTheirEdgeBetweenPenAndBackground()
		{
			using (Bitmap filled = Pixels.Canvas(41, 41, Back))
			using (Bitmap ring = Pixels.Canvas(41, 41, Back))
			{
				using (Graphics gr = Graphics.FromImage(filled))
					CircleDraw.FillAliasedCircle(gr, new Point(20, 20), 10, Color.Black, Back, Rectangle.Empty);
				using (Graphics gr = Graphics.FromImage(ring))
					CircleDraw.DrawAliasedCircle(gr, new Point(20, 20), 10, 1, Color.Black, Back, Rectangle.Empty);

				Assert.True(Pixels.Is(filled, 20, 20, Color.Black));
				Assert.True(Pixels.Is(ring, 20, 20, Back));
				foreach (Bitmap bmp in new[] { filled, ring })
				{
					// (20, 9) lies just beyond radius 10 and stays background in both images.
					Assert.True(Pixels.Is(bmp, 20, 9, Back));
					// Black has red 0 and white has red 255, so pixels with red strictly between
					// them are blended edge pixels; at least 8 are expected.
					Assert.True(Pixels.Count(bmp, c => c.R > 0 && c.R < 255) >= 8);
				}
			}
		}

		[Fact]
		public void DrawBorder_RoundsOnlyTheCornersAskedFor()
		{
			using (Bitmap bmp = Pixels.Canvas(40, 30, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					CircleDraw.DrawBorder(gr, new Rectangle(0, 0, 40, 30), 2, 8, Pen, Color.Empty, Color.Empty,
						RoundedCornerStyles.TopLeft | RoundedCornerStyles.BottomRight, Rectangle.Empty);

				// Only the top-left and bottom-right corners are rounded, so those corner pixels
				// stay background while the two square corners are painted.
				Assert.True(Pixels.Is(bmp, 0, 0, Back));
				Assert.True(Pixels.Is(bmp, 39, 29, Back));
				Assert.True(Pixels.Is(bmp, 39, 0, Pen));
				Assert.True(Pixels.Is(bmp, 0, 29, Pen));
				// The border is 2 pixels wide: columns 0 and 1 are painted at mid-height, and
				// column 2 is not. With Color.Empty as the fill, the inside stays background.
				Assert.True(Pixels.Is(bmp, 1, 15, Pen));
				Assert.True(Pixels.Is(bmp, 2, 15, Back));
				Assert.True(Pixels.Is(bmp, 20, 15, Back));
			}
		}

		[Fact]
		public void DrawBorder_KeepsTheBandAsThickAtTheCornersAsAlongTheEdges()
		{
			using (Bitmap bmp = Pixels.Canvas(80, 60, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					CircleDraw.DrawBorder(gr, new Rectangle(5, 5, 70, 50), 3, 10, Pen, Color.Empty, Color.Empty, RoundedCornerStyles.All, Rectangle.Empty);

				// along every row and column, from either side, the first three pixels from the border on are the border's
				int notches = 0;
				// Each row inside the border is scanned from the left and from the right, and each
				// column from the top and from the bottom, so both the straight edges and the
				// rounded corners are crossed.
				for (int y = 5; y < 55; y++)
					notches += Notches(bmp, new Point(0, y), new Size(1, 0)) + Notches(bmp, new Point(79, y), new Size(-1, 0));
				for (int x = 5; x < 75; x++)
					notches += Notches(bmp, new Point(x, 0), new Size(0, 1)) + Notches(bmp, new Point(x, 59), new Size(0, -1));
				Assert.Equal(0, notches);
			}
		}

		[Fact]
		public void CalculateClipRegions_KeepEachCornersInsideAndLeaveOutWhatTheRoundingCutsOff()
		{
			// The four regions are for a corner radius of 10 and come in the order described
			// below.
			Region[] regions = CircleDraw.CalculateClipRegions(10);

			// lt, rt, rb, lb: the top-left corner's points mirrored into each
			for (int i = 0; i < 4; i++)
				foreach (Point p in new[] { new Point(0, 0), new Point(2, 2), new Point(4, 4), new Point(9, 1), new Point(9, 9) })
				{
					// Indexes 1 and 2 mirror x for the right-hand corners, and indexes 2 and 3
					// mirror y for the bottom corners.
					Point mirrored = new Point(i == 1 || i == 2 ? 9 - p.X : p.X, i >= 2 ? 9 - p.Y : p.Y);
					// For the points checked, a corner keeps exactly those with x + y > 4: (0, 0)
					// and (2, 2) are cut off, while (4, 4), (9, 1) and (9, 9) are kept.
					Assert.True(regions[i].IsVisible(mirrored) == p.X + p.Y > 4, i + ": " + mirrored);
				}
		}

		[Fact]
		public void CreateCornerTemplateBmp_IsARadiusPlusOneSquareCorner()
		{
			using (Bitmap bmp = CircleDraw.CreateCornerTemplateBmp(10, Pen, Color.Blue, 2))
			{
				// Radius 10 gives an 11x11 bitmap, and its bottom-right pixel is the pen's colour.
				Assert.Equal(new Size(11, 11), bmp.Size);
				Assert.True(Pixels.Is(bmp, 10, 10, Pen));
				// outside the rounding it is transparent, and the anti-aliased edge is the border's colour, partly transparent
				Assert.Equal(0, bmp.GetPixel(0, 0).ToArgb());
				Assert.InRange(bmp.GetPixel(10, 0).A, 1, 254);
				Assert.Equal(255, bmp.GetPixel(10, 0).B);
				// One pixel inside the edge on either side, the border's colour is fully opaque,
				// matching a border width of 2.
				Assert.True(Pixels.Is(bmp, 10, 1, Color.Blue));
				Assert.True(Pixels.Is(bmp, 1, 10, Color.Blue));
			}
		}

		[Fact]
		public void ARadiusOfOneDrawsNothing()
		{
			using (Bitmap bmp = Pixels.Canvas(10, 10, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					CircleDraw.FillCircle(gr, new Point(5, 5), 1, Pen, Rectangle.Empty);

				// A radius of 1 leaves every pixel the background colour.
				Assert.Equal(0, Pixels.Count(bmp, Pixels.NotOf(Back)));
			}
		}

		// how many of the three pixels from the first of the pen's colour met on the way are not of it
		static int Notches(Bitmap bmp, Point from, Size step)
		{
			// The walk first moves along the step to the first pixel in the pen's colour.
			while (!Pixels.Is(bmp, from.X, from.Y, Pen))
				from += step;
			int notches = 0;
			// The three pixels checked are that first pen pixel and the next two along the step.
			for (int i = 0; i < 3; i++, from += step)
				notches += Pixels.Is(bmp, from.X, from.Y, Pen) ? 0 : 1;
			return notches;
		}

		// whether a 4-connected walk over unpainted pixels leads from one point to the other
		static bool Reaches(Bitmap bmp, Point from, Point to)
		{
			HashSet<Point> seen = new HashSet<Point> { from };
			// The start point is both marked as seen and queued as the first point to visit.
			Queue<Point> queue = new Queue<Point>(seen);
			while (queue.Count > 0)
			{
				Point p = queue.Dequeue();
				if (p == to)
					return true;
				foreach (Point n in new[] { new Point(p.X + 1, p.Y), new Point(p.X - 1, p.Y), new Point(p.X, p.Y + 1), new Point(p.X, p.Y - 1) })
					if (n.X >= 0 && n.Y >= 0 && n.X < bmp.Width && n.Y < bmp.Height && Pixels.Is(bmp, n.X, n.Y, Back) && seen.Add(n))
						queue.Enqueue(n);
			}
			return false;
		}
	}
}
