/*
 * Checks the text helpers in GraphicsEx by drawing into a 200 by 100 white bitmap and reading the
 * drawn pixels back through Pixels. Each test measures text with MeasureStringEx or MeasureString,
 * or draws it with DrawStringEx or DrawAlignedString. It then compares the expected rectangle with
 * the bounds of the ink found. xUnit builds a new instance for each test, so the bitmap, Graphics
 * and font are fresh every time and are disposed afterwards. Tests that draw more than once clear
 * to white between draws, so each check sees only its own ink.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class TextTests : IDisposable
	{
		const string Sentence = "The quick brown fox jumps over the lazy dog";
		/// <summary>
		/// Any pixel darker than brightness 0.6 counts as ink, so pale anti-aliased edges are left
		/// out; the ink bounds can therefore fall a little short of a measured size.
		/// </summary>
		static readonly Func<Color, bool> Ink = c => c.GetBrightness() < 0.6f;

		/// <summary>
		/// The canvas every test draws on; Pixels.Bounds and Pixels.Count scan it after each draw.
		/// </summary>
		readonly Bitmap m_bmp = Pixels.Canvas(200, 100, Color.White);
		readonly Graphics m_gr;
		readonly Font m_font = new Font(FontFamily.GenericSansSerif, 10f);

		public TextTests()
		{
			// Created in the constructor because a field initializer cannot read the instance
			// field m_bmp.
			m_gr = Graphics.FromImage(m_bmp);
		}

		public void Dispose()
		{
			// The Graphics is released before the bitmap it was created from.
			m_gr.Dispose();
			m_bmp.Dispose();
			m_font.Dispose();
		}

		[Fact]
		public void MeasureStringEx_GivesTheSizeThatDrawStringExDraws()
		{
			// Measuring happens on the untouched canvas, so the only ink read back comes from the
			// one draw at (5, 5).
			Size size = GraphicsEx.MeasureStringEx(m_gr, "Hello", m_font);
			GraphicsEx.DrawStringEx(m_gr, "Hello", m_font, Brushes.Black, 5, 5);

			Rectangle ink = Pixels.Bounds(m_bmp, Ink);
			Assert.True(size.Width > 10 && size.Height > 5);
			// The ink must fit the measured box placed at the draw origin, grown by one pixel for
			// rounding; the next check, with a floor of half the measured width, catches a
			// measurement much larger than the glyphs.
			Assert.True(new Rectangle(5, 5, size.Width + 1, size.Height + 1).Contains(ink), ink + " in " + size);
			Assert.InRange(ink.Width, size.Width / 2, size.Width + 1);
		}

		[Fact]
		public void MeasureString_WrapsAtTheWidth_AndTakesALineForEachLineBreak()
		{
			// One line's height in this font, the unit the heights below are counted in.
			int lineHeight = GraphicsEx.MeasureStringEx(m_gr, "one", m_font).Height;

			Size wrapped = GraphicsEx.MeasureString(m_gr, Sentence, m_font, 60);
			Assert.InRange(wrapped.Width, 1, 60);
			// The 43-character sentence is expected to need at least three lines at a width of 60
			// pixels.
			Assert.True(wrapped.Height >= 3 * lineHeight, wrapped.ToString());

			Size lines = GraphicsEx.MeasureString(m_gr, "one\ntwo\nthree", m_font, 1000);
			// Three lines split by line breaks give three line heights, within 3 pixels, and the
			// width is that of the widest line, "three".
			Assert.InRange(lines.Height, 3 * lineHeight - 3, 3 * lineHeight + 3);
			Assert.Equal(GraphicsEx.MeasureStringEx(m_gr, "three", m_font).Width, lines.Width);
		}

		[Fact]
		public void MeasureString_NeverHandsOneTextsWrapToAnotherOfTheSameLength()
		{
			Size narrow = GraphicsEx.MeasureString(m_gr, "iiiiiiiiii", m_font, 1000);
			Size wide = GraphicsEx.MeasureString(m_gr, "WWWWWWWWWW", m_font, 1000);

			// Ten i's and ten W's have the same length; W's must come out more than twice as wide,
			// so a size reused between texts of equal length would fail here.
			Assert.True(wide.Width > narrow.Width * 2, narrow + " " + wide);
		}

		[Fact]
		public void DrawAlignedString_PlacesTheTextByEachAlignment()
		{
			Rectangle layout = new Rectangle(10, 10, 180, 80);
			Size size = GraphicsEx.MeasureStringEx(m_gr, "Hi", m_font);
			// The expected origin comes from each value's name: ending in Left gives x 10, ending
			// in Right gives 190 minus the text width, otherwise it is centred; Top and Bottom set
			// y the same way within 10..90. A 20-pixel-wide text centred starts at 10 + (180 - 20)
			// / 2 = 90.
			foreach (Alignment alignment in Enum.GetValues(typeof(Alignment)))
			{
				m_gr.Clear(Color.White);
				// True is expected for text that fits the layout; the tests below expect false
				// when text overflows.
				Assert.True(GraphicsEx.DrawAlignedString(m_gr, "Hi", m_font, Brushes.Black, layout, alignment, DrawStringOptions.None));

				string name = alignment.ToString();
				int x = name.EndsWith("Left") ? 10 : name.EndsWith("Right") ? 190 - size.Width : 10 + (180 - size.Width) / 2;
				int y = name.StartsWith("Top") ? 10 : name.StartsWith("Bottom") ? 90 - size.Height : 10 + (80 - size.Height) / 2;
				Rectangle ink = Pixels.Bounds(m_bmp, Ink);
				Assert.True(new Rectangle(x, y, size.Width + 1, size.Height + 1).Contains(ink), name + ": " + ink);
			}
		}

		[Fact]
		public void DrawAlignedString_WrapsUnlessNoWrap_AndClipsUnlessNoClip()
		{
			Rectangle layout = new Rectangle(10, 10, 100, 80);
			int lineHeight = GraphicsEx.MeasureStringEx(m_gr, "one", m_font).Height;

			Assert.True(GraphicsEx.DrawAlignedString(m_gr, Sentence, m_font, Brushes.Black, layout, Alignment.TopLeft, DrawStringOptions.None));
			Rectangle ink = Pixels.Bounds(m_bmp, Ink);
			// Wrapped at 100 pixels, the sentence stays inside the layout and runs past two line
			// heights.
			Assert.True(layout.Contains(ink) && ink.Height > 2 * lineHeight, ink.ToString());

			m_gr.Clear(Color.White);
			// With NoWrap the sentence cannot fit in one line, so false is returned; the ink stays
			// one line high and is cut at the layout's right edge of 110, reaching at least 105.
			Assert.False(GraphicsEx.DrawAlignedString(m_gr, Sentence, m_font, Brushes.Black, layout, Alignment.TopLeft, DrawStringOptions.NoWrap));
			ink = Pixels.Bounds(m_bmp, Ink);
			Assert.True(layout.Contains(ink) && ink.Height <= lineHeight && ink.Right >= 105, ink.ToString());

			m_gr.Clear(Color.White);
			// Adding NoClip lets the single line run on past the layout, beyond x 150.
			GraphicsEx.DrawAlignedString(m_gr, Sentence, m_font, Brushes.Black, layout, Alignment.TopLeft, DrawStringOptions.NoWrap | DrawStringOptions.NoClip);
			Assert.True(Pixels.Bounds(m_bmp, Ink).Right > 150);
		}

		[Fact]
		public void DrawAlignedString_WithEllipsis_ReturnsTheEllipsisArea()
		{
			// An 80 by 20 layout holds one line, so with NoWrap the sentence overflows and gets an
			// ellipsis.
			Rectangle layout = new Rectangle(10, 10, 80, 20);
			Rectangle ellipsisArea;

			Assert.False(GraphicsEx.DrawAlignedString(m_gr, Sentence, m_font, Brushes.Black, layout, Alignment.TopLeft,
				DrawStringOptions.NoWrap | DrawStringOptions.DrawEllipsis, out ellipsisArea));

			Assert.False(ellipsisArea.IsEmpty);
			// The out rectangle gives where the ellipsis was placed, and it must lie inside the
			// layout.
			Assert.True(layout.Contains(ellipsisArea), ellipsisArea.ToString());
			Assert.True(Pixels.Count(m_bmp, Ink) > 0);
		}

		[Fact]
		public void DrawAlignedString_CallsTheLineDelegateOnceALineWithItsTextAndIndex()
		{
			List<string> lines = new List<string>();
			List<int> indexes = new List<int>();
			// The delegate takes over the drawing of each line and records its text and the index
			// of its first character in the whole text.
			GraphicsEx.DrawTextLine drawLine = (gr, line, font, brush, x, y, width, height, textIndex) =>
			{
				lines.Add(line);
				indexes.Add(textIndex);
			};
			Rectangle ellipsisArea;

			GraphicsEx.DrawAlignedString(m_gr, "one\ntwo\nthree", null, CompareOptions.None, m_font, Brushes.Black, null, null,
				new Rectangle(0, 0, 200, 100), Alignment.TopLeft, DrawStringOptions.None, out ellipsisArea, drawLine);

			Assert.Equal(new[] { "one", "two", "three" }, lines);
			// Indexes 0, 4 and 8 are where "one", "two" and "three" start once each line break is
			// counted.
			Assert.Equal(new[] { 0, 4, 8 }, indexes);
			// No ink is expected, since the delegate draws nothing itself.
			Assert.Equal(0, Pixels.Count(m_bmp, Ink));
		}

		[Fact]
		public void DrawAlignedString_RightToLeft_WrapsFromTheEndOfTheText()
		{
			List<string> lines = new List<string>();
			GraphicsEx.DrawTextLine drawLine = (gr, line, font, brush, x, y, width, height, textIndex) => lines.Add(line);
			Rectangle ellipsisArea;

			GraphicsEx.DrawAlignedString(m_gr, Sentence, null, CompareOptions.None, m_font, Brushes.Black, null, null,
				new Rectangle(0, 0, 80, 100), Alignment.TopRight, DrawStringOptions.RightToLeft, out ellipsisArea, drawLine);

			Assert.True(lines.Count > 2);
			// Right to left, the first line holds the end of the sentence and the last its start;
			// TrimEnd allows for a space left at the break.
			Assert.EndsWith("dog", lines[0].TrimEnd());
			Assert.StartsWith("The", lines[lines.Count - 1]);
		}

		[Fact]
		public void DrawAlignedString_DrawsTheSelectedTextInTheSelectionBrushesOverTheBackBrush()
		{
			Rectangle ellipsisArea;
			// "WORLD" is matched against "world" ignoring case; Yellow and Blue follow the black
			// text brush.
			GraphicsEx.DrawAlignedString(m_gr, "Hello world", "WORLD", CompareOptions.IgnoreCase, m_font, Brushes.Black, Brushes.Yellow, Brushes.Blue,
				new Rectangle(0, 0, 200, 100), Alignment.TopLeft, DrawStringOptions.None, out ellipsisArea, null);

			int helloWidth = GraphicsEx.MeasureStringEx(m_gr, "Hello ", m_font).Width;
			Rectangle selection = Pixels.Bounds(m_bmp, Pixels.Of(Color.Blue));
			// The Blue area must start where "world" begins, the width of "Hello " including the
			// space, within 2 pixels.
			Assert.InRange(selection.Left, helloWidth - 2, helloWidth + 2);
			// Yellow pixels are told apart by high red and green and low blue.
			Assert.True(Pixels.Count(m_bmp, c => c.R > 200 && c.G > 200 && c.B < 60) > 0);
			Assert.True(Pixels.Bounds(m_bmp, Ink).Left < helloWidth / 2);
		}

		[Fact]
		public void DrawAlignedString_DrawsAShadowInTheShadowBrush()
		{
			// Red, passed after the black text brush, is the shadow brush.
			GraphicsEx.DrawAlignedString(m_gr, "Hello", m_font, Brushes.Black, Brushes.Red, new Rectangle(0, 0, 200, 100),
				Alignment.TopLeft, DrawStringOptions.None);

			Rectangle shadow = Pixels.Bounds(m_bmp, c => c.R > 200 && c.G < 60);
			Rectangle text = Pixels.Bounds(m_bmp, c => c.R < 60 && c.G < 60);
			// The shadow is expected to sit one pixel right of and one pixel below the text.
			Assert.Equal(text.Right + 1, shadow.Right);
			Assert.Equal(text.Bottom + 1, shadow.Bottom);
		}

		[Fact]
		public void DrawAlignedString_OfAnEmptyTextOrIntoAnEmptyRectangle_DrawsNothing()
		{
			// An empty text, and a zero-width rectangle even with NoClip, both return true and
			// leave every pixel white.
			Assert.True(GraphicsEx.DrawAlignedString(m_gr, "", m_font, Brushes.Black, new Rectangle(0, 0, 100, 50), Alignment.TopLeft, DrawStringOptions.None));
			Assert.True(GraphicsEx.DrawAlignedString(m_gr, "Hello", m_font, Brushes.Black, new Rectangle(10, 10, 0, 50), Alignment.TopLeft, DrawStringOptions.NoClip));

			Assert.Equal(0, Pixels.Count(m_bmp, Pixels.NotOf(Color.White)));
		}
	}
}
