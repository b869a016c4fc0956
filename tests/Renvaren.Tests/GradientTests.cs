using System;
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

				Func<int, Color> at = i => direction == FillDirection.Horizontal ? bmp.GetPixel(i, 50) : bmp.GetPixel(50, i);
				Assert.Equal(Color.Red.ToArgb(), at(0).ToArgb());
				Assert.True(Pixels.Near(at(99), Color.Blue, 3));
				for (int i = 1; i < 100; i++)
				{
					Assert.InRange(at(i - 1).R - at(i).R, 2, 3);
					Assert.InRange(at(i).B - at(i - 1).B, 2, 3);
				}
				Assert.Equal(bmp.GetPixel(30, 30), direction == FillDirection.Horizontal ? bmp.GetPixel(30, 80) : bmp.GetPixel(80, 30));
			}
		}

		[Fact]
		public void DrawGradient_PutsAMiddleColourAtItsOffset_AndPortionsDrawTheSamePixelsAsTheWhole()
		{
			GradientColor gradient = new GradientColor(FillDirection.Horizontal)
			{
				StartColor = Color.Red, EndColor = Color.Blue, MiddleColor1 = Color.Lime, MiddleColor1Offset = 30
			};
			using (Bitmap whole = new Bitmap(100, 10))
			using (Bitmap halves = new Bitmap(100, 10))
			{
				using (Graphics gr = Graphics.FromImage(whole))
					GraphicsEx.DrawGradient(gr, gradient, new Rectangle(0, 0, 100, 10));
				using (Graphics gr = Graphics.FromImage(halves))
				{
					GraphicsEx.DrawGradient(gr, gradient, new Rectangle(0, 0, 50, 10), new Rectangle(0, 0, 100, 10));
					GraphicsEx.DrawGradient(gr, gradient, new Rectangle(50, 0, 50, 10), new Rectangle(0, 0, 100, 10));
				}

				Assert.Equal(Color.Lime.ToArgb(), whole.GetPixel(30, 5).ToArgb());
				for (int x = 0; x < 100; x++)
					Assert.True(Pixels.Near(halves.GetPixel(x, 5), whole.GetPixel(x, 5), 1), x + ": " + halves.GetPixel(x, 5) + " " + whole.GetPixel(x, 5));
			}
		}

		[Fact]
		public void DrawVistaGradient_FillsItsRectangleWithShadesOfItsColour()
		{
			foreach (Color color in new[] { Color.SteelBlue, Color.Gray })
			{
				using (Bitmap bmp = Pixels.Canvas(20, 40, Color.Black))
				{
					using (Graphics gr = Graphics.FromImage(bmp))
						GraphicsEx.DrawVistaGradient(gr, color, new Rectangle(0, 0, 20, 40));

					Assert.True(Pixels.Near(bmp.GetPixel(10, 21), color, 8));
					for (int y = 0; y < 40; y++)
					{
						Color shade = bmp.GetPixel(10, y);
						Assert.InRange(shade.GetBrightness(), color.GetBrightness(), 1f);
						Assert.InRange(shade.GetHue(), color.GetHue() - 3, color.GetHue() + 3);
					}
					Assert.True(bmp.GetPixel(10, 0).GetBrightness() > bmp.GetPixel(10, 19).GetBrightness());
				}
			}
		}
	}
}
