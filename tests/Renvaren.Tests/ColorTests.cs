/*
 * Checks the HSL and HSV colour types against System.Drawing colours. It covers round trips
 * through both forms, building colours from components, range checks on components, and equality
 * by component. The expected colours show that ColorHSL takes hue as a fraction of a turn (2/3 is
 * blue, 1 is red), while ColorHSV takes hue in degrees (120 is lime, 180 is cyan).
 */
using System;
using System.Drawing;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class ColorTests
	{
		/// <summary>
		/// The six primary and secondary colours at full saturation and brightness.
		/// </summary>
		static readonly Color[] Saturated = { Color.Red, Color.Lime, Color.Blue, Color.Yellow, Color.Cyan, Color.Magenta };

		[Fact]
		public void ColorHSLAndColorHSV_FromAColourAndBack_GiveTheSameColour()
		{
			foreach (Color color in Saturated)
			{
				Assert.Equal(color.ToArgb(), new ColorHSL(color).ToColor().ToArgb());
				Assert.Equal(color.ToArgb(), ColorHSV.FromColor(color).ToColor().ToArgb());
			}
			// Greys have zero saturation and so no hue. Black and white also sit at the two ends
			// of the lightness and value range.
			foreach (Color grey in new[] { Color.Black, Color.Gray, Color.White })
			{
				Assert.Equal(grey.ToArgb(), ColorHSL.FormColor(grey).ToColor().ToArgb());
				Assert.Equal(grey.ToArgb(), ColorHSV.FromColor(grey).ToColor().ToArgb());
			}
		}

		[Fact]
		public void ColoursMadeFromTheirComponents_AreTheExpectedColours()
		{
			Assert.Equal(Color.Blue.ToArgb(), new ColorHSL(2 / 3.0, 1, 0.5).ToColor().ToArgb());
			// Lightness 0.75 at full saturation lies halfway from red to white. The chroma is 0.5
			// and the offset is 0.5, so the result is 255, 128, 128.
			Assert.Equal(Color.FromArgb(255, 128, 128).ToArgb(), ColorHSL.ToColor(0, 1, 0.75).ToArgb());
			Assert.Equal(Color.Red.ToArgb(), new ColorHSV(0, 1, 1).ToColor().ToArgb());
			// Hue 180 degrees is cyan. Value 128/255 scales it to 0, 128, 128.
			Assert.Equal(Color.FromArgb(0, 128, 128).ToArgb(), ColorHSV.ToColor(180, 1, 128 / 255.0).ToArgb());

			ColorHSV hsv = new ColorHSV(Color.Red);
			Assert.Equal(1, hsv.Value);
			// Value 1 halves to 0.5, and 0.5 × 255 = 127.5. The test expects that to come out as a
			// red channel of 127.
			hsv.Value = hsv.Value / 2;
			Assert.Equal(127, hsv.ToColor().R);
		}

		[Fact]
		public void ComponentsOutsideZeroToOne_Throw()
		{
			// Saturation, lightness and value must each lie between 0 and 1. This holds both in
			// the constructor and in each setter, so 1.1, -0.1 and 2 all throw.
			Assert.Throws<ArgumentException>(() => new ColorHSL(0, 1.1, 0.5));
			Assert.Throws<ArgumentException>(() => new ColorHSL(0, 0.5, -0.1));
			Assert.Throws<ArgumentException>(() => new ColorHSV(0, -0.1, 0.5));
			Assert.Throws<ArgumentException>(() => new ColorHSV(0, 0.5, 1.1));
			ColorHSL hsl = new ColorHSL(Color.Red);
			Assert.Throws<ArgumentException>(() => hsl.Saturation = 2);
			Assert.Throws<ArgumentException>(() => hsl.Lightness = 2);
			ColorHSV hsv = new ColorHSV(Color.Red);
			Assert.Throws<ArgumentException>(() => hsv.Saturation = 2);
			Assert.Throws<ArgumentException>(() => hsv.Value = 2);
		}

		[Fact]
		public void Equality_ComparesTheComponents()
		{
			// Red built from a Color compares equal to hue 1, saturation 1, lightness 0.5 given
			// directly.
			Assert.True(new ColorHSL(Color.Red) == new ColorHSL(1, 1, 0.5));
			Assert.True(new ColorHSL(Color.Red) != new ColorHSL(Color.Blue));
			Assert.True(new ColorHSL(Color.Red).Equals(new ColorHSL(Color.Red)));
			// Equals with an object of another type is false, whether that object is a Color here
			// or a ColorHSL compared with a ColorHSV below.
			Assert.False(new ColorHSL(Color.Red).Equals(Color.Red));
			Assert.True(new ColorHSV(Color.Lime) == new ColorHSV(120, 1, 1));
			Assert.True(new ColorHSV(Color.Lime) != new ColorHSV(120, 1, 0.5));
			// Grey and black have no defined hue, yet two conversions of the same grey must still
			// compare equal.
			Assert.True(new ColorHSV(Color.Gray) == new ColorHSV(Color.Gray));
			Assert.True(new ColorHSV(Color.Black) == new ColorHSV(Color.Black));
			Assert.False(new ColorHSV(Color.Lime).Equals(new ColorHSL(Color.Lime)));
		}
	}
}
