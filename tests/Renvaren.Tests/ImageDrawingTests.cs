/*
 * Checks the GraphicsEx image drawing helpers by painting onto canvases from Pixels and measuring
 * the result. It covers scaling a source part into a destination rectangle, colour keys and
 * opacity. It also covers a nine-part image whose 3-pixel border keeps its size while its middle
 * fills the rest, clipping of that drawing, blending a translucent colour over a rectangle, and
 * reading the current DPI.
 */
using System.Drawing;
using System.Drawing.Imaging;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class ImageDrawingTests
	{
		static readonly Color Back = Color.White;

		// left half red, right half blue
		static Bitmap Halves(int width, int height)
		{
			Bitmap bmp = Pixels.Canvas(width, height, Color.Red);
			// Blue starts at width / 2 and takes the rest, so an odd width gives blue the extra
			// column.
			using (Graphics gr = Graphics.FromImage(bmp))
				gr.FillRectangle(Brushes.Blue, width / 2, 0, width - width / 2, height);
			return bmp;
		}

		[Fact]
		public void DrawImageEx_DrawsTheSourcePartScaledIntoItsRectangle()
		{
			using (Bitmap image = Halves(4, 4))
			using (Bitmap bmp = Pixels.Canvas(40, 40, Back))
			{
				// The source part is the blue right half (columns 2–3 of a 4 by 4 image). It is
				// stretched four times across and four times down into an 8 by 16 rectangle.
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.DrawImageEx(gr, image, new Rectangle(10, 10, 8, 16), new Rectangle(2, 0, 2, 4));

				// Everything that is not white must fill the destination exactly.
				Assert.Equal(new Rectangle(10, 10, 8, 16), Pixels.Bounds(bmp, Pixels.NotOf(Back)));
				Assert.True(Pixels.Is(bmp, 14, 18, Color.Blue));
				// No pixel may be strongly red, not even at the edge next to the source part.
				Assert.Equal(0, Pixels.Count(bmp, c => c.R > 200 && c.B < 100));
			}
		}

		[Fact]
		public void DrawImageEx_WithAColourKey_LeavesThatColoursPixelsUntouched()
		{
			using (Bitmap image = Halves(10, 10))
			using (Bitmap bmp = Pixels.Canvas(10, 10, Back))
			using (ImageAttributes attributes = new ImageAttributes())
			{
				// Red as both the low and the high key makes exactly red transparent, so the white
				// canvas shows through the left half.
				attributes.SetColorKey(Color.Red, Color.Red);
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.DrawImageEx(gr, image, new Rectangle(0, 0, 10, 10), 0, 0, 10, 10, attributes);

				Assert.True(Pixels.Is(bmp, 2, 5, Back));
				Assert.True(Pixels.Is(bmp, 7, 5, Color.Blue));
			}
		}

		[Fact]
		public void DrawImageEx_WithOpacity_BlendsTheImageOverTheBackground()
		{
			using (Bitmap image = Pixels.Canvas(4, 4, Color.Blue))
			using (Bitmap bmp = Pixels.Canvas(30, 10, Color.Red))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
				{
					// Opacity 0 draws nothing and 128 blends about half. Opacity 255 draws solid,
					// and that third call also scales the 4 by 4 image to 8 by 8.
					GraphicsEx.DrawImageEx(gr, image, 0, 0, 0);
					GraphicsEx.DrawImageEx(gr, image, 10, 0, 128);
					GraphicsEx.DrawImageEx(gr, image, new Rectangle(20, 0, 8, 8), new Rectangle(0, 0, 4, 4), 255);
				}

				Assert.True(Pixels.Is(bmp, 1, 1, Color.Red));
				// Blue at 128/255 over red leaves 255 × 127/255 = 127 red and adds 128 blue.
				Assert.True(Pixels.Near(bmp.GetPixel(11, 1), Color.FromArgb(127, 0, 128), 2), bmp.GetPixel(11, 1).ToString());
				Assert.True(Pixels.Is(bmp, 24, 4, Color.Blue));
				// The pixels just left of, right of and below the 8 by 8 rectangle starting at
				// (20,0) stay red.
				Assert.True(Pixels.Is(bmp, 19, 4, Color.Red) && Pixels.Is(bmp, 28, 4, Color.Red) && Pixels.Is(bmp, 24, 8, Color.Red));
			}
		}

		[Fact]
		public void DrawImage_WithARepeatBlock_KeepsTheCornersAndFillsTheRectangleOnlyInsideTheClip()
		{
			// a 9x9 image: a 3-pixel frame of four corner colours around a green middle
			using (Bitmap image = Pixels.Canvas(9, 9, Color.Green))
			using (Bitmap bmp = Pixels.Canvas(50, 40, Back))
			using (Bitmap clipped = Pixels.Canvas(50, 40, Back))
			{
				using (Graphics gr = Graphics.FromImage(image))
				{
					gr.FillRectangle(Brushes.Red, 0, 0, 3, 3);
					gr.FillRectangle(Brushes.Blue, 6, 0, 3, 3);
					gr.FillRectangle(Brushes.Yellow, 0, 6, 3, 3);
					gr.FillRectangle(Brushes.Black, 6, 6, 3, 3);
				}
				// The first drawing uses the destination as its clip; the second uses a 20 by 20
				// rectangle. Both pass Size(1,1) and Point(4,4).
				Rectangle dest = new Rectangle(5, 5, 40, 30);
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.DrawImage(gr, image, dest, dest, new Size(1, 1), new Point(4, 4), null);
				using (Graphics gr = Graphics.FromImage(clipped))
					GraphicsEx.DrawImage(gr, image, dest, new Rectangle(0, 0, 20, 20), new Size(1, 1), new Point(4, 4), null);

				Assert.Equal(dest, Pixels.Bounds(bmp, Pixels.NotOf(Back)));
				// The white count minus the 50 × 40 − 40 × 30 = 800 pixels outside the destination
				// must be zero, so every pixel inside is painted.
				Assert.Equal(0, Pixels.Count(bmp, Pixels.Of(Back)) - (50 * 40 - 40 * 30));
				// Each 3 by 3 corner colour appears unscaled at the matching corner of the 40 by
				// 30 destination.
				Assert.Equal(new Rectangle(5, 5, 3, 3), Pixels.Bounds(bmp, Pixels.Of(Color.Red)));
				Assert.Equal(new Rectangle(42, 5, 3, 3), Pixels.Bounds(bmp, Pixels.Of(Color.Blue)));
				Assert.Equal(new Rectangle(5, 32, 3, 3), Pixels.Bounds(bmp, Pixels.Of(Color.Yellow)));
				Assert.Equal(new Rectangle(42, 32, 3, 3), Pixels.Bounds(bmp, Pixels.Of(Color.Black)));
				Assert.True(Pixels.Is(bmp, 25, 20, Color.Green));

				// With the clip, painting stops at 20 on both axes. Inside the clip the pixels
				// match the unclipped drawing, so the clip cuts the result without rescaling it.
				Assert.Equal(Rectangle.FromLTRB(5, 5, 20, 20), Pixels.Bounds(clipped, Pixels.NotOf(Back)));
				for (int y = 5; y < 20; y++)
					for (int x = 5; x < 20; x++)
						Assert.Equal(bmp.GetPixel(x, y), clipped.GetPixel(x, y));
			}
		}

		[Fact]
		public void DrawImage_WithARepeatBlockAndAColourKey_LetsTheBackgroundThroughTheKeyedMiddle()
		{
			// a 9x9 image: a 3-pixel green frame around a purple middle
			using (Bitmap image = Pixels.Canvas(9, 9, Color.Green))
			using (Bitmap bmp = Pixels.Canvas(30, 20, Back))
			using (ImageAttributes attributes = new ImageAttributes())
			{
				using (Graphics gr = Graphics.FromImage(image))
					gr.FillRectangle(Brushes.Purple, 3, 3, 3, 3);
				// Only exact purple is keyed out, leaving the green frame opaque.
				attributes.SetColorKey(Color.Purple, Color.Purple);
				Rectangle dest = new Rectangle(0, 0, 30, 20);
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.DrawImage(gr, image, dest, dest, new Size(1, 1), new Point(4, 4), attributes);

				// The keyed middle covers everything inside the 3-pixel green border, 24 by 14 =
				// 336 pixels, where white shows through. The other 600 − 336 = 264 pixels are
				// green.
				Assert.Equal(Rectangle.FromLTRB(3, 3, 27, 17), Pixels.Bounds(bmp, Pixels.Of(Back)));
				Assert.Equal(24 * 14, Pixels.Count(bmp, Pixels.Of(Back)));
				Assert.Equal(30 * 20 - 24 * 14, Pixels.Count(bmp, Pixels.Of(Color.Green)));
			}
		}

		[Fact]
		public void BlendRectangle_BlendsTheColourOverThePixels()
		{
			using (Bitmap bmp = Pixels.Canvas(10, 10, Color.White))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.BlendRectangle(gr, new Rectangle(2, 2, 4, 4), Color.FromArgb(128, Color.Blue));

				// Blue at 128 alpha over white lowers red and green to about 127 and leaves blue
				// at 255.
				Assert.True(Pixels.Near(bmp.GetPixel(3, 3), Color.FromArgb(127, 127, 255), 2), bmp.GetPixel(3, 3).ToString());
				Assert.True(Pixels.Is(bmp, 7, 7, Color.White));
			}
		}

		[Fact]
		public void CurrentDpi_IsAPositiveSize()
		{
			// The DPI comes from the running system, so only its sign is checked.
			Size dpi = GraphicsEx.CurrentDpi;

			Assert.True(dpi.Width > 0 && dpi.Height > 0);
		}
	}
}
