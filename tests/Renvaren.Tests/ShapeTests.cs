/*
 * Checks the GraphicsEx shape helpers by drawing onto white canvases. It covers rounded rectangles
 * that are filled, inverted, outlined, returned as polygon points and returned as a region, as
 * well as arcs drawn open, closed and with wide pens, and pie sectors. Results are measured with
 * Pixels through bounding boxes, single pixels and counts. The wide-pen arcs are also compared
 * with what Graphics.DrawArc draws.
 */
using System;
using System.Drawing;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class ShapeTests
	{
		static readonly Color Back = Color.White;

		[Fact]
		public void FillRoundedRectangle_RoundsTheCorners_AndInvertedPaintsOnlyWhatTheyLeaveOut()
		{
			using (Bitmap rounded = Pixels.Canvas(40, 30, Back))
			using (Bitmap inverted = Pixels.Canvas(40, 30, Back))
			{
				// Corner size 8 on all four corners, drawn normally here and inverted below.
				using (Graphics gr = Graphics.FromImage(rounded))
					GraphicsEx.FillRoundedRectangle(gr, Brushes.Green, 0, 0, 40, 30, 8, RoundedCornerStyles.All);
				using (Graphics gr = Graphics.FromImage(inverted))
					GraphicsEx.FillRoundedRectangle(gr, Brushes.Green, 0, 0, 40, 30, 8, RoundedCornerStyles.All, true);

				foreach (Point corner in new[] { new Point(0, 0), new Point(39, 0), new Point(0, 29), new Point(39, 29) })
				{
					// Corner pixels lie outside the rounding: white in the normal fill and green
					// in the inverted one.
					Assert.True(Pixels.Is(rounded, corner.X, corner.Y, Back));
					Assert.True(Pixels.Is(inverted, corner.X, corner.Y, Color.Green));
				}
				// Edge midpoints and (5,5), which lies inside the curve of a size-8 corner, are
				// green only in the normal fill.
				foreach (Point inside in new[] { new Point(20, 15), new Point(20, 0), new Point(0, 15), new Point(5, 5) })
				{
					Assert.True(Pixels.Is(rounded, inside.X, inside.Y, Color.Green));
					Assert.True(Pixels.Is(inverted, inside.X, inside.Y, Back));
				}
				// The two drawings should nearly complement each other. Up to 10 pixels along the
				// curves may be painted by both or by neither.
				int both = 0, neither = 0;
				for (int y = 0; y < 30; y++)
					for (int x = 0; x < 40; x++)
					{
						bool r = Pixels.Is(rounded, x, y, Color.Green), i = Pixels.Is(inverted, x, y, Color.Green);
						both += r && i ? 1 : 0;
						neither += !r && !i ? 1 : 0;
					}
				Assert.True(both <= 10 && neither <= 10, both + " painted twice, " + neither + " not at all");
			}
		}

		[Fact]
		public void DrawRoundedRectangle_DrawsTheRoundedOutline()
		{
			using (Bitmap bmp = Pixels.Canvas(40, 30, Back))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.DrawRoundedRectangle(gr, Pens.Blue, 0, 0, 40, 30, 8, RoundedCornerStyles.All);

				// The outline reaches all four edges of the 40 by 30 box, including column 39 and
				// row 29.
				Assert.Equal(new Rectangle(0, 0, 40, 30), Pixels.Bounds(bmp, Pixels.Of(Color.Blue)));
				Assert.True(Pixels.Is(bmp, 20, 0, Color.Blue));
				Assert.True(Pixels.Is(bmp, 39, 15, Color.Blue));
				// The cut-off corner and the centre stay white, since only the outline is drawn.
				Assert.True(Pixels.Is(bmp, 0, 0, Back));
				Assert.True(Pixels.Is(bmp, 20, 15, Back));
			}
		}

		[Fact]
		public void RoundedRectanglePoints_GiveAPolygonInsideTheBoxTouchingAllFourSides()
		{
			// A box at (10,20) of size 50 by 30 spans x 10 to 60 and y 20 to 50. The polygon must
			// touch each of those lines but not the cut-off top-left corner. With no rounded
			// corners it reduces to the four corners.
			Point[] points = GraphicsEx.RoundedRectanglePoints(10, 20, 50, 30, 6, RoundedCornerStyles.All);

			Assert.True(points.Length > 8);
			Assert.Equal(10, MinMax(points, p => p.X, Math.Min));
			Assert.Equal(60, MinMax(points, p => p.X, Math.Max));
			Assert.Equal(20, MinMax(points, p => p.Y, Math.Min));
			Assert.Equal(50, MinMax(points, p => p.Y, Math.Max));
			Assert.DoesNotContain(new Point(10, 20), points);
			Assert.Equal(4, GraphicsEx.RoundedRectanglePoints(10, 20, 50, 30, 6, RoundedCornerStyles.None).Length);
		}

		[Fact]
		public void RoundedRegion_ExcludesTheRoundedCorners()
		{
			using (Region region = GraphicsEx.RoundedRegion(0, 0, 40, 30, 8, RoundedCornerStyles.All))
			{
				// (2,1) lies near the top-left corner but outside the curve, while (4,4) lies
				// inside it.
				foreach (Point corner in new[] { new Point(0, 0), new Point(39, 0), new Point(0, 29), new Point(39, 29), new Point(2, 1) })
					Assert.False(region.IsVisible(corner), corner.ToString());
				foreach (Point inside in new[] { new Point(20, 15), new Point(20, 0), new Point(0, 15), new Point(39, 15), new Point(4, 4) })
					Assert.True(region.IsVisible(inside), inside.ToString());
			}
		}

		[Fact]
		public void DrawArc_DrawsOnlyTheQuarterAskedFor_ClosedWhenAsked()
		{
			using (Bitmap open = Pixels.Canvas(61, 61, Back))
			using (Bitmap closed = Pixels.Canvas(61, 61, Back))
			{
				// The circle is centred at (30,30) with radius 20. Start 0 with a 90-degree sweep
				// runs from the right point (50,30) to the bottom point (30,50).
				using (Graphics gr = Graphics.FromImage(open))
					GraphicsEx.DrawArc(gr, Pens.Red, 10, 10, 40, 40, 0, 90);
				// The float overload, with the closing flag set.
				using (Graphics gr = Graphics.FromImage(closed))
					GraphicsEx.DrawArc(gr, Pens.Red, 10f, 10f, 40f, 40f, 0f, 90f, true);

				foreach (Bitmap bmp in new[] { open, closed })
				{
					Rectangle bounds = Pixels.Bounds(bmp, Pixels.Of(Color.Red));
					Assert.Equal(Rectangle.FromLTRB(30, 30, 51, 51), bounds);
					Assert.True(Pixels.Is(bmp, 50, 30, Color.Red));
					Assert.True(Pixels.Is(bmp, 30, 50, Color.Red));
					// (44,44) lies on the arc at 45 degrees, about 14.1 from the centre on each
					// axis.
					Assert.True(Pixels.Is(bmp, 44, 44, Color.Red));
				}
				// (40,40) lies on the straight line from (50,30) to (30,50), so it is red only
				// when the ends are joined.
				Assert.True(Pixels.Is(open, 40, 40, Back));
				Assert.True(Pixels.Is(closed, 40, 40, Color.Red));
			}
		}

		[Fact]
		public void DrawArc_WithAWidePen_DrawsASolidStrokeAsWideAsGdiPlusDoes()
		{
			// For widths 3 and 5, a full circle is drawn once by GraphicsEx and once by
			// Graphics.DrawArc.
			foreach (float width in new[] { 3f, 5f })
				using (Bitmap bmp = Pixels.Canvas(80, 80, Back))
				using (Bitmap gdi = Pixels.Canvas(80, 80, Back))
				using (Pen pen = new Pen(Color.Blue, width))
				{
					using (Graphics gr = Graphics.FromImage(bmp))
						GraphicsEx.DrawArc(gr, pen, 10f, 10f, 60f, 60f, 0f, 360f);
					using (Graphics gr = Graphics.FromImage(gdi))
						gr.DrawArc(pen, 10f, 10f, 60f, 60f, 0f, 360f);

					int holes = 0;
					for (int y = 0; y < 80; y++)
						for (int x = 0; x < 80; x++)
						{
							// The distance from the circle's centre (40,40) to the centre of this
							// pixel.
							double fromCentre = Math.Sqrt((x + 0.5 - 40) * (x + 0.5 - 40) + (y + 0.5 - 40) * (y + 0.5 - 40));
							// Any pixel within width / 2 − 1 of radius 30 must be blue. For width
							// 5 that covers 28.5 to 31.5.
							if (Math.Abs(fromCentre - 30) <= width / 2 - 1 && !Pixels.Is(bmp, x, y, Color.Blue))
								holes++;
						}
					Assert.Equal(0, holes);
					int drawn = Pixels.Count(bmp, Pixels.Of(Color.Blue)), expected = Pixels.Count(gdi, Pixels.Of(Color.Blue));
					// The blue count must lie within expected / 20, that is 5 %, of the GDI+
					// count.
					Assert.True(Math.Abs(drawn - expected) <= expected / 20, drawn + " pixels, GDI+ draws " + expected);
				}
		}

		[Fact]
		public void FillPie_FillsItsSector()
		{
			using (Bitmap bmp = Pixels.Canvas(61, 61, Back))
			{
				// Start 270 with a 90-degree sweep covers the top-right quarter, so red runs over
				// x 30 to 49 and y 10 to 29.
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.FillPie(gr, Brushes.Red, new Rectangle(10, 10, 40, 40), 270, 90);

				Assert.Equal(Rectangle.FromLTRB(30, 10, 50, 30), Pixels.Bounds(bmp, Pixels.Of(Color.Red)));
				Assert.True(Pixels.Is(bmp, 40, 20, Color.Red));
				// (48,12) is inside that square but about 25.5 from the centre, beyond the radius
				// of 20.
				Assert.True(Pixels.Is(bmp, 48, 12, Back));
			}
		}

		[Fact]
		public void ANullPenOrBrushThrows()
		{
			using (Bitmap bmp = new Bitmap(10, 10))
			using (Graphics gr = Graphics.FromImage(bmp))
			{
				// A null pen or brush throws ArgumentNullException.
				Assert.Throws<ArgumentNullException>(() => GraphicsEx.DrawArc(gr, null, 0, 0, 5, 5, 0, 90));
				Assert.Throws<ArgumentNullException>(() => GraphicsEx.FillPie(gr, null, 0f, 0f, 5f, 5f, 0f, 90f));
			}
		}

		static int MinMax(Point[] points, Func<Point, int> value, Func<int, int, int> pick)
		{
			// Starts from the first point's coordinate and folds pick over every point, so the
			// array must not be empty.
			int result = value(points[0]);
			foreach (Point p in points)
				result = pick(result, value(p));
			return result;
		}
	}
}
