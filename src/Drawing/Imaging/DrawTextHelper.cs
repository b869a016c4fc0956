/*
 * Splits a string into display lines that fit a pixel width, then draws those lines inside a
 * rectangle: aligned, clipped, optionally highlighted for a selection, and optionally cut off with
 * an ellipsis. DrawAlignedString sets up clipping and an optionally scaled font, calls WrapText
 * for the line layout, and hands each visible line to an IDrawText drawer. That drawer renders
 * either through a caller delegate or through DrawString. WrapText measures every piece with
 * MeasureString and stores its results per text in WrapTextCache, so a repeated layout with the
 * same text length, width, font and direction returns the stored WrapTextData. MeasureString and
 * DrawString share one lazily built typographic StringFormat and look up their Graphics overloads
 * by reflection only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace Renvaren.Drawing.Imaging
{
	///   	<remarks>
	///			Utility class for text drawing and text operations (text wrapping to label size, text alignment).
	///    	</remarks>
	internal static class DrawTextHelper
	{
		/// <summary>
		/// One laid-out line, given as a character range of the source text plus its measured pixel
		/// width; WrapText builds these and DrawAlignedString reads them.
		/// </summary>
		public class DrawLineData
		{
			/// <summary>
			/// Start position of the line in the full source text, not in a substring.
			/// </summary>
			public int Index;
			public int Length;
			/// <summary>
			/// Measured pixel width of the characters Index..Index+Length, rounded up by
			/// MeasureString.
			/// </summary>
			public int Width;
			/// <summary>
			/// Defaults to Length; for a wrapped line, WrapText sets it to the number of characters
			/// that fit the width before the line was moved back to a word break, so a truncated
			/// last line can show more text.
			/// </summary>
			public int CutLength;

			public DrawLineData(int index, int length, int width)
			{
				this.Index = index;
				this.Length = length;
				this.Width = width;
				this.CutLength = length;
			}
		}

		/// <summary>
		/// Result of WrapText: the line ranges plus the overall size of the laid-out text, and the
		/// inputs (length, font, width, direction) used to match cache entries.
		/// </summary>
		public class WrapTextData
		{
			public int TextLength;
			public bool RightToLeft;
			public System.Drawing.Font Font;
			public int MaxWidth;
			/// <summary>
			/// Width of the widest line; Height is the total height, and LineHeight is the height
			/// used to step from line to line.
			/// </summary>
			public int Width;
			public int Height;
			public int LineHeight;
			public DrawLineData[] Lines;

			public WrapTextData(int textLength, System.Drawing.Font font, int maxWidth,
				bool rtl)
			{
				this.TextLength = textLength;
				this.Font = font;
				this.RightToLeft = rtl;
				this.Width = 0;
				this.MaxWidth = maxWidth;
				this.Height = 0;
				this.LineHeight = 0;
				this.Lines = null;
			}
		}

		/// <summary>
		/// Vertical placement derived from Alignment in DrawAlignedString; horizontal placement
		/// uses WinForms HorizontalAlignment.
		/// </summary>
		internal enum VerticalAlignment { Top, Bottom, Middle }

		/// <summary>
		/// Pixels by which the shadow copy is moved right and down in both IDrawText
		/// implementations.
		/// </summary>
		public static int ShadowOffset = 1;

		///		<summary>
		///		Divides the text into lines, so that its width does not exceed maxWidth and calculates the size of text with the specified font.
		///		</summary>
		///		<remarks>
		///		When a line is wrapped, the length that fits into the maximum width is stored in the CutLength field of the line.
		///		</remarks>
		///		<param name="gr">		graphics context</param>
		///		<param name="text">		textblock</param>
		///		<param name="font">	font to be used</param>
		///		<param name="maxWidth">	maximum possible width</param>
		///		<returns>wrapping data with the lines contained within the given textblock; where possible, a line is wrapped after the last whitespace wholly contained in it</returns>
		public static WrapTextData WrapText(Graphics gr, string text, Font font, int maxWidth, bool rtl, SizeF? scaleFactor)
		{
			// With no graphics or a non-positive width, returns a WrapTextData that has zero size
			// and a null Lines array, without measuring or caching anything.
			if (gr == null || maxWidth <= 0)
			{
				return new WrapTextData(string.IsNullOrEmpty(text) ? 0 : text.Length, font, maxWidth, rtl);
			}

			// The cache holds, per text key, a list of layouts for different widths, fonts and
			// directions.
			object key = WrapTextCache.GetHashKey(text);
			List<WrapTextData> list = (List<WrapTextData>)WrapTextCache.Cache[key];
			bool disposeNeeded = false;
			Font realFont = font;
			try
			{
				// When a scale factor with Height other than 1 is given, a temporary font is made
				// with size multiplied by that Height and divided by 96; it is disposed in the
				// finally block.
				if (scaleFactor != null && scaleFactor != null)
				{
					if (scaleFactor.Value.Height != 1)
					{
						realFont = new Font(font.Name, font.Size * scaleFactor.Value.Height / 96, font.Style);
						disposeNeeded = true;
					}
				}

				if (list != null)
				{
					// Walks the list from its end, discarding entries whose font hash code is zero
					// and returning the first entry that matches.
					for (int i = list.Count - 1; i >= 0; i--)
					{
						if (list[i].Font.GetHashCode() == 0)
						{
							list.RemoveAt(i);
							continue;
						}
						// A match needs equal text length, maximum width, font (by Equals) and
						// direction; the text itself is only distinguished through the cache key.
						if (list[i].TextLength == text.Length &&
							list[i].MaxWidth == maxWidth &&
							list[i].Font.Equals(realFont) &&
							list[i].RightToLeft == rtl)
						{
							return list[i];
						}
					}
				}

				WrapTextData data = new WrapTextData(text.Length, realFont, maxWidth, rtl);

				Size size;
				// Measuring the whole string first decides between the fast path (everything fits)
				// and the wrapping path.
				size = MeasureString(gr, text, realFont);
				float textWidth = size.Width;
				if (textWidth <= maxWidth)
				{
					// Single line with no '\n': one DrawLineData covering the whole text, sized
					// from the whole-text measurement.
					if (text.IndexOf('\n') == -1)
					{
						data.Width = (int)Math.Ceiling(textWidth);
						data.Height = size.Height;
						data.LineHeight = data.Height;
						data.Lines = new DrawLineData[] { new DrawLineData(0, text.Length, (int)Math.Ceiling(textWidth)) };
					}
					else  //process separated lines ending with \n
					{
						// Text fits but holds newlines: each '\n'-separated segment becomes its
						// own line, with its own measured width; Width tracks the widest one.
						int textLength = text.Length;
						int subIndex = 0;
						int newlineIndex = 0;  //original position
						int subLength = 0; //length of a subText in a line
						int textHeight = size.Height;
						System.Collections.ArrayList lineArray = new System.Collections.ArrayList();

						do
						{
							newlineIndex = text.IndexOf('\n', subIndex);

							// The last segment, with no '\n' after it, runs to the end of the
							// text.
							subLength = (newlineIndex != -1) ? newlineIndex - subIndex : textLength - subIndex;

							//erase possible '\r' at the end of a line
							if ((subLength > 0) && (text[subIndex + subLength - 1] == '\r'))
								subLength--;

							// A trailing '\r' was removed from subLength above, so "a\r\nb" yields
							// the lines "a" and "b".
							string substr = text.Substring(subIndex, subLength);
							size = MeasureString(gr, substr, realFont);
							int lineWidth = size.Width;
							lineArray.Add(new DrawLineData(subIndex, subLength, lineWidth));

							data.Width = (lineWidth > data.Width) ? lineWidth : data.Width;

							// Steps past the '\n'; a '\n' as the last character ends the loop
							// without adding an empty line.
							subIndex = newlineIndex + 1;
							if (subIndex >= textLength) //new line is at the very end -> end
								break;
							// Skips a '\r' directly after '\n', so "\n\r" pairs do not leave a
							// '\r' at the start of the next line.
							if (text[subIndex] == '\r')   //make sure that there are no line feeds at the begining of a line
							{
								subIndex++;
								if (subIndex >= textLength) //end of a text
									break;
							}
						} while (newlineIndex > -1);

						data.Lines = (DrawLineData[])lineArray.ToArray(typeof(DrawLineData));
						data.Height = textHeight;
						// The whole-text height is shared evenly; for example, a height of 48 over
						// 3 lines gives a LineHeight of 16.
						data.LineHeight = textHeight / data.Lines.Length;
					}
				}
				else  // text width > maxWidth  => must wrap lines so that they are not wider than maxWidth
				{
					// Wrapping path: first split at '\n' into raw lines, then break each raw line
					// that is wider than maxWidth.
					int textLength = text.Length;
					int subIndex = 0;
					int newlineIndex = 0;  //original position
					int subLength = textLength;  //length of a subText in a line
					int lineHeight = 0;
					ArrayList lineArray = new ArrayList();

					// No newline: the whole text is one raw line, using the width and height
					// already measured.
					if ((newlineIndex = text.IndexOf('\n', subIndex)) == -1)
					{
						lineHeight = size.Height;
						lineArray.Add(new DrawLineData(0, textLength, size.Width));
					}
					else
					{
						// Each segment before a '\n' becomes a raw line; lineHeight keeps the
						// tallest single-line height, which later spaces every line.
						do
						{
							subLength = newlineIndex - subIndex;

							if ((subLength > 0) && (text[subIndex + subLength - 1] == '\r')) //erase possible '\r' at the end of a line
								subLength--;

							string substr = text.Substring(subIndex, subLength);
							size = MeasureString(gr, substr, realFont);

							lineHeight = Math.Max(lineHeight, size.Height);
							lineArray.Add(new DrawLineData(subIndex, subLength, size.Width));

							subIndex = newlineIndex + 1;
							if (subIndex >= textLength) //new line is at the very end -> end
								break;
							if (text[subIndex] == '\r')   //make sure that there are no line feeds at the begining of a line
							{
								subIndex++;
								if (subIndex >= textLength) //end of a text
									break;
							}

							newlineIndex = text.IndexOf('\n', subIndex);
						} while (newlineIndex > -1);

						// The loop stops at the last '\n', so the text after it is added here as
						// the final raw line.
						if (subIndex < textLength)  //last line
						{
							subLength = textLength - subIndex;

							string substr = text.Substring(subIndex, subLength);
							size = MeasureString(gr, substr, realFont);

							lineHeight = Math.Max(lineHeight, size.Height);
							lineArray.Add(new DrawLineData(subIndex, subLength, size.Width));
						}
					} //end of else

					//------------------ wrap lines
					ArrayList wrappedLineArray = new ArrayList(2 * lineArray.Count);
					// Wrap pass: a too-wide line is split into a fitting piece, which is appended,
					// and a remainder, which is written back into the same DrawLineData; i-- then
					// makes the loop process that remainder again.
					for (int i = 0, count = lineArray.Count; i < count; i++)
					{
						DrawLineData line = (DrawLineData)lineArray[i];
						int lineWidth = line.Width;

						if (lineWidth <= maxWidth)
						{
							wrappedLineArray.Add(line);
							data.Width = (lineWidth > data.Width) ? lineWidth : data.Width;
							continue;
						}
						else //line is too wide, wrap it
						{
							int lineLength = line.Length;
							// Estimates how many characters fit by proportion, using integer
							// arithmetic; for example, 40 characters, maxWidth 100 and width 250
							// give 4000/250 = 16.
							int wrappingLineLength = (int)Math.Ceiling((double)(lineLength * maxWidth / lineWidth));  //probable wrapping position
							// An estimate below one character means not even one character fits:
							// that character gets a line of its own, and the rest of the line is
							// re-measured and processed again.
							if (wrappingLineLength < 1)  //empty or etremely narrow width => draw each char in a line 
							{
								size = MeasureString(gr, text.Substring(line.Index, 1), realFont);
								int charWidth = size.Width;
								wrappedLineArray.Add(new DrawLineData(line.Index, 1, charWidth));
								data.Width = (charWidth > data.Width) ? charWidth : data.Width;

								//mark the rest of the line for wrapping
								if (lineLength > 1)
								{
									line.Index++;
									line.Length--;
									size = MeasureString(gr, text.Substring(line.Index, line.Length), realFont);
									line.Width = size.Width;
									i--;
								}
								continue;
							}

							// Left-to-right takes the fitting piece from the start of the line;
							// right-to-left takes it from the end, so RTL lines are peeled off
							// from their tail.
							int actStart = !rtl ? line.Index : lineLength + line.Index - wrappingLineLength;

							size = MeasureString(gr, text.Substring(actStart, wrappingLineLength), realFont);
							float widthWrapped = size.Width;

							//determine exact text wrapping position
							if (widthWrapped > maxWidth)
							{
								// The estimate is too wide, so it drops one character at a time
								// (for RTL, from the left of the piece) until it fits or only one
								// character is left.
								do
								{
									if (wrappingLineLength <= 1)
										break;

									wrappingLineLength--;
									if (rtl) actStart++;
									size = MeasureString(gr, text.Substring(actStart, wrappingLineLength), realFont);
									widthWrapped = size.Width;
								} while (widthWrapped > maxWidth);
							}
							else
							{
								// The estimate fits, so it grows one character at a time while the
								// larger piece still fits, stopping one character short of the
								// whole line.
								while (true)
								{
									if (wrappingLineLength >= lineLength - 1)
										break;

									// For RTL, the candidate piece is extended one character to
									// the left of actStart.
									size = MeasureString(gr, text.Substring(actStart - (rtl ? 1 : 0), wrappingLineLength + 1), realFont);
									if (size.Width > maxWidth) break;

									wrappingLineLength++;
									if (rtl) actStart--;
									widthWrapped = size.Width;
								}
							}

							// For LTR, wrappingPos is the first character that did not fit; for
							// RTL, it is the first character of the fitting tail.
							int wrappingPos = actStart + (!rtl ? wrappingLineLength : 0);
							// If the break falls on whitespace, LTR moves past it, so that
							// character starts neither line.
							if (Char.IsWhiteSpace(text[wrappingPos]))
							{
								if (!rtl)
									wrappingPos++;  //add a space at the end instead of the beginning of the next line + avoids end of line spaces
							}
							else
							{
								// Otherwise it looks for a space or tab inside the fitting piece:
								// LTR searches backward from wrappingPos-1 and breaks after that
								// space; RTL searches forward and breaks at it. If none is found
								// at an index above zero, the break stays mid-word.
								int index = 0;
								if (!rtl)
									index = text.LastIndexOfAny(new char[] { ' ', '\t' }, wrappingPos - 1, wrappingLineLength - 1);
								else
									index = text.IndexOfAny(new char[] { ' ', '\t' }, wrappingPos, wrappingLineLength);
								if (index > 0)
									wrappingPos = index + (rtl ? 0 : 1);
							}

							// A break inside the line splits it; a break at or past the line's end
							// keeps the line whole.
							if (wrappingPos < line.Index + lineLength)
							{
								// The piece's length, capped at the fitting count so that a
								// skipped whitespace character is not counted.
								int rest = !rtl ? wrappingPos - actStart : line.Index + lineLength - wrappingPos;
								if (rest > wrappingLineLength)
									rest = wrappingLineLength;

								size = MeasureString(gr, text.Substring(!rtl ? actStart : wrappingPos, rest), realFont);
								widthWrapped = size.Width;

								DrawLineData newLine = new DrawLineData(!rtl ? actStart : wrappingPos, rest, (int)Math.Ceiling(widthWrapped));
								// CutLength records the fitting count before the word-break
								// adjustment; DrawAlignedString uses it for a truncated last line.
								newLine.CutLength = wrappingLineLength;
								wrappedLineArray.Add(newLine);
								data.Width = (newLine.Width > data.Width) ? newLine.Width : data.Width;

								// LTR moves the remainder to start at the break, while RTL keeps
								// its start and shortens it to end at the break; the remainder is
								// then re-measured.
								line.Index = !rtl ? wrappingPos : line.Index;

								lineLength += (!rtl ? (actStart - wrappingPos) : (-line.Index - lineLength + wrappingPos));
								line.Length = lineLength;

								size = MeasureString(gr, text.Substring(line.Index, lineLength), realFont);
								line.Width = size.Width;

								// Processes the shortened remainder again in the next iteration.
								i--;
								continue;
							}
							else
							{
								wrappedLineArray.Add(line);
								data.Width = (line.Width > data.Width) ? line.Width : data.Width;
								continue;
							}

						}  //end of else with wrapping lines
					}  //end of processing not wrapped lines
					data.Lines = (DrawLineData[])wrappedLineArray.ToArray(typeof(DrawLineData));
					// Every wrapped line gets the tallest raw-line height, so the total height is
					// lineHeight times the line count.
					data.Height = lineHeight * data.Lines.Length;
					data.LineHeight = lineHeight;
				}

				// Stores the new layout at the front of this text's list, creating the list or
				// emptying a full one first.
				if (list == null)
				{
					list = new List<WrapTextData>(WrapTextCache.CacheCapacity);
				}
				else if (list.Count >= WrapTextCache.CacheCapacity)
				{
					list.Clear();
				}
				list.Insert(0, data);
				// When the number of cached texts reaches the capacity, the whole cache is emptied
				// before this text's list is stored.
				if (WrapTextCache.Cache.Count >= WrapTextCache.CacheCapacity)
				{
					WrapTextCache.Cache.Clear();
				}
				WrapTextCache.Cache[key] = list;
				return data;
			}
			finally
			{
				// Disposes only the font this call created; the caller's font is left alone.
				if (disposeNeeded)
				{
					realFont.Dispose();
				}
				realFont = null;
			}
		}

		#region StringFormat / MeasureString / DrawString

		/// <summary>
		/// Lazily obtains StringFormat.GenericTypographic through reflection, adding
		/// MeasureTrailingSpaces so trailing spaces count in measured widths. The queried flag
		/// stops the lookup from running again, even when it produced nothing.
		/// </summary>
		internal static StringFormat GenericTypographic
		{
			get
			{
				if (m_genericTypographic == null && !m_genericTypographicQueried)
				{
					PropertyInfo pi = typeof(StringFormat).GetProperty("GenericTypographic", BindingFlags.Public | BindingFlags.Static);
					if (pi != null)
					{
						m_genericTypographic = (StringFormat)pi.GetValue(null, null);
						try
						{
							// The flag is looked up by name, and any failure is ignored, which
							// leaves the format without it.
							StringFormatFlags flag = (StringFormatFlags)Enum.Parse(typeof(StringFormatFlags), "MeasureTrailingSpaces", true);
							m_genericTypographic.FormatFlags |= flag;
						}
						catch
						{
						}
					}
					else
					{
						// Without the property, a default StringFormat is used instead.
						m_genericTypographic = new StringFormat();
					}
					m_genericTypographicQueried = true;
				}
				return m_genericTypographic;
			}
		}
		private static bool m_genericTypographicQueried = false;
		private static StringFormat m_genericTypographic = null;

		static bool m_measureStringQueried = false;
		static MethodInfo m_measureString = null;
		/// <summary>
		/// Measures text and rounds both dimensions up; for example, 12.2 by 15.01 becomes 13 by
		/// 16. Every width in WrapText and DrawAlignedString comes from here.
		/// </summary>
		public static Size MeasureString(Graphics graphics, string text, Font font)
		{
			SizeF s = SizeF.Empty;
			// On Windows CE, the plain two-argument overload is used, without the typographic
			// format.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				s = graphics.MeasureString(text, font);
			}
			else
			{
				if (m_measureString == null && !m_measureStringQueried)
				{
					// Looks up the overload that takes a width and a StringFormat once; the
					// queried flag keeps a failed lookup from being retried.
					m_measureString = typeof(Graphics).GetMethod("MeasureString", new Type[] { typeof(string), typeof(Font), typeof(int), typeof(StringFormat) });
					m_measureStringQueried = true;
				}
				if (m_measureString != null)
				{
					// Passes a width of 0 together with GenericTypographic, so the measurement is
					// not limited to a layout width.
					s = (SizeF)m_measureString.Invoke(graphics, new object[] { text, font, 0, GenericTypographic });
				}
				else
				{
					s = graphics.MeasureString(text, font);
				}
			}
			return new Size((int)Math.Ceiling(s.Width), (int)Math.Ceiling(s.Height));
		}

		static bool m_drawStringQueried = false;
		static MethodInfo m_drawString = null;
		/// <summary>
		/// Draws with the same typographic format MeasureString uses, so drawn text matches
		/// measured widths; the overload is found by reflection once, with the plain call as
		/// fallback.
		/// </summary>
		public static void DrawString(Graphics graphics, string s, Font font, Brush brush, float x, float y)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				graphics.DrawString(s, font, brush, x, y);
				return;
			}
			if (m_drawString == null && !m_drawStringQueried)
			{
				m_drawString = typeof(Graphics).GetMethod("DrawString", new Type[] { typeof(string), typeof(Font), typeof(Brush), typeof(float), typeof(float), typeof(StringFormat) });
				m_drawStringQueried = true;
			}
			if (m_drawString != null)
			{
				m_drawString.Invoke(graphics, new object[] { s, font, brush, x, y, GenericTypographic });
				return;
			}
			graphics.DrawString(s, font, brush, x, y);
		}
		#endregion

		#region Drawing full size string - alignment & clipping


		/// <summary>
		/// Draws text inside layoutRectangle and returns true when all of it was shown; it returns
		/// false when lines were dropped or unwrapped text is wider than the rectangle.
		/// ellipsisArea receives the rectangle around a drawn "...", or stays empty.
		/// </summary>
		public static bool DrawAlignedString(Graphics gr, string text, Font textFont, Brush brush, Brush shadowBrush, ref TextSelection selection, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options, SizeF? scaleFactor, out Rectangle ellipsisArea, GraphicsEx.DrawTextLine drawTextLineDelegate)
		{
			ellipsisArea = Rectangle.Empty;
			// Empty text or a rectangle with no area draws nothing and counts as fully drawn.
			if (String.IsNullOrEmpty(text))
				return true;
			int width, height;
			if ((width = layoutRectangle.Width) < 1 || (height = layoutRectangle.Height) < 1)
				return true;

			#region ALIGNMENT
			// DrawStringOptions flags: wrapping and clipping are on unless NoWrap or NoClip is
			// set.
			bool rtl = (options & DrawStringOptions.RightToLeft) == DrawStringOptions.RightToLeft;
			bool drawEllipsis = (options & DrawStringOptions.DrawEllipsis) == DrawStringOptions.DrawEllipsis;
			bool wrap = (options & DrawStringOptions.NoWrap) != DrawStringOptions.NoWrap;
			bool clip = (options & DrawStringOptions.NoClip) != DrawStringOptions.NoClip;
			bool hiliteOnlyStart = (options & DrawStringOptions.RestrictSelectedTextToStart) == DrawStringOptions.RestrictSelectedTextToStart;

			HorizontalAlignment halignment = HorizontalAlignment.Left;  //horizontal alignment
			VerticalAlignment valignment = VerticalAlignment.Top;   //vertical alignment
			// TopLeft, and any value not listed, keeps the defaults Left and Top.
			switch (textAlignment)
			{
				case Alignment.TopLeft: break;
				case Alignment.TopCenter: halignment = HorizontalAlignment.Center; valignment = VerticalAlignment.Top; break;
				case Alignment.MiddleCenter: halignment = HorizontalAlignment.Center; valignment = VerticalAlignment.Middle; break;
				case Alignment.BottomCenter: halignment = HorizontalAlignment.Center; valignment = VerticalAlignment.Bottom; break;
				case Alignment.MiddleLeft: halignment = HorizontalAlignment.Left; valignment = VerticalAlignment.Middle; break;
				case Alignment.BottomLeft: halignment = HorizontalAlignment.Left; valignment = VerticalAlignment.Bottom; break;
				case Alignment.TopRight: halignment = HorizontalAlignment.Right; valignment = VerticalAlignment.Top; break;
				case Alignment.MiddleRight: halignment = HorizontalAlignment.Right; valignment = VerticalAlignment.Middle; break;
				case Alignment.BottomRight: halignment = HorizontalAlignment.Right; valignment = VerticalAlignment.Bottom; break;
			}
			#endregion

			// Tracks whether all of the text fits; lowered below when lines are dropped or
			// unwrapped text overflows.
			bool drawFull = true;
			bool drawDisposeNeeded = false;
			Font realFont = textFont;
			SizeF realSize = new SizeF(1, 1);

			Region oldClip = null;

			Region clipRegion = null;

			try
			{
				// Clipping is limited to the intersection of the layout rectangle and the current
				// clip; the old clip is restored in finally.
				if (clip)
				{
					oldClip = gr.Clip;
					clipRegion = new Region(layoutRectangle);
					clipRegion.Intersect(oldClip);
					gr.Clip = clipRegion;
				}
				// Scales the font the same way WrapText does; WrapText then gets a scale factor of
				// (1,1), so it does not scale a second time.
				if (scaleFactor != null && scaleFactor != null)
				{
					if (scaleFactor.Value.Height != 1)
					{
						realFont = new Font(realFont.Name, realFont.Size * scaleFactor.Value.Height / 96, realFont.Style);
						drawDisposeNeeded = true;
					}
				}
				// With NoWrap, the width is int.MaxValue, so lines break only at '\n'.
				WrapTextData data = DrawTextHelper.WrapText(gr, text, realFont, wrap ? layoutRectangle.Width : int.MaxValue, rtl, realSize);
				if (data == null)
					return drawFull;

				// A caller-supplied line delegate takes over rendering; otherwise SimpleDrawText
				// draws through DrawString. Both draw the shadow first.
				IDrawText drawer = null;
				if (drawTextLineDelegate != null)
				{
					drawer = new DrawTextWithDelegateFunc(gr, drawTextLineDelegate, realFont, shadowBrush);
				}
				else
				{
					drawer = new SimpleDrawText(gr, realFont, shadowBrush);
				}
				int drawnLines = data.Lines.Length;
				int lineHeight = data.LineHeight;
				int textHeight = data.Height;

				 //if the composition rect is less higher than the text
				if (height < data.Height)
				{
					// Too little height: draws as many whole lines as fit, but at least one. For
					// example, height 50 with lineHeight 16 gives 3 lines.
					drawnLines = height / lineHeight;
					if (drawnLines < 1)
						drawnLines = 1; //always display at least one line

					// Dropping lines clears drawFull, and textHeight becomes the height of the
					// drawn lines only; the next check also clears drawFull when unwrapped text is
					// wider than the rectangle.
					drawFull = drawFull && (data.Lines.Length <= drawnLines);
					textHeight = drawnLines * lineHeight;
				}
				// If we can't wrap text then allow it to be drawn only if it fits in the layout rectangle
				if (!wrap && data.Width > layoutRectangle.Width)
					drawFull = false;
				// Bottom alignment shifts the text down by the unused height, and Middle by half
				// of it; for example, height 50, textHeight 48 and Middle give an offset of 1.
				int verticalOffset = layoutRectangle.Y;
				if (valignment != VerticalAlignment.Top)
				{
					int heightOffset = (height - textHeight);
					if (valignment == VerticalAlignment.Middle)
						heightOffset = heightOffset / 2;
					verticalOffset += heightOffset;
				}
				int horizontalOffset = layoutRectangle.X;
				int ii = 0;

				if (verticalOffset < 0) //skip first lines which cannot be displayed (scrolling)
				{
					// Lines entirely above zero are skipped by whole lines; for example, an offset
					// of -40 with lineHeight 16 skips 2 lines and leaves the offset at -8.
					int skippedLines = -verticalOffset / lineHeight;
					verticalOffset += skippedLines * lineHeight;
					ii += skippedLines;
				}

				#region DISPLAY text

				int selectionStart = selection.StartIndex;
				int selectionLength = selection.Length;

				int bottomMargin = layoutRectangle.Bottom;

				// Only lines up to drawnLines are visited; the loop also stops once the offset
				// passes the rectangle's bottom.
				for (; ii < drawnLines; ++ii)
				{
					DrawLineData line = data.Lines[ii];

					string drawText = null;
					int currentTextWidth = 0;

					int shift = 0;
					int moreWidth = 0;

					//test if we have reached the last possible line when there is not enough space for the whole text and we have to cut part of it and draw "..." instead
					if ((!drawFull) && (ii == drawnLines - 1))
					{
						// The last visible line of truncated text shows CutLength characters,
						// falling back to Length when CutLength would run past the end of the
						// text.
						int lineLength = line.CutLength;
						if (line.Index + lineLength > text.Length)
							lineLength = line.Length;
						drawText = text.Substring(line.Index, lineLength);
						// A cut line is treated as the full rectangle width, since its measured
						// width covers only Length characters.
						currentTextWidth = lineLength == line.Length ? line.Width : width;

						//if we can't read all the text, we have to display it with ... at the end
						if (drawEllipsis && (wrap || (line.Width > layoutRectangle.Width)))
						{
							//display the ... at the end of the line
							Size size = MeasureString(gr, "...", realFont);
							moreWidth = size.Width;

							// Room left for text once "..." is reserved; for example, width 100
							// with a 12-pixel ellipsis leaves 88.
							int restrictedSizeToDraw = width - moreWidth;

							size = MeasureString(gr, drawText, realFont);
							currentTextWidth = size.Width;

							// trim last characters of the text line if they do not fit into remaining rectangle width
							// after "..." is added
							while (drawText.Length > 0 && currentTextWidth >= restrictedSizeToDraw)
							{
								// Removes characters from the end until the text is narrower than
								// that room, or is empty.
								drawText = drawText.Remove(drawText.Length - 1, 1);
								currentTextWidth = MeasureString(gr, drawText, realFont).Width;
							};

							int uShift = 0;
							// ellipsisArea spans from the ellipsis to the rectangle's right edge
							// for LTR, and from the left edge through the ellipsis for RTL;
							// alignment shifts adjust its width.
							int rectWidth = rtl ? moreWidth : width - currentTextWidth;

							if (halignment != HorizontalAlignment.Left)
							{
								// Aligns the text-plus-ellipsis block as one unit when placing the
								// "...".
								int alignShift = width - (currentTextWidth + moreWidth);
								if (halignment == HorizontalAlignment.Center)
									alignShift /= 2;
								uShift = alignShift;
								rectWidth += rtl ? uShift : -uShift;
							}

							// LTR puts the ellipsis after the text; RTL puts it at the left,
							// before the text.
							int x = horizontalOffset + uShift + (rtl ? 0 : currentTextWidth);
							drawer.DrawText(brush, "...", x, verticalOffset, moreWidth, lineHeight, 0);
							ellipsisArea = new Rectangle(rtl ? horizontalOffset : x, verticalOffset, rectWidth, lineHeight);
							// From here on, the width includes the ellipsis, so the alignment
							// below places the text within the combined block.
							currentTextWidth += moreWidth;
						}
					}
					else
					{
						drawText = text.Substring(line.Index, line.Length);
						currentTextWidth = line.Width;
					}
					//align drawText according to halignment property
					if (halignment != HorizontalAlignment.Left)
					{
						// Right alignment shifts by the spare width, and Center by half of it.
						shift = (width - currentTextWidth);
						if (halignment == HorizontalAlignment.Center)
							shift /= 2;
					}

					if (rtl)
					{
						// RTL moves the text right past the ellipsis drawn on its left.
						shift += moreWidth;
					}

					// Selection is drawn when it starts at 0, or starts later and
					// RestrictSelectedTextToStart is not set; a negative start draws the line
					// plainly.
					if ((selectionStart > 0 && !hiliteOnlyStart) || selectionStart == 0)
					{
						int selectEnd = selectionStart + selectionLength;
						int lineStart = line.Index;
						int drawTextStart = lineStart;

						// The selection overlaps this line when it ends after the line's start and
						// begins before the end of the drawn text.
						if (selectEnd > lineStart && selectionStart < drawTextStart + drawText.Length)
						{
							// Positive: the selection begins inside the line. For example, line
							// start 10, "hello world", start 13 and length 3 give "hel", selected
							// "lo ", then "world".
							int selectOffsetInLine = selectionStart - drawTextStart;
							if (selectOffsetInLine > 0)
							{
								string thepart = drawText.Substring(0, selectOffsetInLine);
								// The unselected prefix; its measured width gives the x position
								// where the highlight starts.
								drawer.DrawText(brush, thepart, horizontalOffset + shift, verticalOffset, currentTextWidth, lineHeight, line.Index);
								//largest text width needed to calculate offset of selection rectangle
								float textWidth = MeasureString(gr, thepart, realFont).Width;

								if (selectOffsetInLine + selectionLength < drawText.Length)
								{
									// The selection ends within the line: fill behind and draw the
									// selected middle, then draw the unselected rest after it.
									thepart = drawText.Substring(selectOffsetInLine, selectionLength);
									float textWidth2 = MeasureString(gr, thepart, realFont).Width;
									gr.FillRectangle(selection.BackBrush, horizontalOffset + shift + (int)textWidth, verticalOffset, (int)textWidth2, lineHeight);
									drawer.DrawText(selection.ForeBrush, thepart, horizontalOffset + shift + (int)textWidth, verticalOffset, currentTextWidth - (int)textWidth, lineHeight, line.Index);

									textWidth += textWidth2;

									thepart = drawText.Substring(selectOffsetInLine + selectionLength, drawText.Length - (selectOffsetInLine + selectionLength));
									drawer.DrawText(brush, thepart, horizontalOffset + shift + (int)textWidth, verticalOffset, currentTextWidth - (int)textWidth, lineHeight, line.Index);
								}
								else
								{
									// The selection runs to the end of the drawn text, so
									// everything from the offset onward is highlighted.
									thepart = drawText.Substring(selectOffsetInLine, drawTextStart + drawText.Length - selectionStart);
									gr.FillRectangle(selection.BackBrush, horizontalOffset + shift + (int)textWidth, verticalOffset, currentTextWidth - (int)textWidth, lineHeight);
									drawer.DrawText(selection.ForeBrush, thepart, horizontalOffset + shift + (int)textWidth, verticalOffset, currentTextWidth - (int)textWidth, lineHeight, line.Index);
								}
							}
							else
							{
								// The selection began at or before the line start, so the
								// highlight starts at the left; it covers selectEnd minus line
								// start characters, or the whole line.
								string selectedPart;
								if (selectOffsetInLine + selectionLength < drawText.Length)
									selectedPart = drawText.Substring(0, selectOffsetInLine + selectionLength);
								else
									selectedPart = drawText;

								int textWidth = MeasureString(gr, selectedPart, realFont).Width;

								gr.FillRectangle(selection.BackBrush, horizontalOffset + shift, verticalOffset, textWidth, lineHeight);
								drawer.DrawText(selection.ForeBrush, selectedPart, horizontalOffset + shift, verticalOffset, currentTextWidth, lineHeight, line.Index);

								if (selectOffsetInLine + selectionLength < drawText.Length)
								{
									string part2 = drawText.Substring(selectionLength + selectOffsetInLine, drawText.Length - (selectionLength + selectOffsetInLine));
									drawer.DrawText(brush, part2, horizontalOffset + shift + textWidth, verticalOffset, currentTextWidth - textWidth, lineHeight, line.Index);
								}
							}
						}
						else
							drawer.DrawText(brush, drawText, horizontalOffset + shift, verticalOffset, currentTextWidth, lineHeight, line.Index);
					}
					else
						drawer.DrawText(brush, drawText, horizontalOffset + shift, verticalOffset, currentTextWidth, lineHeight, line.Index);

					// Lines are spaced by LineHeight, from the wrapped layout.
					verticalOffset += lineHeight;
					line = null;
					// Stops once the next line would start below the rectangle.
					if (verticalOffset > bottomMargin) //if we are below the visible compositionBounds, end the drawing        
						break;
				}
				#endregion

				data = null;
				return drawFull;
			}
			finally
			{
				// Disposes the scaled font, restores the previous clip, and disposes both clip
				// regions, whether drawing succeeded or threw.
				if (drawDisposeNeeded)
				{
					realFont.Dispose();
				}
				realFont = null;
				if (clipRegion != null)
				{
					gr.Clip = oldClip;
					clipRegion.Dispose();
				}
				clipRegion = null;
				if (oldClip != null)
				{
					oldClip.Dispose();
				}
				oldClip = null;
			}
		}

		#endregion
	}

	/// <summary>
	/// Draws a line through the caller's DrawTextLine delegate, passing along the line's box size
	/// and its start index in the full text.
	/// </summary>
	internal struct DrawTextWithDelegateFunc : IDrawText
	{
		private Font font;
		private Brush shadowBrush;
		private Graphics graphics;
		private GraphicsEx.DrawTextLine drawTextLineDelegate;

		public DrawTextWithDelegateFunc(Graphics gr, GraphicsEx.DrawTextLine drawDelegate, Font fnt, Brush shadowBrsh)
		{
			this.font = fnt;
			this.graphics = gr;
			this.shadowBrush = shadowBrsh;
			this.drawTextLineDelegate = drawDelegate;
		}

		/// <summary>
		/// The shadow is drawn first and offset by ShadowOffset, so the main text is painted over
		/// it.
		/// </summary>
		public void DrawText(Brush brush, string line, int x, int y, int width, int height, int textIndex)
		{
			if (shadowBrush != null)
				drawTextLineDelegate(graphics, line, font, shadowBrush, x + DrawTextHelper.ShadowOffset, y + DrawTextHelper.ShadowOffset, width, height, textIndex);
			drawTextLineDelegate(graphics, line, font, brush, x, y, width, height, textIndex);
		}
	}

	/// <summary>
	/// Draws a line with DrawHelper's typographic DrawString; the width, height and text index it
	/// receives are not used.
	/// </summary>
	internal struct SimpleDrawText : IDrawText
	{
		private Font font;
		private Brush shadowBrush;
		private Graphics graphics;

		public SimpleDrawText(Graphics gr, Font fnt, Brush shadowBrsh)
		{
			this.font = fnt;
			this.graphics = gr;
			this.shadowBrush = shadowBrsh;
		}

		/// <summary>
		/// Draws the shadow first and offset by ShadowOffset, then the text itself at (x, y).
		/// </summary>
		public void DrawText(Brush brush, string line, int x, int y, int width, int height, int textIndex)
		{
			if (shadowBrush != null)
				DrawTextHelper.DrawString(graphics, line, font, shadowBrush, x + DrawTextHelper.ShadowOffset, y + DrawTextHelper.ShadowOffset);
			DrawTextHelper.DrawString(graphics, line, font, brush, x, y);
		}
	}
}
