/*
 * Draws gradients into bitmaps and reads the pixels back. A two-colour gradient must change
 * steadily along its fill direction and stay constant across it. A gradient with one or two middle
 * colours must show the first one exactly at its offset. Drawing such a gradient in strips, each
 * strip using the full rectangle as its source, must give the same pixels as drawing it whole. The
 * Vista-style gradient must keep its colour's hue while lightening towards the top.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class GradientTests
	{
		[Theory]
		[InlineData(FillDirection.Horizontal)]
		[InlineData(FillDirection.Vertical)]
		public void DrawGradient_GoesSteadilyFromTheStartToTheEndColour(FillDirection direction)
		{
			GradientColor gradient = new GradientColor(direction) { StartColor = Color.Red, EndColor = Color.Blue };
			using (Bitmap bmp = new Bitmap(100, 100))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
					GraphicsEx.DrawGradient(gr, gradient, new Rectangle(0, 0, 100, 100));

				// Reads along the fill direction at the centre line, so one set of assertions
				// covers both directions.
				Func<int, Color> at = i => direction == FillDirection.Horizontal ? bmp.GetPixel(i, 50) : bmp.GetPixel(50, i);
				Assert.Equal(Color.Red.ToArgb(), at(0).ToArgb());
				// From red to blue over 100 pixels, each channel moves about 2.55 per pixel. The
				// last pixel may therefore sit just short of pure blue, and each neighbouring step
				// below changes red and blue by 2 or 3.
				Assert.True(Pixels.Near(at(99), Color.Blue, 3));
				for (int i = 1; i < 100; i++)
				{
					Assert.InRange(at(i - 1).R - at(i).R, 2, 3);
					Assert.InRange(at(i).B - at(i - 1).B, 2, 3);
				}
				// Across the fill direction nothing changes, so two pixels at the same position
				// along the gradient must match.
				Assert.Equal(bmp.GetPixel(30, 30), direction == FillDirection.Horizontal ? bmp.GetPixel(30, 80) : bmp.GetPixel(80, 30));
			}
		}

		[Fact]
		public void DrawGradient_PutsAMiddleColourAtItsOffset_AndPartsDrawTheSamePixelsAsTheWhole()
		{
			// A 100-pixel rectangle is used, so offset 30 is where the lime pixel is expected: at
			// pixel 30.
			GradientColor one = new GradientColor(FillDirection.Horizontal)
			{
				StartColor = Color.Red, EndColor = Color.Blue, MiddleColor1 = Color.Lime, MiddleColor1Offset = 30
			};
			GradientColor two = new GradientColor(FillDirection.Vertical)
			{
				StartColor = Color.Black, EndColor = Color.Blue, MiddleColor1 = Color.Red, MiddleColor1Offset = 25,
				MiddleColor2 = Color.Yellow, MiddleColor2Offset = 75
			};

			// parts that end and start at a middle colour, and one split between them
			AssertPartsDrawTheWhole(one, 30, 50);
			AssertPartsDrawTheWhole(two, 25, 75);
		}

		/// <summary>
		/// Draws the gradient once into a whole 100-pixel strip and once as consecutive parts. Each
		/// part passes the whole strip as its source rectangle, so it draws its own section of the
		/// full gradient. Every pixel of the two drawings must agree within 1.
		/// </summary>
		static void AssertPartsDrawTheWhole(GradientColor gradient, params int[] splits)
		{
			bool horizontal = gradient.FillDirection == FillDirection.Horizontal;
			Rectangle srcRect = horizontal ? new Rectangle(0, 0, 100, 10) : new Rectangle(0, 0, 10, 100);
			using (Bitmap whole = new Bitmap(srcRect.Width, srcRect.Height))
			using (Bitmap parts = new Bitmap(srcRect.Width, srcRect.Height))
			{
				using (Graphics gr = Graphics.FromImage(whole))
					GraphicsEx.DrawGradient(gr, gradient, srcRect);
				using (Graphics gr = Graphics.FromImage(parts))
				{
					int from = 0;
					// Appending 100 makes the last part run to the end. For splits 30 and 50 the
					// parts are 0–30, 30–50 and 50–100.
					foreach (int to in new List<int>(splits) { 100 })
					{
						GraphicsEx.DrawGradient(gr, gradient, horizontal ? new Rectangle(from, 0, to - from, 10) : new Rectangle(0, from, 10, to - from), srcRect);
						from = to;
					}
				}

				Func<Bitmap, int, Color> at = (bmp, i) => horizontal ? bmp.GetPixel(i, 5) : bmp.GetPixel(5, i);
				// In both callers the first split is the first middle colour's offset, so the
				// whole drawing must show that colour exactly there.
				Assert.Equal(gradient.MiddleColor1.ToArgb(), at(whole, splits[0]).ToArgb());
				for (int i = 0; i < 100; i++)
					Assert.True(Pixels.Near(at(parts, i), at(whole, i), 1), i + ": " + at(parts, i) + " " + at(whole, i));
			}
		}

		[Fact]
		public void DrawVistaGradient_FillsItsRectangleWithShadesOfItsColour()
		{
			foreach (Color color in new[] { Color.SteelBlue, Color.Gray })
			{
				// The canvas is black, so an unpainted pixel would fail the brightness check
				// below.
				using (Bitmap bmp = Pixels.Canvas(20, 40, Color.Black))
				{
					using (Graphics gr = Graphics.FromImage(bmp))
						GraphicsEx.DrawVistaGradient(gr, color, new Rectangle(0, 0, 20, 40));

					// Just below the middle the shade is within 8 of the colour itself. Every row
					// keeps the colour's hue within 3 degrees and is at least as bright as the
					// colour.
					Assert.True(Pixels.Near(bmp.GetPixel(10, 21), color, 8));
					for (int y = 0; y < 40; y++)
					{
						Color shade = bmp.GetPixel(10, y);
						Assert.InRange(shade.GetBrightness(), color.GetBrightness(), 1f);
						Assert.InRange(shade.GetHue(), color.GetHue() - 3, color.GetHue() + 3);
					}
					// The top row is brighter than the row just above the middle.
					Assert.True(bmp.GetPixel(10, 0).GetBrightness() > bmp.GetPixel(10, 19).GetBrightness());
				}
			}
		}
	}
}
