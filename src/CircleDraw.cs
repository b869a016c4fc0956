/*
 * Rasterises circles, rings and rounded-rectangle borders from per-row tables supplied by
 * CircleDrawCalculator, either as hard-edged spans or as anti-aliased pixels blended against given
 * background colours. Each public circle method turns its input into a centre rectangle plus an
 * outer radius helper, and for rings an inner helper, and hands them to DrawRounds or
 * DrawAliasedRound. Those two walk the table rows and call a CircleRegionDraw, chosen by
 * CreateCircleRegionDraw. The drawer mirrors each row into the four quadrants around the centre
 * rectangle and paints through Graphics or through a back buffer. DrawBorder paints the straight
 * border strips itself and sends its corners down the same path. CalculateClipRegions and
 * CreateCornerTemplateBmp build corner masks and bitmaps from the same tables.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using Renvaren.Drawing.Imaging;
namespace Renvaren.Drawing
{
	public static class CircleDraw
	{
		/// <summary>
		/// Fills a disc of radius R around one pixel: a zero-size centre rectangle makes all four
		/// quadrants meet at center, so rows span center.X - R to center.X + R. Thickness 0 with
		/// the empty inner helper makes DrawRounds paint whole spans; a radius of 1 or less draws
		/// nothing.
		/// </summary>
		public static void FillCircle(Graphics gr, Point center, int R, Color col, Rectangle clip)
		{
			Rectangle r = new Rectangle(center.X, center.Y, 0, 0);

			DrawRounds(gr, r, new CircleDrawCalculator(R), CircleDrawCalculator.Empty, 0, col, clip, RoundedCornerStyles.All);
		}
		public static void FillCircle(Graphics gr, Rectangle rect, Color col, Rectangle clip)
		{
			// The disc fits the shorter side. Example: a 10-pixel side gives radius 4 and a 1x1
			// centre, so spans run Left+0 to Left+9; a 9-pixel side gives radius 4 and a 0x0
			// centre, spanning Left+0 to Left+8.
			int minSide = Math.Min(rect.Width, rect.Height);
			int radius = (minSide - 1)/2;
			int centerSize = (minSide & 1) != 1 ? 1 : 0;

			// The centre rectangle's Left/Top anchor the left and upper quadrants and its
			// Right/Bottom the right and lower ones, which is how the even-size case gains its
			// extra pixel.
			rect = new Rectangle(rect.Left + radius, rect.Top + radius, centerSize, centerSize);
			DrawRounds(gr, rect, new CircleDrawCalculator(radius), CircleDrawCalculator.Empty, 0, col, clip, RoundedCornerStyles.All);
		}
		public static void DrawCircle(Graphics gr, Point center, int R, int lineThickness, Color col, Rectangle clip)
		{
			Rectangle r = new Rectangle(center.X, center.Y, 0, 0);

			// A ring needs 1 < thickness < R, with the inner helper at R - thickness marking where
			// each row's span stops. Thickness 1 goes to the one-pixel outline branch of
			// DrawRounds, and 0 or any thickness of at least R fills the whole disc.
			if(lineThickness > 1 && lineThickness < R)
				DrawRounds(gr, r, new CircleDrawCalculator(R), new CircleDrawCalculator(R - lineThickness), lineThickness, col, clip, RoundedCornerStyles.All);
			else
				DrawRounds(gr, r, new CircleDrawCalculator(R), CircleDrawCalculator.Empty, lineThickness, col, clip, RoundedCornerStyles.All);
		}

		public static void DrawCircle(Graphics gr, Rectangle rect, int lineThickness, Color col, Rectangle clip)
		{
			// Same centring as the rectangle form of FillCircle; the ring test below compares the
			// thickness with this derived radius, not with the rectangle size.
			int minSide = Math.Min(rect.Width, rect.Height);
			int radius = (minSide - 1)/2;
			int centerSize = (minSide & 1) != 1 ? 1: 0;

			rect = new Rectangle(rect.Left + radius, rect.Top + radius, centerSize, centerSize);
			if(lineThickness > 1 && lineThickness < radius)
				DrawRounds(gr, rect, new CircleDrawCalculator(radius), new CircleDrawCalculator(radius - lineThickness), lineThickness, col, clip, RoundedCornerStyles.All);
			else
				DrawRounds(gr, rect, new CircleDrawCalculator(radius), CircleDrawCalculator.Empty, lineThickness, col, clip, RoundedCornerStyles.All);
		}
		/// <summary>
		/// bkgnd is passed as both outer and inner background; with thickness 0 every row goes
		/// through FillAliasedRegion, which blends only against the outer one.
		/// </summary>
		public static void FillAliasedCircle(Graphics gr, Point center, int R, Color pen, Color bkgnd, Rectangle clip)
		{
			Rectangle rect = new Rectangle(center.X, center.Y, 0, 0);
			DrawAliasedRound(gr, rect, new CircleDrawCalculator(R), CircleDrawCalculator.Empty, 0, clip, pen, bkgnd, bkgnd, RoundedCornerStyles.All);
		}
		public static void FillAliasedCircle(Graphics gr, Rectangle rect, Color pen, Color bkgnd, Rectangle clip)
		{
			int minSide = Math.Min(rect.Width, rect.Height);
			int radius = (minSide - 1)/2;
			int centerSize = (minSide & 1) != 1 ? 1 : 0;

			rect = new Rectangle(rect.Left + radius, rect.Top + radius, centerSize, centerSize);
			DrawAliasedRound(gr, rect, new CircleDrawCalculator(radius), CircleDrawCalculator.Empty, 0, clip, pen, bkgnd, bkgnd, RoundedCornerStyles.All);
		}
		public static void DrawAliasedCircle(Graphics gr, Point center, int R, int lineThickness, Color pen, Color bkgnd, Rectangle clip)
		{
			// Ring thickness t uses an inner helper of R - t + 1; thickness 0, 1 or at least R
			// leaves it empty, so DrawAliasedRound draws the two-pixel aliased outline for 1 and a
			// filled disc otherwise.
			CircleDrawCalculator h2 = CircleDrawCalculator.Empty;
			Rectangle rect = new Rectangle(center.X, center.Y, 0, 0);

			if(lineThickness > 1 && lineThickness < R)
			{
				h2 = new CircleDrawCalculator(R - lineThickness + 1);
			}
			DrawAliasedRound(gr, rect, new CircleDrawCalculator(R), h2, lineThickness, clip, pen, bkgnd, bkgnd, RoundedCornerStyles.All);
		}
		public static void DrawAliasedCircle(Graphics gr, Rectangle rect, int lineThickness, Color pen, Color bkgnd, Rectangle clip)
		{
			int minSide = Math.Min(rect.Width, rect.Height);
			int radius = (minSide - 1)/2;
			int centerSize = (minSide & 1) != 1 ? 1 : 0;

			rect = new Rectangle(rect.Left + radius, rect.Top + radius, centerSize, centerSize);
			if(lineThickness > 1 && lineThickness < radius)
				DrawAliasedRound(gr, rect, new CircleDrawCalculator(radius), new CircleDrawCalculator(radius - lineThickness + 1), lineThickness, clip, pen, bkgnd, bkgnd, RoundedCornerStyles.All);
			else
				DrawAliasedRound(gr, rect, new CircleDrawCalculator(radius), CircleDrawCalculator.Empty, lineThickness, clip, pen, bkgnd, bkgnd, RoundedCornerStyles.All);
		}
		public static void DrawBorder(Graphics gr, Rectangle r, int borderThickness, int roundRadius, Color borderColor, Color outBkgnd, Color inBkgnd, RoundedCornerStyles cornerStyle, Rectangle clip)
		{  
			// A non-positive thickness draws nothing, corners included.
			if(borderThickness <= 0)
				return;

			// paperRect keeps the outer bounds; r becomes the inner edge after the Inflate below,
			// and the strips are the gaps between the clip and that inner rectangle.
			Rectangle paperRect = r;

			// An empty clip means the whole rectangle; otherwise the clip is cut down to it, so
			// clip.Left is never left of paperRect.Left and every strip stays within the outer
			// bounds.
			if(clip.IsEmpty) 
				clip = paperRect;
			else  
				clip.Intersect(paperRect);

			int edge = borderThickness;
			int topPart = 0, bottomPart = 0, leftPart = 0, rightPart = 0;
			using(Brush borderBrush = new SolidBrush(borderColor))
			{
				int leftTopPart = 0, leftBottomPart = 0, rightTopPart = 0, rightBottomPart = 0;

				r.Inflate(-edge, -edge);

				// A requested corner is kept only if the clip reaches into its roundRadius-sized
				// square at the outer corner. Kept corners shorten the adjoining straight strips
				// by roundRadius so they end where the arc starts; dropped corners let the strips
				// run to the outer edge.
				if(cornerStyle != RoundedCornerStyles.None && roundRadius > 0)
				{
					int roundR = roundRadius;
					if((cornerStyle & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft)
					{
						if(clip.Left < paperRect.Left + roundR && clip.Top < paperRect.Top + roundR)
							leftTopPart = roundR;
						else 
							cornerStyle &= ~RoundedCornerStyles.TopLeft;
					}
					if((cornerStyle & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft)
					{
						if(clip.Left < paperRect.Left + roundR && clip.Bottom > paperRect.Bottom - roundR)
							leftBottomPart = roundR;
						else 
							cornerStyle &= ~RoundedCornerStyles.BottomLeft;
					}
					if((cornerStyle & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight)
					{
						if(clip.Right > paperRect.Right - roundR && clip.Top < paperRect.Top + roundR)
							rightTopPart = roundR;
						else 
							cornerStyle &= ~RoundedCornerStyles.TopRight;
					}
					if((cornerStyle & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight)
					{
						if(clip.Right > paperRect.Right - roundR && clip.Bottom > paperRect.Bottom - roundR)
							rightBottomPart = roundR;
						else 
							cornerStyle &= ~RoundedCornerStyles.BottomRight;
					}
				}

				// left part
				if((leftPart = r.Left - clip.Left) > 0)
				{
					// leftPart is the visible width of the left strip: the thickness minus
					// whatever the clip cuts off. Example: outer left 0, thickness 3, clip from x
					// 1 gives a 2-pixel strip starting at x 1. Its height runs between the corner
					// cut-outs, clamped to the clip.
					int top = paperRect.Top + leftTopPart, bottom = paperRect.Bottom - leftBottomPart;
					if(clip.Top > top) 
						top = clip.Top; 
					if(clip.Bottom < bottom) 
						bottom = clip.Bottom;
					gr.FillRectangle(borderBrush, clip.Left, top, leftPart, bottom - top);
				}

				// right part
				if((rightPart = clip.Right - r.Right) > 0)
				{
					// The right strip starts at the inner right edge r.Right and runs to
					// clip.Right, with the same cut-outs and clamping as the left one.
					int 
						top = paperRect.Top + rightTopPart,
						bottom = paperRect.Bottom - rightBottomPart;
					if(clip.Top > top) 
						top = clip.Top;
					if(clip.Bottom < bottom) 
						bottom = clip.Bottom;

					gr.FillRectangle(borderBrush, r.Right, top, rightPart, bottom - top);
				}

				// up part
				if((topPart = r.Top - clip.Top) > 0)
				{
					// Top and bottom strips span the width between their two corner cut-outs,
					// clamped to the clip, with heights topPart and bottomPart.
					int 
						left = paperRect.Left + leftTopPart,
						right = paperRect.Right - rightTopPart;
					if(clip.Left > left) 
						left = clip.Left;
					if(clip.Right < right) 
						right = clip.Right;

					gr.FillRectangle(borderBrush, left, clip.Top, right - left, topPart);
				}

				// bottom part 
				if((bottomPart = clip.Bottom - r.Bottom) > 0)
				{
					int 
						left = paperRect.Left + leftBottomPart,
						right = paperRect.Right - rightBottomPart;
					if(clip.Left > left) 
						left = clip.Left;
					if(clip.Right < right) 
						right = clip.Right;

					gr.FillRectangle(borderBrush, left, r.Bottom, right - left, bottomPart);
				}
			}

			// draw corners
			if(cornerStyle != RoundedCornerStyles.None)
			{
				// Corners are drawn only when some strip was visible; a clip lying wholly inside
				// the border's interior skips them.
				if(topPart > 0 || bottomPart > 0 || leftPart > 0 || rightPart > 0)
				{
					// d moves from the inner rectangle to the arc centres, which sit roundRadius
					// in from the outer edge. Example: outer width 20 at x 0 with roundRadius 5
					// puts centre columns at 5 and 14, so the arcs reach x 0 and x 19.
					int d = roundRadius - borderThickness;
					CircleDrawCalculator h = CircleDrawCalculator.Empty; 
					// A thickness strictly between 1 and roundRadius gives ring-shaped corners;
					// otherwise the corner is a one-pixel arc for thickness 1 or a solid quarter
					// disc.
					if(borderThickness > 1 && borderThickness < roundRadius)
						h = CircleDrawCalculator.GetHelper(roundRadius - borderThickness + (outBkgnd.IsEmpty ? 0 : 1)); // DrawRounds' ring is R - t inside, DrawAliasedRound's R - t + 1
					paperRect = new Rectangle(r.Left + d, r.Top + d, r.Width - 2*d - 1, r.Height - 2*d - 1);

					// An empty outBkgnd selects hard-edged drawing; otherwise corners are
					// anti-aliased, and inBkgnd falls back to outBkgnd when empty.
					if(outBkgnd.IsEmpty)
						DrawRounds(gr, paperRect, CircleDrawCalculator.GetHelper(roundRadius), h, borderThickness, borderColor, clip, cornerStyle);
					else 
						DrawAliasedRound(gr, paperRect, CircleDrawCalculator.GetHelper(roundRadius), h, borderThickness, 
							clip, borderColor, outBkgnd, inBkgnd.IsEmpty ? outBkgnd : inBkgnd, cornerStyle);
				}
			}
		}

		#region CalculateClipRegions
		/// <summary>
		/// Builds four R x R masks, ordered top-left, top-right, bottom-right, bottom-left, each
		/// starting as a full square at the origin with the rounded-off pixels excluded row by row.
		/// For row distance y from the centre, w = R - P[y].x pixels are cut from the outer side:
		/// lower masks at row y - 1, upper masks at row R - y, so y = 0 only cuts outside the
		/// squares. Example: R 4 and y 4 cut row 0 of the upper masks and row 3 of the lower ones.
		/// The caller owns the returned regions and must dispose them.
		/// </summary>
		public static Region[] CalculateClipRegions(int R)
		{
			Region[] regions = new Region[4]; // lt, rt, rb, lb
			int i;
			for(i = 0; i < 4; i++)
				regions[i] = new Region(new Rectangle(0, 0, R, R)); // radius instead of width-1

			CircleDrawCalculator h = CircleDrawCalculator.GetHelper(R);

			for(int y = 0; y <= R; y++) // rows counted from the centre
			{
				int x0 = h.P[y].x;
				int y0 = R - y + 1; // upper part
				int w = R - x0; // what the rounding cuts off
				int h0 = 1;

				//lower
				regions[2].Exclude(new Rectangle(R - w, y - h0, w, h0));
				regions[3].Exclude(new Rectangle(0, y - h0, w, h0));

				//upper
				regions[1].Exclude(new Rectangle(R - w, y0 - h0, w, h0));
				regions[0].Exclude(new Rectangle(0, y0 - h0, w, h0));
			}
			return regions;
		}
		#endregion CalculateClipRegions
		public static Bitmap CreateCornerTemplateBmp(int radius, Color fill)
		{
			return CreateCornerTemplateBmp(radius, fill, Color.Empty, 0);
		}
		#region CreateCornerTemplateBmp
		/// <summary>
		/// Packs alpha a on top and scales each colour channel by a/255 with integer division.
		/// Example: a 128 and red 255 give red 128; a 0 gives 0 in every channel.
		/// </summary>
		private static uint GetPremultipliedARGB(uint a, uint r, uint g, uint b) { return a << 24 | (r * a / 255) << 16 & 0xff0000 | (g * a / 255) << 8 & 0xff00 | (b * a / 255) & 0xff; }

		/// <summary>
		/// Renders the top-left quarter of a circle into a (radius+1)-pixel square
		/// premultiplied-ARGB bitmap whose bottom-right pixel is the centre. Each table row is
		/// written both as a row and, transposed, as a column, filling from the edge to the
		/// diagonal. Returns null if anything fails while writing; otherwise the caller owns the
		/// bitmap.
		/// </summary>
		public static Bitmap CreateCornerTemplateBmp(int radius, Color fill, Color border, int lineThickness)
		{
			// A border equal to the fill is treated as no border.
			if(fill == border)
			{
				border = Color.Empty;
				lineThickness = 0;
			}
			
			CircleDrawCalculator h1 = new CircleDrawCalculator(radius);
			CircleDrawCalculator h2;
			// inRadius is at most radius exactly when lineThickness is at least 1; a thickness of
			// 0 or less reuses h1 and turns the border off. Example: radius 10 and thickness 3 put
			// the inner edge at 8.
			int inRadius = radius - lineThickness + 1;
			if(inRadius <= radius)
			{
				h2 = new CircleDrawCalculator(inRadius);
			}
			else
			{
				h2 = h1;
				border = Color.Empty;
			}
			c_line[] P1 = h1.P;
			c_line[] P2 = h2.P;

			// A border with zero alpha, including Color.Empty, is taken as opaque here; an empty
			// border is replaced by the fill further down.
			uint outAlpha = border.A != 0 ? (uint)border.A : 255;
			uint outR = (uint)border.R;
			uint outG = (uint)border.G;
			uint outB = (uint)border.B;
			uint outARGB = GetPremultipliedARGB(outAlpha, outR, outG, outB);

			uint inAlpha = (uint)fill.A;
			uint inR = (uint)fill.R;
			uint inG = (uint)fill.G;
			uint inB = (uint)fill.B;
			uint inARGB = GetPremultipliedARGB(inAlpha, inR, inG, inB);


			int size = radius + 1;
           
			Bitmap ret = new Bitmap(size, size, (PixelFormat)PixelFormatID.PixelFormat32bppPARGB);

			BitmapData bd = ret.LockBits(new Rectangle(0, 0, size, size), ImageLockMode.WriteOnly, (PixelFormat)PixelFormatID.PixelFormat32bppPARGB);
			try 
			{
				// Stride is in bytes, so dividing by 4 counts 32-bit pixels. The clear walks the
				// full stride of every row, so row padding is zeroed and every pixel not written
				// later stays transparent.
				int stride = bd.Stride/4;
				unsafe
				{
					uint* pixels = (uint*)bd.Scan0; // clear the bitmap
					for(int i = 0; i < size*stride ; i++)
						pixels[i] = 0;

					int py = 0;
					// With no border the ring loop is skipped and the outer colour becomes the
					// fill, so the middle loop paints the whole quarter starting at py 0.
					if(border.IsEmpty)
            		{
						border = fill;
						outR = inR;
						outG = inG;
						outB = inB;
						outARGB = inARGB;
						outAlpha = inAlpha;
					}
					else
					{
						//fill rounded
						for(; py <= h2.R_Sqrt2; ++py) // radius decreases up to the middle
						{
							int xa = P1[py].xa;
							int xp = P2[py].xa;
							uint* scanline = pixels;

							// c1 is the outer edge pixel: border alpha scaled by that row's
							// coverage. c2 is the inner edge pixel: fill and border mixed by the
							// inner table's coverage kp, so kp 255 gives pure fill and 0 pure
							// border.
							uint c1 = GetPremultipliedARGB(outAlpha*(uint)P1[py].alpha/255, outR, outG, outB);
							uint kp = (uint)P2[py].alpha;
							uint kn = 255 - kp;

							uint c2 = GetPremultipliedARGB((inAlpha * kp + outAlpha * kn) / 255,
								(inR*kp + outR*kn) / 255,
								(inG*kp + outG*kn) / 255,
								(inB*kp + outB*kn) / 255);

							int r1, rp, x;
							r1 = xa + 1; rp = xp + 1;
							x = radius - r1;

							// off1 addresses pixel (x, radius - py) and off2 its transpose (radius
							// - py, x); advancing off1 by 1 and off2 by stride moves each along
							// its own line.
							int off1 = x + (radius - py)*stride;
							int off2 = (radius - py) + x*stride;

							scanline[off1] = c1;
							scanline[off2] = c1;

							// After the outer edge pixel, border pixels run through column radius
							// - rp, c2 lands at radius - xp, and fill continues through column
							// radius - py, the diagonal.
							for(; x < radius - rp; ++x)
							{
								scanline[++off1] = outARGB;
								scanline[off2 += stride] = outARGB;
							}
							++x;
							
							scanline[++off1] = c2;
							scanline[off2 += stride] = c2;
							for(; x < radius - py; ++x)
							{
								scanline[++off1] = inARGB;
								scanline[off2 += stride] = inARGB;
							}
						}
					}

					// Rows past the inner table's range, or every row when there is no border, get
					// the edge pixel and then border (or fill) out to the diagonal.
					for(; py <= h1.R_Sqrt2; ++py) //fill the middle lines
					{
						uint* scanline = pixels;
						uint c1 = GetPremultipliedARGB(outAlpha*(uint)P1[py].alpha/255, outR, outG, outB);
						int xa = P1[py].xa;
						int r1 = xa + 1;
						int x = radius - r1;

						int off1 = x + (radius - py)*stride;
						int off2 = (radius - py) + x*stride;

						scanline[off1] = scanline[off2] = c1;
						for(; x < radius - py; ++x)
						{
							scanline[++off1] = outARGB;
							scanline[off2 += stride] = outARGB;
						}
					}
				}
				ret.UnlockBits(bd);
				return ret;
			}
			catch
			{
				// Any exception unlocks the bits, disposes the bitmap and yields null instead of
				// propagating.
				ret.UnlockBits(bd);
				ret.Dispose();
				return null;
			}
		}
		#endregion CreateCornerTemplateBmp

		#region DrawRounds
		/// <summary>
		/// Picks the drawer: a back-buffer drawer when a "BackBuffer" entry exists whose image is
		/// 16-bit RGB565 and wholly contains the circle's bounding box, otherwise a Graphics
		/// drawer. The box is rect grown by R + 1 on every side; example: a zero-size rect at
		/// (50,50) with R 10 gives (39,39,22,22).
		/// </summary>
		private static CircleRegionDraw CreateCircleRegionDraw(Graphics gr, Rectangle rect, int R, Color col, Rectangle clip, RoundedCornerStyles cornerStyle)
		{
			int delta = R + 1; // translation +1 because of inflate in library circle blt function
			Rectangle bbRect = new Rectangle(rect.Left - delta, rect.Top - delta, rect.Width + 2 * delta, rect.Height + 2 * delta); // get the rect that we are going to draw

			if(VirtualBackBufferManager.BackBuffers.ContainsKey("BackBuffer"))
			{
				VirtualBackBuffer backbuffer = VirtualBackBufferManager.GetBackBuffer("BackBuffer");
				if(backbuffer != null)
				{
					VirtualBitmap bb = backbuffer.GetImage(gr);
					if(bb != null && bb.PixelFormat == PixelFormat.Format16bppRgb565)
					{
						Rectangle bbSize = new Rectangle(0, 0, bb.Width, bb.Height);
						if(bbSize.Contains(bbRect)) // if we are allowed to draw on buffer
						{
							if(!clip.IsEmpty)
								bbSize.Intersect(clip);
							Rectangle isectRect = Rectangle.Intersect(bbRect, bbSize);
							// The back-buffer drawer receives no clip, so instead a corner whose
							// quadrant lies wholly outside the visible area is removed from the
							// style. Quadrants include their centre column and row, hence > for
							// Left/Top and <= for Right/Bottom.
							if(isectRect != bbRect) // the corner is cliped
							{
								if((cornerStyle & RoundedCornerStyles.TopLeft) != RoundedCornerStyles.None) // the style of the corner that is cliped is none
								{
									if(isectRect.Left > rect.Left || isectRect.Top > rect.Top)
										cornerStyle &= ~RoundedCornerStyles.TopLeft;
								}
								if((cornerStyle & RoundedCornerStyles.TopRight) != RoundedCornerStyles.None) // the style of the corner that is cliped is none
								{
									if(isectRect.Right <= rect.Right || isectRect.Top > rect.Top)
										cornerStyle &= ~RoundedCornerStyles.TopRight;
								}
								if((cornerStyle & RoundedCornerStyles.BottomLeft) != RoundedCornerStyles.None) // the style of the corner that is cliped is none
								{
									if(isectRect.Left > rect.Left || isectRect.Bottom <= rect.Bottom)
										cornerStyle &= ~RoundedCornerStyles.BottomLeft;
								}
								if((cornerStyle & RoundedCornerStyles.BottomRight) != RoundedCornerStyles.None) // the style of the corner that is cliped is none
								{
									if(isectRect.Right <= rect.Right || isectRect.Bottom <= rect.Bottom)
										cornerStyle &= ~RoundedCornerStyles.BottomRight;
								}
							}
							return new BBCircleRegionDraw(bb, rect, col, cornerStyle);
						}
					}
				}
			}

			// When the clip already holds the whole bounding box it is cleared, so the Graphics
			// drawer leaves the Graphics clip untouched.
			if(!clip.IsEmpty && clip.Contains(bbRect))
				clip = Rectangle.Empty;
			return new CircleRegionDraw(gr, rect, col, cornerStyle, clip);
		}

		/// <summary>
		/// Hard-edged drawing, with rows counted away from the centre and mirrored by the drawer
		/// into the enabled quadrants. Thickness 1 draws each row's P[y].size pixels ending at
		/// P[y].x; otherwise rows within the inner radius draw only between the two edges and later
		/// rows draw from the centre out. Disposing the drawer restores any clip it set.
		/// </summary>
		private static void DrawRounds(Graphics gr, Rectangle r, CircleDrawCalculator h1, CircleDrawCalculator h2, int lineThickness, Color col, Rectangle clip, RoundedCornerStyles cornerStyle)
		{
			int R = h1.R;

			// A radius of 0 or 1 draws nothing.
			if(h1.R <= 1)
				return;

			using(CircleRegionDraw crd = CreateCircleRegionDraw(gr, r, R, col, clip, cornerStyle))
			{
				if(lineThickness == 1)
				{
					c_line[] P = h1.P;
					for(int y = 0; y <= h1.R; ++y)
					{
						int s = P[y].size;
						int x = P[y].x;
						crd.Draw(x, x - s + 1, y, s);
					}
				}
				else
				{
					c_line[] P1 = h1.P;
					int R1 = h1.R;
					int i = 0;
					if(h2.R > 0)
					{
						c_line[] P2 = h2.P;
						int R2 = h2.R;

						for(; i <= R2; ++i)
						{
							int x1 = P1[i].x, x2 = P2[i].x;
							// Left span covers centerLeft - x1 through centerLeft - x2 - 1; right
							// span centerRight + x2 + 1 through centerRight + x1.
							crd.Draw(x1, x2 + 1, i, x1 - x2);
						}
					}
					for(; i <= R1; ++i)
					{
						int x1 = P1[i].x;
						// Full span from the centre column out to x1, which is x1 + 1 pixels.
						crd.Draw(x1, 0, i, x1 + 1);
					}
				}
			}
		}
		#endregion DrawRounds

		#region DrawAliasedRounds
		/// <summary>
		/// Walks rows 0 through R_Sqrt2 of the outer table; the drawer paints each row and its
		/// transposed column. Thickness 1 draws a two-pixel line whose pixels share the coverage.
		/// Otherwise rows within the inner table's range draw ring rows and the remaining rows fill
		/// toward the diagonal.
		/// </summary>
		private static void DrawAliasedRound(Graphics gr, Rectangle r, CircleDrawCalculator h1, CircleDrawCalculator h2, int lineThickness, Rectangle clip, Color pen, Color outBkgnd, Color inBkgnd, RoundedCornerStyles cornerStyle)
		{
			int R = h1.R;
			int y = 0;
			using(CircleRegionDraw crd = CreateCircleRegionDraw(gr, r, R, pen, clip, cornerStyle))
			{
				c_line[] P1 = h1.P;
				// The blends read these backgrounds, so they must be set before any row is drawn.
				crd.OutBkgnd = outBkgnd;
				crd.InBkgnd = inBkgnd;
				if(lineThickness == 1)
				{
					for(; y <= h1.R_Sqrt2; ++y)
						crd.DrawAliasedRegion(P1[y].xa, y, P1[y].alpha);
				}
				else
				{
					if(!h2.IsEmpty)
					{
						c_line[] P2 = h2.P;
						// y carries over into the fill loop, which resumes at the first row past
						// the inner table's range.
						y = 0;
						for(; y <= h2.R_Sqrt2; ++y)
							crd.DrawAliasedRegion(P1[y].xa, P2[y].xa, y, P1[y].alpha, P2[y].alpha);
					}
					for(; y <= h1.R_Sqrt2; ++y)
						crd.FillAliasedRegion(P1[y].xa, y, P1[y].alpha);
				}
			}
		}
		#endregion DrawAliasedRounds
	}

	/// <summary>
	/// Paints circle rows into up to four corners around a centre rectangle through Graphics, using
	/// one FillRectangle per pixel or span; the members are virtual so a back-buffer subclass can
	/// replace them. It may replace the Graphics clip while alive, so it must be disposed, as the
	/// using blocks do.
	/// </summary>
	class CircleRegionDraw : IDisposable
	{
		#region fields

		private Graphics gr;
		private System.Drawing.Brush brush;
		/// <summary>
		/// The Graphics clip from before construction; null means there is nothing to restore.
		/// </summary>
		private Region _OldClip;

		protected Color color;
		/// <summary>
		/// Left/Top anchor the left and upper quadrants, Right/Bottom the right and lower ones; a
		/// zero-size rectangle makes them coincide.
		/// </summary>
		protected int centerLeft;
		protected int centerTop;
		protected int centerRight;
		protected int centerBottom;

		protected bool bShowLeftTop;
		protected bool bShowLeftBottom;
		protected bool bShowRightTop;
		protected bool bShowRightBottom;

		/// <summary>
		/// Blend partners for anti-aliased edge pixels; white unless the caller sets them.
		/// </summary>
		public Color OutBkgnd = Color.White;
		public Color InBkgnd = Color.White;

		#endregion fields

		#region constructor

		public CircleRegionDraw(Graphics gr, Rectangle rect, Color col, RoundedCornerStyles cornerStyle, Rectangle clip)
		{
			this.gr = gr;
			this.color = col;			
			// An empty colour leaves no brush.
			this.brush = col.IsEmpty ? null : new SolidBrush(col);
			this.centerLeft = rect.Left;
			this.centerRight = rect.Right;
			this.centerTop = rect.Top;
			this.centerBottom = rect.Bottom;
			
			this.bShowLeftTop = (cornerStyle & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft;
			this.bShowLeftBottom = (cornerStyle & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft;
			this.bShowRightTop = (cornerStyle & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight;
			this.bShowRightBottom = (cornerStyle & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight;

			// An empty clip leaves the Graphics clip as it is and sets no _OldClip.
			if(!clip.IsEmpty) 
			{
				_OldClip = gr.Clip;
				using (Region region = new Region(clip))
					gr.Clip = region;
			}
		}
		#endregion constructor

		#region member functions

		/// <summary>
		/// Disposes the brush, then restores and releases the saved clip; both fields are nulled,
		/// so a second call does nothing more.
		/// </summary>
		public virtual void Dispose()
		{
			if(brush != null)
			{
				brush.Dispose();
				brush = null;
			}
			if(_OldClip != null)
			{
				gr.Clip = _OldClip;
				_OldClip.Dispose();
				_OldClip = null;
			}
		}

		/// <summary>
		/// Fills a one-pixel-high span of width s at distance y above centerTop and below
		/// centerBottom; left spans start x1 left of centerLeft, right spans x2 right of
		/// centerRight.
		/// </summary>
		public virtual void Draw(int x1, int x2, int y, int s)
		{
			if(this.bShowLeftTop)
				gr.FillRectangle(brush, centerLeft - x1, centerTop - y, s, 1);
			if(this.bShowLeftBottom)
				gr.FillRectangle(brush, centerLeft - x1, centerBottom + y, s, 1);
			if(this.bShowRightTop)
				gr.FillRectangle(brush, centerRight + x2, centerTop - y, s, 1);
			if(this.bShowRightBottom)
				gr.FillRectangle(brush, centerRight + x2, centerBottom + y, s, 1);
		}

		/// <summary>
		/// Two-pixel anti-aliased edge for row y0 with coverage fi: the outer pixel at x0 + 1 mixes
		/// pen into OutBkgnd by fi, the inner one at x0 mixes InBkgnd by fi, so the pen weight is
		/// split between them, and each quadrant also gets the transposed pair. Mixing shifts right
		/// by 8; example: fi 128, black pen, white backgrounds give outer 126 and inner 127.
		/// </summary>
		public virtual void DrawAliasedRegion(int x0, int y0, int fi)
		{
			int f0 = 255 - fi;

			int oR1 = OutBkgnd.R*f0 + color.R*fi >> 8;
			int oG1 = OutBkgnd.G*f0 + color.G*fi >> 8;
			int oB1 = OutBkgnd.B*f0 + color.B*fi >> 8;

			int iR1 = InBkgnd.R*fi + color.R*f0 >> 8;
			int iG1 = InBkgnd.G*fi + color.G*f0 >> 8;
			int iB1 = InBkgnd.B*fi + color.B*f0 >> 8;

			using(Brush outerBrush = new SolidBrush(Color.FromArgb(oR1, oG1, oB1)))
			using(Brush innerBrush = new SolidBrush(Color.FromArgb(iR1, iG1, iB1)))
			{
				int x1 = x0 + 1;
				if(this.bShowLeftTop)
				{
					gr.FillRectangle(outerBrush, centerLeft - y0, centerTop - x1, 1, 1);
					gr.FillRectangle(innerBrush, centerLeft - y0, centerTop - x0, 1, 1);
					gr.FillRectangle(outerBrush, centerLeft - x1, centerTop - y0, 1, 1);
					gr.FillRectangle(innerBrush, centerLeft - x0, centerTop - y0, 1, 1);
				}

				if(this.bShowLeftBottom)
				{
					gr.FillRectangle(outerBrush, centerLeft - x1, centerBottom + y0, 1, 1);
					gr.FillRectangle(innerBrush, centerLeft - x0, centerBottom + y0, 1, 1);
					gr.FillRectangle(outerBrush, centerLeft - y0, centerBottom + x1, 1, 1);
					gr.FillRectangle(innerBrush, centerLeft - y0, centerBottom + x0, 1, 1);
				}

				if(this.bShowRightTop)
				{
					gr.FillRectangle(outerBrush, centerRight + y0, centerTop - x1, 1, 1);
					gr.FillRectangle(innerBrush, centerRight + y0, centerTop - x0, 1, 1);
					gr.FillRectangle(outerBrush, centerRight + x1, centerTop - y0, 1, 1);
					gr.FillRectangle(innerBrush, centerRight + x0, centerTop - y0, 1, 1);
				}

				if(this.bShowRightBottom)
				{
					gr.FillRectangle(outerBrush, centerRight + x1, centerBottom + y0, 1, 1);
					gr.FillRectangle(innerBrush, centerRight + x0, centerBottom + y0, 1, 1);
					gr.FillRectangle(outerBrush, centerRight + y0, centerBottom + x1, 1, 1);
					gr.FillRectangle(innerBrush, centerRight + y0, centerBottom + x0, 1, 1);
				}
			}
		}

		/// <summary>
		/// Solid row: a blended outer pixel at x0 + 1, then the brush from x0 to the diagonal at y0
		/// (w = x0 + 1 - y0 pixels, 0 once past it), and the same for the transposed column.
		/// </summary>
		public virtual void FillAliasedRegion(int x0, int y0, int f)
		{
			int r1 = 255 - f;
			int oR1 = OutBkgnd.R*r1 + color.R*f >> 8;
			int oG1 = OutBkgnd.G*r1 + color.G*f >> 8;
			int oB1 = OutBkgnd.B*r1 + color.B*f >> 8;

			using(Brush outerBrush = new SolidBrush(Color.FromArgb(oR1, oG1, oB1)))
			{
				int x1 = x0 + 1;
				int w = x1 - y0;
				if(w < 0) 
					w = 0;
				int leftX = centerLeft - y0;
				int rightX = centerRight + y0;
				int topY = centerTop - y0;
				int bottomY = centerBottom + y0;

				if(this.bShowLeftTop)
				{
					gr.FillRectangle(outerBrush, centerLeft - x1, topY, 1, 1);
					gr.FillRectangle(brush, centerLeft - x0, topY, w, 1);

					gr.FillRectangle(outerBrush, leftX, centerTop - x1, 1, 1);
					gr.FillRectangle(brush, leftX, centerTop - x0, 1, w);
				}

				if(this.bShowLeftBottom)
				{
					gr.FillRectangle(outerBrush, centerLeft - x1, bottomY, 1, 1);
					gr.FillRectangle(brush, centerLeft - x0, bottomY, w, 1);

					gr.FillRectangle(outerBrush, leftX, centerBottom + x1, 1, 1);
					gr.FillRectangle(brush, leftX, centerBottom + y0, 1, w);
				}

				if(this.bShowRightTop)
				{
					gr.FillRectangle(outerBrush, rightX, centerTop - x1, 1, 1);
					gr.FillRectangle(brush, rightX, centerTop - x0, 1, w);

					gr.FillRectangle(outerBrush, centerRight + x1, topY, 1, 1);
					gr.FillRectangle(brush, centerRight + y0, topY, w, 1);
				}

				if(this.bShowRightBottom)
				{
					gr.FillRectangle(outerBrush, centerRight + x1, bottomY, 1, 1);
					gr.FillRectangle(brush, centerRight + y0, bottomY, w, 1);

					gr.FillRectangle(outerBrush, rightX, centerBottom + x1, 1, 1);
					gr.FillRectangle(brush, rightX, centerBottom + y0, 1, w);
				}
			}
		}

		/// <summary>
		/// Ring row: the outer edge is blended by f, the solid brush runs from x0 to in_x0 (w = x0
		/// - in_x0 + 1), and the inner edge pixel at in_x0 is blended toward InBkgnd by in_f. That
		/// pixel is drawn after the run so it replaces it. In some quadrants the run instead starts
		/// at in_x0 + 1 with w - 1 pixels, still ending at x0.
		/// </summary>
		public virtual void DrawAliasedRegion(int x0, int in_x0, int y0, int f, int in_f)
		{
			int f1 = 255 - f;
			int oR1 = OutBkgnd.R*f1 + color.R*f >> 8;
			int oG1 = OutBkgnd.G*f1 + color.G*f >> 8;
			int oB1 = OutBkgnd.B*f1 + color.B*f >> 8;

			int f0 = 255 - in_f;
			int iR1 = InBkgnd.R*in_f + color.R*f0 >> 8;
			int iG1 = InBkgnd.G*in_f + color.G*f0 >> 8;
			int iB1 = InBkgnd.B*in_f + color.B*f0 >> 8;
			using(Brush outerBrush = new SolidBrush(Color.FromArgb(oR1, oG1, oB1)))
			using(Brush innerBrush = new SolidBrush(Color.FromArgb(iR1, iG1, iB1)))
			{
				int x1 = x0 + 1;
				int in_x1 = in_x0 + 1;
				int w = x0 - in_x0 + 1;
				if(w < 0) 
					w = 0;

				if(this.bShowLeftTop)
				{
					int topY = centerTop - y0;
					gr.FillRectangle(outerBrush , centerLeft - x1, topY, 1, 1);
					gr.FillRectangle(brush, centerLeft - x0, topY, w, 1);
					gr.FillRectangle(innerBrush , centerLeft - in_x0, topY, 1, 1);

					int leftX = centerLeft - y0;
					gr.FillRectangle(outerBrush , leftX, centerTop - x1, 1, 1);
					gr.FillRectangle(brush, leftX, centerTop - x0, 1, w);
					gr.FillRectangle(innerBrush, leftX, centerTop - in_x0, 1, 1);
				}

				if(this.bShowLeftBottom)
				{
					int bottomY = centerBottom + y0;
					gr.FillRectangle(outerBrush, centerLeft - x1, bottomY, 1, 1);
					gr.FillRectangle(brush, centerLeft - x0, bottomY, w, 1);
					gr.FillRectangle(innerBrush, centerLeft - in_x0, bottomY, 1, 1);
					
					int leftX = centerLeft - y0;
					gr.FillRectangle(outerBrush, leftX, centerBottom + x1, 1, 1);
					gr.FillRectangle(brush, leftX, centerBottom + in_x1, 1, w-1);
					gr.FillRectangle(innerBrush, leftX, centerBottom + in_x0, 1, 1);
				}

				if(this.bShowRightTop)
				{
					int rightX = centerRight + y0;
					gr.FillRectangle(outerBrush, rightX , centerTop - x1, 1, 1);
					gr.FillRectangle(brush, rightX, centerTop - x0, 1, w);
					gr.FillRectangle(innerBrush, rightX, centerTop - in_x0, 1, 1);

					int topY = centerTop - y0;
					gr.FillRectangle(outerBrush, centerRight + x1, topY, 1, 1);
					gr.FillRectangle(brush, centerRight + in_x1, topY, w-1, 1);
					gr.FillRectangle(innerBrush, centerRight + in_x0, topY, 1, 1);
				}

				if(this.bShowRightBottom)
				{
					int bottomY = centerBottom + y0;
					gr.FillRectangle(outerBrush, centerRight + x1, bottomY, 1, 1);
					gr.FillRectangle(brush, centerRight + in_x1, bottomY, w-1, 1);
					gr.FillRectangle(innerBrush, centerRight + in_x0, bottomY, 1, 1);

					int rightX = centerRight + y0;
					gr.FillRectangle(outerBrush, rightX, centerBottom + x1, 1, 1);
					gr.FillRectangle(brush, rightX, centerBottom + in_x1, 1, w-1);
					gr.FillRectangle(innerBrush, rightX, centerBottom + in_x0, 1, 1);
				}
			}
		}
		#endregion member functions
	}
}
