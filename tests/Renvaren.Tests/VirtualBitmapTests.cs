/*
 * Exercises VirtualBitmap in its 32-bit RGB and 16-bit 565 formats by reading its raw pixel memory
 * through Scan0 and Stride. Tests fill or blend regions with BlendRect and copy between bitmaps
 * and Graphics with GraphicsEx.DrawImageEx. They then read single pixels back with Marshal and
 * compare exact values. Colours are written as packed integers: 0xRRGGBB for 32-bit, and 565 words
 * with red in the top five bits (0xF800), green in the middle six (0x07E0) and blue in the low
 * five (0x001F).
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class VirtualBitmapTests
	{
		static int Pixel32(VirtualBitmap bmp, int x, int y)
		{
			// Reads the 4-byte pixel at column x of row y and masks off the top byte, so only RGB
			// is compared.
			return Marshal.ReadInt32(bmp.Scan0, y * bmp.Stride + x * 4) & 0xFFFFFF;
		}

		static int Pixel16(VirtualBitmap bmp, int x, int y)
		{
			// ReadInt16 is signed; the ushort cast keeps a pixel such as 0xF800 from turning
			// negative.
			return (ushort)Marshal.ReadInt16(bmp.Scan0, y * bmp.Stride + x * 2);
		}

		/// <summary>
		/// Builds a one-row ARGB bitmap with one pixel per colour given, used as a source for image
		/// blends.
		/// </summary>
		static Bitmap Row(params Color[] colors)
		{
			Bitmap bmp = new Bitmap(colors.Length, 1, PixelFormat.Format32bppArgb);
			for (int x = 0; x < colors.Length; x++)
				bmp.SetPixel(x, 0, colors[x]);
			return bmp;
		}

		[Theory]
		[InlineData(PixelFormat.Format16bppRgb565, 40)]
		[InlineData(PixelFormat.Format32bppRgb, 76)]
		public void Construction_GivesTheSizeStrideAndZeroedPixels(PixelFormat format, int stride)
		{
			using (VirtualBitmap bmp = new VirtualBitmap(19, 7, format))
			{
				Assert.Equal(19, bmp.Width);
				Assert.Equal(7, bmp.Height);
				Assert.Equal(format, bmp.PixelFormat);
				// Rows are padded to a multiple of four bytes: 19 pixels at 2 bytes is 38, rounded
				// up to 40; at 4 bytes, 76 needs no padding.
				Assert.Equal(stride, bmp.Stride);
				for (int offset = 0; offset < stride * 7; offset++)
					Assert.Equal(0, Marshal.ReadByte(bmp.Scan0, offset));
			}
		}

		[Fact]
		public void BlendRect_WithAHalfTransparentColour_MovesThePixelsHalfway()
		{
			using (VirtualBitmap bmp32 = new VirtualBitmap(8, 8, PixelFormat.Format32bppRgb))
			using (VirtualBitmap bmp16 = new VirtualBitmap(8, 8, PixelFormat.Format16bppRgb565))
			{
				// Red at alpha 128 over the zeroed pixels gives red 0x80 in 32-bit and the top red
				// bit 0x8000 in 565, while (6,6) and (1,3) outside the rectangle stay 0.
				bmp32.BlendRect(new Rectangle(2, 2, 4, 4), Color.FromArgb(128, 255, 0, 0));
				bmp16.BlendRect(new Rectangle(2, 2, 4, 4), Color.FromArgb(128, 255, 0, 0));
				// It spans x -2 to 10 of an 8-pixel-wide bitmap, so the fill is expected to be
				// clipped to x 0..7.
				bmp16.BlendRect(new Rectangle(-2, 6, 12, 1), Color.Red);

				Assert.Equal(0x800000, Pixel32(bmp32, 3, 3));
				Assert.Equal(0, Pixel32(bmp32, 6, 6));
				Assert.Equal(0x8000, Pixel16(bmp16, 3, 3));
				Assert.Equal(0, Pixel16(bmp16, 1, 3));
				// a rectangle over both edges blends its own row only
				Assert.Equal(new[] { 0, 0xF800, 0xF800, 0 }, new[] { Pixel16(bmp16, 7, 5), Pixel16(bmp16, 0, 6), Pixel16(bmp16, 7, 6), Pixel16(bmp16, 0, 7) });
			}
		}

		[Fact]
		public void BlendRect_WithABitmap_BlendsItMirroredWhenAskedAndClippedAtTheEdges()
		{
			// libgdiplus hands the bitmap's pixels over with alpha 255, so opaque pixels show the blend here
			using (Bitmap row = Row(Color.Red, Color.Lime, Color.Blue, Color.Black))
			using (VirtualBitmap bmp32 = new VirtualBitmap(6, 2, PixelFormat.Format32bppRgb))
			using (VirtualBitmap bmp16 = new VirtualBitmap(6, 2, PixelFormat.Format16bppRgb565))
			using (VirtualBitmap narrow = new VirtualBitmap(2, 2, PixelFormat.Format32bppRgb))
			{
				// White backgrounds make opaque black blended in distinguishable from untouched
				// pixels.
				bmp32.BlendRect(new Rectangle(0, 0, 6, 2), Color.White);
				narrow.BlendRect(new Rectangle(0, 0, 2, 2), Color.White);
				// At x -1 the row's first pixel falls off the left edge, so narrow gets Lime then
				// Blue, and anything past x 1 is cut off.
				narrow.BlendRect(new Rectangle(-1, 0, 4, 1), row, 0, 0, VirtualBitmap.BlendMirroring.None);
				// Opaque pixels replace the white, so Black at x 3 reads 0.
				bmp32.BlendRect(0, 0, 4, 1, row, 0, 0, VirtualBitmap.BlendMirroring.None);
				// Mirroring reverses the row to Black, Blue, Lime, Red; starting at x -1 drops
				// Black, so x 0..2 show Blue, Lime, Red and x 3 stays white.
				bmp32.BlendRect(new Rectangle(-1, 1, 4, 1), row, 0, 0, VirtualBitmap.BlendMirroring.Horizontal);
				// From x 4 of a 6-wide bitmap only Red and Lime land, as 0xF800 and 0x07E0.
				bmp16.BlendRect(4, 0, 4, 1, row, 0, 0, VirtualBitmap.BlendMirroring.None);

				Assert.Equal(new[] { 0xFF0000, 0x00FF00, 0x0000FF, 0 }, new[] { Pixel32(bmp32, 0, 0), Pixel32(bmp32, 1, 0), Pixel32(bmp32, 2, 0), Pixel32(bmp32, 3, 0) });
				Assert.Equal(new[] { 0x0000FF, 0x00FF00, 0xFF0000, 0xFFFFFF }, new[] { Pixel32(bmp32, 0, 1), Pixel32(bmp32, 1, 1), Pixel32(bmp32, 2, 1), Pixel32(bmp32, 3, 1) });
				Assert.Equal(new[] { 0, 0xF800, 0x07E0 }, new[] { Pixel16(bmp16, 3, 0), Pixel16(bmp16, 4, 0), Pixel16(bmp16, 5, 0) });
				// a rectangle over both edges keeps to its row
				Assert.Equal(new[] { 0x00FF00, 0x0000FF, 0xFFFFFF }, new[] { Pixel32(narrow, 0, 0), Pixel32(narrow, 1, 0), Pixel32(narrow, 0, 1) });
			}
		}

		[Fact]
		public void TwoSourceBlend_GivesTheFirstSourceAtFullOpacityAndTheSecondAtNone()
		{
			using (VirtualBitmap red = new VirtualBitmap(4, 4, PixelFormat.Format16bppRgb565))
			using (VirtualBitmap blue = new VirtualBitmap(4, 4, PixelFormat.Format16bppRgb565))
			using (VirtualBitmap dst = new VirtualBitmap(8, 4, PixelFormat.Format16bppRgb565))
			{
				red.BlendRect(new Rectangle(0, 0, 4, 4), Color.Red);
				blue.BlendRect(new Rectangle(0, 0, 4, 4), Color.Blue);

				// Opacity 255 is expected to give the first source alone, and opacity 0 the second
				// alone, here into x 4..7.
				GraphicsEx.DrawImageEx(dst, red, blue, new Rectangle(0, 0, 4, 4), Point.Empty, Point.Empty, 255);
				GraphicsEx.DrawImageEx(dst, red, blue, new Rectangle(4, 0, 4, 4), Point.Empty, Point.Empty, 0);

				// Only the top four red bits are checked, leaving room for rounding, while green
				// and blue must be zero.
				Assert.Equal(0xF000, Pixel16(dst, 1, 1) & 0xF000);
				Assert.Equal(0, Pixel16(dst, 1, 1) & 0x07FF);
				Assert.Equal(0x001F, Pixel16(dst, 5, 1));
				// A target from x 6 to 10 overruns the 8-pixel-wide destination and is expected to
				// throw rather than clip.
				Assert.Throws<System.ArgumentException>(() => GraphicsEx.DrawImageEx(dst, red, blue, new Rectangle(6, 0, 4, 4), Point.Empty, Point.Empty, 0));
			}
		}

		[Fact]
		public void DrawImageEx_DrawsAVirtualBitmapOntoAGraphicsAtThePlaceAndSizeAsked()
		{
			using (VirtualBitmap image = new VirtualBitmap(4, 4, PixelFormat.Format32bppRgb))
			using (Bitmap copied = Pixels.Canvas(30, 30, Color.White))
			using (Bitmap stretched = Pixels.Canvas(30, 30, Color.White))
			{
				image.BlendRect(new Rectangle(0, 0, 4, 4), Color.Blue);
				using (Graphics gr = Graphics.FromImage(copied))
					GraphicsEx.DrawImageEx(gr, image, 2, 3);
				using (Graphics gr = Graphics.FromImage(stretched))
					GraphicsEx.DrawImageEx(gr, image, new Rectangle(10, 10, 16, 8), new Rectangle(0, 0, 4, 4));

				Assert.Equal(new Rectangle(2, 3, 4, 4), Pixels.Bounds(copied, Pixels.Of(Color.Blue)));
				Assert.Equal(new Rectangle(10, 10, 16, 8), Pixels.Bounds(stretched, Pixels.Of(Color.Blue)));
				// The white count shows that no blue spread outside the 16 by 8 stretched
				// rectangle.
				Assert.Equal(30 * 30 - 16 * 8, Pixels.Count(stretched, Pixels.Of(Color.White)));
			}
		}

		[Fact]
		public void AnImageDrawnIntoA565VirtualBitmap_LandsThere()
		{
			// The third pixel is Blue with alpha 0, so it should leave its destination pixel
			// black.
			using (Bitmap image = Row(Color.Red, Color.Lime, Color.FromArgb(0, Color.Blue)))
			using (VirtualBitmap bmp = new VirtualBitmap(6, 2, PixelFormat.Format16bppRgb565))
			{
				// Source columns 0..2 go to x 2..4 of row 1.
				GraphicsEx.DrawImageEx(bmp, image, new Rectangle(2, 1, 3, 1), new Rectangle(0, 0, 3, 1), null);

				// the 16-bit blend keeps 5 bits of alpha: an opaque pixel comes within a step or two of its colour
				Assert.Equal(0, Pixel16(bmp, 1, 1));
				Assert.InRange(Pixel16(bmp, 2, 1) >> 11, 29, 31);
				Assert.Equal(0, Pixel16(bmp, 2, 1) & 0x07FF);
				// Shifting by 5 keeps any red bits too, so the 60..63 range also requires red to
				// be zero.
				Assert.InRange(Pixel16(bmp, 3, 1) >> 5, 60, 63);
				Assert.Equal(0, Pixel16(bmp, 4, 1));
				Assert.Equal(0, Pixel16(bmp, 2, 0));
			}
		}

		[Fact]
		public void AnImageDrawnIntoA32BitVirtualBitmap_LandsInItsRectangleBlendedByItsAlpha()
		{
			using (Bitmap image = Row(Color.Red, Color.FromArgb(128, Color.Red)))
			using (VirtualBitmap bmp = new VirtualBitmap(5, 1))
			{
				bmp.BlendRect(new Rectangle(0, 0, 5, 1), Color.White);
				GraphicsEx.DrawImageEx(bmp, image, new Rectangle(1, 0, 2, 1), new Rectangle(0, 0, 2, 1), null);

				Assert.Equal(new[] { 0xFFFFFF, 0xFF0000 }, new[] { Pixel32(bmp, 0, 0), Pixel32(bmp, 1, 0) });
				// Red at alpha 128 over white keeps red at 255 and brings green and blue close to
				// 127.
				Assert.True(Pixels.Near(Color.FromArgb(Pixel32(bmp, 2, 0)), Color.FromArgb(0, 255, 127, 127), 2), Pixel32(bmp, 2, 0).ToString("X6"));
				// Pixels 3 and 4 lie outside the target rectangle and stay white.
				Assert.Equal(new[] { 0xFFFFFF, 0xFFFFFF }, new[] { Pixel32(bmp, 3, 0), Pixel32(bmp, 4, 0) });
			}
		}

		[Fact]
		public void Dispose_FreesTheBitmapAndRaisesDisposed()
		{
			VirtualBitmap bmp = new VirtualBitmap(4, 4);
			bool raised = false;
			// The handler records whether the event came from this bitmap.
			bmp.Disposed += (sender, e) => raised = sender == bmp;
			Assert.NotEqual(System.IntPtr.Zero, bmp.HDC);

			bmp.Dispose();

			Assert.True(raised);
			Assert.True(bmp.IsDisposed);
			// After Dispose, the bitmap handle reads zero.
			Assert.Equal(System.IntPtr.Zero, bmp.HBitmap);
		}
	}
}
