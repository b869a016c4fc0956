using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	///   	<remarks>
	///			Drawing with the Graphics calls that .NET Compact Framework also has (arcs, pies, gradients, images),
	///			the Windows CE alpha drawing into back buffers, and bitmap decoding and encoding.
	///    	</remarks>
	internal static class DrawHelper
	{
		#region Device context

		/// <summary>
		/// Gets the device context of a window; IntPtr.Zero gets the screen's.
		/// </summary>
		/// <param name="hWnd">The window handle.</param>
		public static IntPtr GetDC(IntPtr hWnd)
		{
			return VirtualBitmap.GetDC(hWnd);
		}

		/// <summary>
		/// Releases a device context got by GetDC.
		/// </summary>
		/// <param name="hWnd">The window handle.</param>
		/// <param name="hDC">The device context.</param>
		public static int ReleaseDC(IntPtr hWnd, IntPtr hDC)
		{
			return VirtualBitmap.ReleaseDC(hWnd, hDC);
		}

		#endregion

		#region Arcs, pies and rounded regions

		/// <summary>
		/// Draws an arc or a pie of the ellipse in the bounding box, through polygons.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush filling the pie; null for none.</param>
		/// <param name="pen">The pen drawing the outline; null for none.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the bounding box.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the bounding box.</param>
		/// <param name="width">The width of the bounding box.</param>
		/// <param name="height">The height of the bounding box.</param>
		/// <param name="startAngle">The angle, measured in degrees clockwise from the x-axis, from start of the arc.</param>
		/// <param name="sweepAngle">The angle, measured in degrees clockwise from the start of the arc.</param>
		/// <param name="arc">If true, an arc, else a pie.</param>
		/// <param name="closeArcOrInverted">For an arc, closes it back to its origin point; for a pie, takes
		/// the part of the box's corner outside the arc instead of the pie.</param>
		public static void DrawArcPie(Graphics gr, Brush brush, Pen pen, float x, float y, float width, float height,
			float startAngle, float sweepAngle, bool arc, bool closeArcOrInverted)
		{
			// The inverted pie takes the arc's points without the centre, because its polygon
			// closes through the box corner instead.
			bool inverted = !arc && closeArcOrInverted;
			Point[] points = ArcPiePoints(x, y, width, height, startAngle, sweepAngle, !arc && !inverted);
			if (inverted)
			{
				// from the arc's end along the box to its corner in the middle of the arc and back to the arc's start;
				// on the right and bottom the path runs just past the box, so that its last column and row are filled
				int right = (int)Math.Round(x + width);
				int bottom = (int)Math.Round(y + height);
				// The corner is picked by the signs of the middle angle's cosine and sine. Start 0
				// and sweep 90 give 45 degrees, which picks the bottom-right corner, since y grows
				// downwards.
				double middle = (startAngle + sweepAngle / 2) * Math.PI / 180;
				Point[] outside = new Point[points.Length + 3];
				points.CopyTo(outside, 0);
				// For example, a box from x 0 with width 20 has right 20, so an end point (20, 10)
				// becomes (21, 10).
				outside[points.Length] = PastBox(points[points.Length - 1], right, bottom);
				outside[points.Length + 1] = new Point(Math.Cos(middle) > 0 ? right + 1 : (int)Math.Round(x), Math.Sin(middle) > 0 ? bottom + 1 : (int)Math.Round(y));
				outside[points.Length + 2] = PastBox(points[0], right, bottom);
				points = outside;
			}

			// The fill comes first so that the outline is drawn over it.
			if (brush != null)
				gr.FillPolygon(brush, points);
			if (pen != null)
			{
				// A wide pen on an open arc is filled as a polygon: the outer arc forwards, then
				// the inner arc reversed, so the ring closes without crossing itself. A 4-pixel
				// pen grows the outer box by 2 on each side and shrinks the inner box by 2.
				if (arc && !closeArcOrInverted && pen.Width > 1)
				{
					// a wide pen's stroke is the ring between the arcs half its width outside and inside
					float half = pen.Width / 2;
					List<Point> ring = new List<Point>(ArcPiePoints(x - half, y - half, width + pen.Width, height + pen.Width, startAngle, sweepAngle, false));
					Point[] inner = ArcPiePoints(x + half, y + half, width - pen.Width, height - pen.Width, startAngle, sweepAngle, false);
					Array.Reverse(inner);
					ring.AddRange(inner);
					using (Brush stroke = new SolidBrush(pen.Color))
						gr.FillPolygon(stroke, ring.ToArray());
				}
				else if (arc && !closeArcOrInverted)
				{
					// This draws only the segments between consecutive points; DrawPolygon would
					// add the closing segment back to the start.
					for (int i = 1; i < points.Length; i++)
						gr.DrawLine(pen, points[i - 1].X, points[i - 1].Y, points[i].X, points[i].Y);
				}
				else
					gr.DrawPolygon(pen, points);
			}
		}

		/// <summary>
		/// Only a coordinate lying exactly on the right or bottom edge moves one past it.
		/// </summary>
		private static Point PastBox(Point point, int right, int bottom)
		{
			return new Point(point.X == right ? right + 1 : point.X, point.Y == bottom ? bottom + 1 : point.Y);
		}

		/// <summary>
		/// Returns the points along an arc of the ellipse in the bounding box, in order.
		/// </summary>
		/// <param name="x">The x-coordinate of the upper-left corner of the bounding box.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the bounding box.</param>
		/// <param name="width">The width of the bounding box.</param>
		/// <param name="height">The height of the bounding box.</param>
		/// <param name="startAngle">The angle, measured in degrees clockwise from the x-axis, from start of the arc.</param>
		/// <param name="sweepAngle">The angle, measured in degrees clockwise from the start of the arc.</param>
		/// <param name="pie">If true, the centre of the ellipse comes first, making the points a pie.</param>
		public static Point[] ArcPiePoints(float x, float y, float width, float height, float startAngle, float sweepAngle, bool pie)
		{
			double rx = width / 2.0;
			double ry = height / 2.0;
			double cx = x + rx;
			double cy = y + ry;
			// about a point a pixel along the arc
			int steps = Math.Max(2, (int)Math.Ceiling(Math.Abs(sweepAngle) / 360.0 * Math.PI * (rx + ry)));

			// π(rx + ry) approximates the ellipse's circumference. A 100 by 60 box swept 90
			// degrees gives ceil(62.8) = 63 steps and 64 arc points. There are at least 2 steps,
			// so even a zero sweep gives three points. The capacity leaves room for the centre.
			List<Point> points = new List<Point>(steps + 2);
			if (pie)
				points.Add(new Point((int)Math.Round(cx), (int)Math.Round(cy)));
			for (int i = 0; i <= steps; i++)
			{
				double angle = (startAngle + (double)sweepAngle * i / steps) * Math.PI / 180;
				// the point where the ray at this angle meets the ellipse
				double t = Math.Atan2(rx * Math.Sin(angle), ry * Math.Cos(angle));
				// For a circle, t equals the angle. Otherwise the parametric angle differs from
				// the ray's, and Atan2 finds the one whose point lies on the ray.
				points.Add(new Point((int)Math.Round(cx + rx * Math.Cos(t)), (int)Math.Round(cy + ry * Math.Sin(t))));
			}
			return points.ToArray();
		}

		/// <summary>
		/// Excludes from the region what lies outside the quarter of the ellipse in a quadrant of the bounding box.
		/// </summary>
		/// <param name="region">The region.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the bounding box.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the bounding box.</param>
		/// <param name="width">The width of the bounding box.</param>
		/// <param name="height">The height of the bounding box.</param>
		/// <param name="quadrant">The quadrant; its value times 90 is the quarter's start angle.</param>
		public static void RoundedRegion(Region region, int x, int y, int width, int height, RegionQuadrant quadrant)
		{
			// Angles run clockwise with y down, so quadrant 0 is the bottom-right quarter, 1 is
			// bottom-left, 2 is top-left and 3 is top-right.
			int startAngle = (int)quadrant * 90;
			bool right = startAngle == 0 || startAngle == 270;
			bool bottom = startAngle == 0 || startAngle == 90;
			double rx = width / 2.0;
			double ry = height / 2.0;
			double cx = x + rx;
			double cy = y + ry;

			// The rows run from the centre down to the bottom edge, or from the top edge down to
			// the centre.
			int top = bottom ? (int)Math.Ceiling(cy) : y;
			int last = bottom ? y + height : (int)Math.Floor(cy);
			for (int row = top; row <= last; row++)
			{
				double dy = (row - cy) / ry;
				// dx is the ellipse's half width on this row. Example: box 0, 0, 20, 20 has centre
				// 10 and radius 10, and row 16 gives dy 0.6 and dx 8.
				double dx = dy < 1 ? rx * Math.Sqrt(1 - dy * dy) : 0;
				if (right)
				{
					// This is the first column past the ellipse. In the example, floor(18) + 1 =
					// 19, so columns 19 and 20 are excluded.
					int left = (int)Math.Floor(cx + dx) + 1;
					if (left <= x + width)
						region.Exclude(new Rectangle(left, row, x + width - left + 1, 1));
				}
				else
				{
					// This excludes the columns from x up to the ellipse. In the example, ceil(2)
					// = 2, so columns 0 and 1 are excluded.
					int end = (int)Math.Ceiling(cx - dx);
					if (end > x)
						region.Exclude(new Rectangle(x, row, end - x, 1));
				}
			}
		}

		#endregion

		#region Gradient

		/// <summary>
		/// Fills the rectangle along the fill direction from the start colour through the middle colours in use to the end colour.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="gradientColor">The gradient color.</param>
		/// <param name="rect">The destination rectangle.</param>
		public static void DrawGradient(Graphics gr, GradientColor gradientColor, Rectangle rect)
		{
			bool horizontal = gradientColor.FillDirection == FillDirection.Horizontal;
			int length = horizontal ? rect.Width : rect.Height;
			// An empty rectangle draws nothing.
			if (rect.Width <= 0 || rect.Height <= 0)
				return;

			// the colour stops, in pixels along the direction; the end colour lies just past the last pixel,
			// so that a part of a larger gradient (GraphicsEx.DrawGradient with a source rectangle) draws the same pixels
			int[] positions = new int[4];
			Color[] colors = new Color[4];
			int count = 0;
			positions[count] = 0;
			colors[count++] = gradientColor.StartColor;
			// Color.Transparent marks a middle colour as unused, so it can't be a stop itself.
			// Offsets are percent of the length, so 25 in 200 pixels gives 50.
			if (gradientColor.MiddleColor1 != Color.Transparent)
			{
				positions[count] = length * gradientColor.MiddleColor1Offset / 100;
				colors[count++] = gradientColor.MiddleColor1;
			}
			if (gradientColor.MiddleColor2 != Color.Transparent)
			{
				positions[count] = length * gradientColor.MiddleColor2Offset / 100;
				colors[count++] = gradientColor.MiddleColor2;
				// When both middle colours are in use, they are swapped if out of order, so that
				// the positions ascend.
				if (count == 3 && positions[2] < positions[1])
				{
					int position = positions[1];
					positions[1] = positions[2];
					positions[2] = position;
					Color color = colors[1];
					colors[1] = colors[2];
					colors[2] = color;
				}
			}
			positions[count] = length;
			colors[count++] = gradientColor.EndColor;

			// fill the runs of one colour
			int runStart = 0;
			Color runColor = colors[0];
			// Each run of one colour is one FillRectangle. At i == length the last run is flushed,
			// and the Color.Empty there is never compared.
			for (int i = 1; i <= length; i++)
			{
				Color color = i < length ? GetGradientColor(positions, colors, count, i) : Color.Empty;
				if (i == length || color != runColor)
				{
					using (Brush brush = new SolidBrush(runColor))
					{
						if (horizontal)
							gr.FillRectangle(brush, rect.X + runStart, rect.Y, i - runStart, rect.Height);
						else
							gr.FillRectangle(brush, rect.X, rect.Y + runStart, rect.Width, i - runStart);
					}
					runStart = i;
					runColor = color;
				}
			}
		}

		private static Color GetGradientColor(int[] positions, Color[] colors, int count, int position)
		{
			// k is the first stop at or past the position, and at most the end stop.
			int k = 1;
			while (k < count - 1 && position > positions[k])
				k++;
			int span = positions[k] - positions[k - 1];
			// Two stops at one position give the later colour instead of dividing by zero.
			if (span <= 0)
				return colors[k];
			int offset = position - positions[k - 1];
			Color c1 = colors[k - 1];
			Color c2 = colors[k];
			return ColorEx.FromArgb(Interpolate(c1.A, c2.A, offset, span), Interpolate(c1.R, c2.R, offset, span),
				Interpolate(c1.G, c2.G, offset, span), Interpolate(c1.B, c2.B, offset, span));
		}

		private static int Interpolate(int from, int to, int offset, int span)
		{
			// Rounds to the nearest value, with halves going away from the start. From 0 to 255
			// half way (offset 1, span 2) gives 128, and from 255 to 0 gives 127.
			return from + ((to - from) * offset * 2 + (to > from ? span : -span)) / (2 * span);
		}

		#endregion

		#region Image drawing

		/// <summary>
		/// Draws the source part of the image into the destination rectangle, honouring the image attributes.
		/// On Windows CE, whose Graphics drops alpha, an alpha bitmap is blended straight into the back buffer behind gr.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		/// <param name="imageAttr">The image attributes.</param>
		public static void DrawImage(Graphics gr, Image image, Rectangle destRect, Rectangle srcRect, ImageAttributes imageAttr)
		{
			// Falls back to Graphics when the image isn't a registered alpha bitmap or gr has no
			// back buffer.
			if (Environment.OSVersion.Platform == PlatformID.WinCE &&
				DrawAlphaIntoBackBuffer(gr, image, imageAttr, delegate(IImagePrimitives draw) { Copy(draw, destRect, srcRect); }))
				return;
			new GraphicsImagePrimitives(gr, image, imageAttr).Copy(destRect, srcRect);
		}

		/// <summary>
		/// Blends the source part of the image into the destination rectangle of the VirtualBitmap.
		/// </summary>
		/// <param name="dstImage">The VirtualBitmap to draw.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		/// <param name="imageAttr">The image attributes.</param>
		public static void DrawImage(VirtualBitmap dstImage, Image image, Rectangle destRect, Rectangle srcRect, ImageAttributes imageAttr)
		{
			if (dstImage.PixelFormat == PixelFormat.Format32bppRgb)
			{
				// GDI+ draws into the 32-bit pixels through a Bitmap over them, which Windows CE (whose VirtualBitmaps are 16-bit) can't make
				ConstructorInfo overPixels = typeof(Bitmap).GetConstructor(new Type[] { typeof(int), typeof(int), typeof(int), typeof(PixelFormat), typeof(IntPtr) });
				using (Bitmap pixels = (Bitmap)overPixels.Invoke(new object[] { dstImage.Width, dstImage.Height, dstImage.Stride, dstImage.PixelFormat, dstImage.Scan0 }))
				using (Graphics gr = Graphics.FromImage(pixels))
				{
					DrawImage(gr, image, destRect, srcRect, imageAttr);
				}
				return;
			}
			// This path takes a Bitmap; the cast throws for other images.
			Bitmap bmp = (Bitmap)image;
			// The source is locked as 32-bit ARGB, the layout AlphaImage32Primitives reads.
			BitmapData srcBD = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, (PixelFormat)PixelFormatEx.Format32bppArgb);
			try
			{
				Copy(AlphaImage32Primitives.GetAlphaImageDraw(dstImage, srcBD, imageAttr), destRect, srcRect);
			}
			finally
			{
				bmp.UnlockBits(srcBD);
			}
		}

		/// <summary>
		/// Draws the source part of the image into the destination rectangle at an opacity.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		/// <param name="opacity">The opacity (0 - 255).</param>
		public static void DrawImage(Graphics gr, Image image, Rectangle destRect, Rectangle srcRect, int opacity)
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				// Both bitmaps are locked as 565, so the source's own alpha is dropped and only
				// the opacity applies.
				Bitmap backBuffer = GraphicsEx.GetBackBufferImage(gr);
				if (backBuffer != null)
				{
					Bitmap bmp = (Bitmap)image;
					BitmapData dstBD = backBuffer.LockBits(new Rectangle(0, 0, backBuffer.Width, backBuffer.Height), ImageLockMode.ReadWrite, PixelFormat.Format16bppRgb565);
					BitmapData srcBD = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format16bppRgb565);
					try
					{
						// Only the low byte of opacity counts, so 300 acts as 44.
						Copy(new AlphaImage16Primitives(dstBD, srcBD, (uint)opacity), destRect, srcRect);
					}
					finally
					{
						bmp.UnlockBits(srcBD);
						backBuffer.UnlockBits(dstBD);
					}
					return;
				}
			}

			// the source part with its alpha scaled by the opacity
			PixelFormat argb = (PixelFormat)PixelFormatEx.Format32bppArgb;
			// Elsewhere, the part is copied into an ARGB bitmap, its alpha is scaled, and it is
			// then drawn normally.
			using (Bitmap part = new Bitmap(srcRect.Width, srcRect.Height, argb))
			{
				using (Graphics partGr = Graphics.FromImage(part))
				{
					partGr.DrawImage(image, new Rectangle(0, 0, srcRect.Width, srcRect.Height), srcRect, GraphicsUnit.Pixel);
				}
				BitmapData bd = part.LockBits(new Rectangle(0, 0, part.Width, part.Height), ImageLockMode.ReadWrite, argb);
				try
				{
					unsafe
					{
						for (int y = 0; y < bd.Height; y++)
						{
							uint* row = (uint*)((byte*)bd.Scan0.ToPointer() + y * bd.Stride);
							// Only the alpha byte is scaled: alpha 200 at opacity 128 gives 200 *
							// 128 / 255 = 100. The colour bytes stay as they are.
							for (int x = 0; x < bd.Width; x++)
								row[x] = (row[x] >> 24) * (uint)(opacity & 0xFF) / 255 << 24 | row[x] & 0xFFFFFF;
						}
					}
				}
				finally
				{
					part.UnlockBits(bd);
				}
				gr.DrawImage(part, destRect, new Rectangle(0, 0, part.Width, part.Height), GraphicsUnit.Pixel);
			}
		}

		/// <summary>
		/// Draws the image stretched to the destination rectangle by repeating its middle section, only inside the clip rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="clipRectangle">The clip rectangle.</param>
		/// <param name="repeatBlockSize">The size of the middle section that is repeated.</param>
		/// <param name="repeatCenter">The point in the image around which the repeated section lies.</param>
		/// <param name="imageAttr">The image attributes.</param>
		public static void DrawImage(Graphics gr, Image image, Rectangle destRect, Rectangle clipRectangle,
			Size repeatBlockSize, Point repeatCenter, ImageAttributes imageAttr)
		{
			ImageRepeatMask maskX = new ImageRepeatMask(destRect.Left, destRect.Right, clipRectangle.Left, clipRectangle.Right,
				repeatCenter.X, repeatBlockSize.Width, image.Width);
			ImageRepeatMask maskY = new ImageRepeatMask(destRect.Top, destRect.Bottom, clipRectangle.Top, clipRectangle.Bottom,
				repeatCenter.Y, repeatBlockSize.Height, image.Height);

			if (Environment.OSVersion.Platform == PlatformID.WinCE &&
				DrawAlphaIntoBackBuffer(gr, image, imageAttr, delegate(IImagePrimitives draw) { ImageRepeatMask.Draw(draw, ref maskY, ref maskX); }))
				return;

			// gr.Clip returns a copy, so the old clip is set back and then disposed. The new clip
			// is the clip rectangle within the old clip.
			using (Region oldClip = gr.Clip)
			{
				using (Region clip = new Region(clipRectangle))
				{
					clip.Intersect(oldClip);
					gr.Clip = clip;
					ImageRepeatMask.Draw(new GraphicsImagePrimitives(gr, image, imageAttr), ref maskY, ref maskX);
				}
				gr.Clip = oldClip;
			}
		}

		/// <summary>
		/// Blends the colour over the pixels of the back buffer behind the Graphics device (Windows CE).
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="rect">The rectangle to blend.</param>
		/// <param name="color">The colour, with its alpha.</param>
		public static void BlendRectangle(Graphics gr, Rectangle rect, Color color)
		{
			// A virtual back buffer is used first, then a bitmap back buffer. Without either, the
			// colour is filled through gr.
			VirtualBitmap virtualBackBuffer = GraphicsEx.GetVirtualBackBufferImage(gr);
			if (virtualBackBuffer != null)
			{
				rect.Intersect(new Rectangle(0, 0, virtualBackBuffer.Width, virtualBackBuffer.Height));
				virtualBackBuffer.BlendRect(rect, color);
				return;
			}
			Bitmap backBuffer = GraphicsEx.GetBackBufferImage(gr);
			if (backBuffer != null)
			{
				// Fill does no clipping, so the rectangle is cut to the buffer first.
				rect.Intersect(new Rectangle(0, 0, backBuffer.Width, backBuffer.Height));
				BitmapData dstBD = backBuffer.LockBits(new Rectangle(0, 0, backBuffer.Width, backBuffer.Height), ImageLockMode.ReadWrite, PixelFormat.Format16bppRgb565);
				try
				{
					// A colour fill reads no source, so the source pointer and stride are zero,
					// with no colour key.
					new AlphaImage32Primitives(dstBD.Scan0, IntPtr.Zero, dstBD.Stride, 0, dstBD.Height, false, 0).Fill(rect, color);
				}
				finally
				{
					backBuffer.UnlockBits(dstBD);
				}
				return;
			}
			using (Brush brush = new SolidBrush(color))
			{
				gr.FillRectangle(brush, rect);
			}
		}

		private delegate void PrimitivesDraw(IImagePrimitives draw);

		// Blends an alpha bitmap straight into the back buffer behind gr; false when it isn't one or there is none.
		private static bool DrawAlphaIntoBackBuffer(Graphics gr, Image image, ImageAttributes imageAttr, PrimitivesDraw drawCall)
		{
			// Only bitmaps registered by AddAlphaBitmap take this path.
			Bitmap bmp = image as Bitmap;
			if (bmp == null || !IsAlphaBitmap(bmp))
				return false;
			VirtualBitmap virtualBackBuffer = GraphicsEx.GetVirtualBackBufferImage(gr);
			// The bitmap back buffer is looked up only when there is no virtual one.
			Bitmap backBuffer = virtualBackBuffer == null ? GraphicsEx.GetBackBufferImage(gr) : null;
			if (virtualBackBuffer == null && backBuffer == null)
				return false;

			// The source stays locked across the draw call and is unlocked last, even when the
			// call throws.
			BitmapData srcBD = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, (PixelFormat)PixelFormatEx.Format32bppArgb);
			try
			{
				if (virtualBackBuffer != null)
					drawCall(AlphaImage32Primitives.GetAlphaImageDraw(virtualBackBuffer, srcBD, imageAttr));
				else
				{
					BitmapData dstBD = backBuffer.LockBits(new Rectangle(0, 0, backBuffer.Width, backBuffer.Height), ImageLockMode.ReadWrite, PixelFormat.Format16bppRgb565);
					try
					{
						drawCall(AlphaImage32Primitives.GetAlphaImageDraw(dstBD, srcBD, imageAttr));
					}
					finally
					{
						backBuffer.UnlockBits(dstBD);
					}
				}
			}
			finally
			{
				bmp.UnlockBits(srcBD);
			}
			return true;
		}

		private static void Copy(IImagePrimitives draw, Rectangle destRect, Rectangle srcRect)
		{
			// Equal sizes take the unscaled copy; other sizes take the 16.16 stepping.
			if (destRect.Size == srcRect.Size)
				draw.Copy(destRect.X, destRect.Y, srcRect);
			else
				draw.Copy(destRect, srcRect);
		}

		#endregion

		#region Bitmap load and save

		[ComImport, Guid("327ABDA8-072B-11D3-9D7B-0000F81EF32E")]
		private class ImagingFactory
		{
		}

		[ComImport, Guid("CACAF262-9370-4615-A13B-9F5539DA4C0A")]
		private class WICImagingFactory
		{
		}

		/// <summary>
		/// Decodes a bitmap from a file or from bytes, keeping its alpha, resized by the scale factor unless it is SizeF.Empty.
		/// </summary>
		/// <param name="filename">The image file, or null to decode the bytes.</param>
		/// <param name="bytes">The encoded image.</param>
		/// <param name="scaleFactor">The width and height scale factors, or SizeF.Empty.</param>
		public static Bitmap LoadBitmap(string filename, byte[] bytes, SizeF scaleFactor)
		{
			// A file name takes precedence over the bytes, which the file's contents replace.
			if (filename != null)
			{
				using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
				{
					bytes = new byte[fs.Length];
					int read = 0, count;
					// Read may return fewer bytes than asked for. The loop stops when the buffer
					// is full or the stream ends.
					while (read < bytes.Length && (count = fs.Read(bytes, read, bytes.Length - read)) > 0)
						read += count;
				}
			}

			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				Bitmap bmp;
				try
				{
					bmp = LoadBitmapWIC(bytes, scaleFactor);
				}
				catch (COMException)
				{
					// no Windows Imaging Component before Windows Embedded Compact 7
					bmp = LoadBitmapImaging(bytes, scaleFactor);
				}
				return bmp;
			}

			// GDI+ reads the stream as long as the bitmap lives
			Bitmap image = new Bitmap(new MemoryStream(bytes));
			// SizeF.Empty means no scaling.
			if (scaleFactor == SizeF.Empty)
				return image;

			// the image with its edges repeated around it, so that scaling blends the edges with themselves and not with the transparent outside
			int width = image.Width, height = image.Height;
			using (image)
			using (Bitmap padded = new Bitmap(width + 2, height + 2, (PixelFormat)PixelFormatEx.Format32bppArgb))
			{
				using (Graphics gr = Graphics.FromImage(padded))
				{
					// There are nine parts: the 1 by 1 corners, the edges and the middle. For a 10
					// by 8 image, part 0 copies (0, 0) to (0, 0), part 4 copies the whole image to
					// (1, 1), and part 8 copies (9, 7) to (11, 9).
					for (int i = 0; i < 9; i++)
					{
						int column = i % 3, row = i / 3;
						Rectangle part = new Rectangle(column == 2 ? width - 1 : 0, row == 2 ? height - 1 : 0, column == 1 ? width : 1, row == 1 ? height : 1);
						gr.DrawImage(image, new Rectangle(column == 2 ? width + 1 : column, row == 2 ? height + 1 : row, part.Width, part.Height), part, GraphicsUnit.Pixel);
					}
				}
				// Sizes truncate, so 10 pixels at 1.5 give 15. The format follows whether the
				// loaded image has alpha.
				Bitmap scaled = new Bitmap((int)(width * scaleFactor.Width), (int)(height * scaleFactor.Height),
					(PixelFormat)(BitmapEx.HasAlphaChannel(image) ? PixelFormatEx.Format32bppArgb : PixelFormatEx.Format32bppRgb));
				using (Graphics gr = Graphics.FromImage(scaled))
				{
					// The source rectangle (1, 1, width, height) is the unpadded image.
					gr.DrawImage(padded, new Rectangle(0, 0, scaled.Width, scaled.Height), new Rectangle(1, 1, width, height), GraphicsUnit.Pixel);
				}
				return scaled;
			}
		}

		// Decodes through the Windows Imaging Component (Windows Embedded Compact 7).
		private static Bitmap LoadBitmapWIC(byte[] bytes, SizeF scaleFactor)
		{
			IWICImagingFactory factory = (IWICImagingFactory)new WICImagingFactory();
			using (StreamWrapper stream = new StreamWrapper(bytes))
			{
				IWICBitmapDecoder decoder;
				CheckResult(factory.CreateDecoderFromStream(stream, IntPtr.Zero, WICDecodeOptions.WICDecodeMetadataCacheOnDemand, out decoder));
				IWICBitmapFrameDecode frame;
				// Only the first frame is decoded.
				CheckResult(decoder.GetFrame(0, out frame));

				uint width, height;
				CheckResult(frame.GetSize(out width, out height));
				Guid pixelFormat;
				CheckResult(frame.GetPixelFormat(out pixelFormat));
				bool alpha = pixelFormat == WICPixelFormatGUID.WICPixelFormat32bppBGRA || pixelFormat == WICPixelFormatGUID.WICPixelFormat32bppRGBA ||
					pixelFormat == WICPixelFormatGUID.WICPixelFormat16bppBGRA5551;
				// Indexed formats carry their alpha, if any, in the palette.
				if (pixelFormat == WICPixelFormatGUID.WICPixelFormat1bppIndexed || pixelFormat == WICPixelFormatGUID.WICPixelFormat2bppIndexed ||
					pixelFormat == WICPixelFormatGUID.WICPixelFormat4bppIndexed || pixelFormat == WICPixelFormatGUID.WICPixelFormat8bppIndexed)
				{
					IWICPalette palette;
					CheckResult(factory.CreatePalette(out palette));
					CheckResult(frame.CopyPalette(palette));
					CheckResult(palette.HasAlpha(out alpha));
				}

				IWICFormatConverter converter;
				CheckResult(factory.CreateFormatConverter(out converter));
				// The pixels are converted to 32-bit BGRA or BGR, whose byte order matches the
				// ARGB and RGB bitmaps locked below.
				Guid dstFormat = alpha ? WICPixelFormatGUID.WICPixelFormat32bppBGRA : WICPixelFormatGUID.WICPixelFormat32bppBGR;
				CheckResult(converter.Initialize(frame, ref dstFormat, WICBitmapDitherType.WICBitmapDitherTypeNone, null, 0, WICBitmapPaletteType.WICBitmapPaletteTypeCustom));
				IWICBitmapSource source = converter;
				if (scaleFactor != SizeF.Empty)
				{
					// Sizes truncate, and the scaler's output replaces the converter's.
					width = (uint)(width * scaleFactor.Width);
					height = (uint)(height * scaleFactor.Height);
					IWICBitmapScaler scaler;
					CheckResult(factory.CreateBitmapScaler(out scaler));
					CheckResult(scaler.Initialize(converter, width, height, WICBitmapInterpolationMode.WICBitmapInterpolationModeLinear));
					source = scaler;
				}

				PixelFormat format = (PixelFormat)(alpha ? PixelFormatEx.Format32bppArgb : PixelFormatEx.Format32bppRgb);
				Bitmap bmp = new Bitmap((int)width, (int)height, format);
				BitmapData bd = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.WriteOnly, format);
				try
				{
					WICRect rect = new WICRect(0, 0, (int)width, (int)height);
					// The pixels are copied straight into the locked bitmap, using its stride and
					// the buffer's full size.
					CheckResult(source.CopyPixels(ref rect, (uint)bd.Stride, (uint)(bd.Stride * bd.Height), bd.Scan0));
				}
				finally
				{
					bmp.UnlockBits(bd);
				}
				// The bitmap is registered so that Windows CE draws it through the alpha blend
				// path.
				if (alpha)
					AddAlphaBitmap(bmp);
				return bmp;
			}
		}

		// Decodes through the imaging factory of Windows CE 5 and 6.
		private static Bitmap LoadBitmapImaging(byte[] bytes, SizeF scaleFactor)
		{
			IImagingFactory factory = (IImagingFactory)new ImagingFactory();
			IImage image;
			// With BufferDisposalFlagNone, the factory doesn't free the managed buffer.
			CheckResult(factory.CreateImageFromBuffer(bytes, bytes.Length, BufferDisposalFlag.BufferDisposalFlagNone, out image));
			try
			{
				ImageInfo info;
				CheckResult(image.GetImageInfo(out info));
				int width = info.Width;
				int height = info.Height;
				if (scaleFactor != SizeF.Empty)
				{
					width = (int)(width * scaleFactor.Width);
					height = (int)(height * scaleFactor.Height);
				}
				bool alpha = (info.Flags & ImageFlags.HasAlpha) != 0;
				PixelFormatID pixelFormat = alpha ? PixelFormatID.PixelFormat32bppARGB : PixelFormatID.PixelFormat32bppRGB;

				IBitmapImage bitmapImage;
				CheckResult(factory.CreateBitmapFromImage(image, width, height, pixelFormat, InterpolationHint.Bilinear, out bitmapImage));
				Bitmap bmp = new Bitmap(width, height, (PixelFormat)pixelFormat);
				RECT rect = new RECT(0, 0, width, height);
				ImageData data = new ImageData();
				CheckResult(bitmapImage.LockBits(ref rect, BitmapLockMode.Read, pixelFormat, ref data));
				BitmapData bd = bmp.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, (PixelFormat)pixelFormat);
				try
				{
					// Rows are copied one by one through a managed buffer of width * 4 pixel
					// bytes, because the two strides may differ.
					byte[] line = new byte[width * 4];
					for (int y = 0; y < height; y++)
					{
						Marshal.Copy((IntPtr)(data.Scan0.ToInt64() + y * data.Stride), line, 0, line.Length);
						Marshal.Copy(line, 0, (IntPtr)(bd.Scan0.ToInt64() + y * bd.Stride), line.Length);
					}
				}
				finally
				{
					bmp.UnlockBits(bd);
					bitmapImage.UnlockBits(ref data);
					Marshal.ReleaseComObject(bitmapImage);
				}
				if (alpha)
					AddAlphaBitmap(bmp);
				return bmp;
			}
			finally
			{
				Marshal.ReleaseComObject(image);
			}
		}

		/// <summary>
		/// Gets the System.Drawing image format of an <see cref="ImageFormatEx"/>.
		/// </summary>
		/// <param name="format">The format.</param>
		public static ImageFormat GetImageFormat(ImageFormatEx format)
		{
			switch (format)
			{
				case ImageFormatEx.Png:
					return ImageFormat.Png;
				case ImageFormatEx.Jpeg:
					return ImageFormat.Jpeg;
				case ImageFormatEx.Gif:
					return ImageFormat.Gif;
				// Any other format maps to BMP.
				default:
					return ImageFormat.Bmp;
			}
		}

		/// <summary>
		/// Encodes a bitmap with its alpha to a file or a stream, through the Windows CE codecs.
		/// </summary>
		/// <param name="bitmap">The bitmap.</param>
		/// <param name="filename">The file, or null to write to the stream.</param>
		/// <param name="stream">The stream.</param>
		/// <param name="format">The format.</param>
		public static void SaveBitmap(Bitmap bitmap, string filename, Stream stream, ImageFormatEx format)
		{
			// Only a stream opened here is closed; a caller's stream stays open.
			Stream output = filename != null ? new FileStream(filename, FileMode.Create, FileAccess.Write) : stream;
			try
			{
				using (StreamWrapper wrapper = new StreamWrapper(output))
				{
					PixelFormat argb = (PixelFormat)PixelFormatEx.Format32bppArgb;
					// Both encoders take the pixels as 32-bit ARGB.
					BitmapData bd = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, argb);
					try
					{
						try
						{
							SaveBitmapWIC(bd, wrapper, format);
						}
						catch (COMException)
						{
							// no Windows Imaging Component before Windows Embedded Compact 7
							SaveBitmapImaging(bd, wrapper, format);
						}
					}
					finally
					{
						bitmap.UnlockBits(bd);
					}
				}
			}
			finally
			{
				if (filename != null)
					output.Close();
			}
		}

		// Encodes 32-bit ARGB pixels through the Windows Imaging Component (Windows Embedded Compact 7).
		private static void SaveBitmapWIC(BitmapData bd, IStream stream, ImageFormatEx format)
		{
			IWICImagingFactory factory = (IWICImagingFactory)new WICImagingFactory();
			Guid container;
			switch (format)
			{
				case ImageFormatEx.Png:
					container = new Guid("1b7cfaf4-713f-473c-bbcd-6137425faeaf");
					break;
				case ImageFormatEx.Jpeg:
					container = new Guid("19e4a5aa-5662-4fc5-a0c0-1758028e1057");
					break;
				case ImageFormatEx.Gif:
					container = new Guid("1f8a5601-7d4d-4cbd-9c82-1bc8d4eeb9a5");
					break;
				default:
					container = new Guid("0af1d87e-fcfe-4188-bdeb-a7906471cbe3");
					break;
			}
			IWICBitmapEncoder encoder;
			CheckResult(factory.CreateEncoder(ref container, IntPtr.Zero, out encoder));
			CheckResult(encoder.Initialize(stream, WICBitmapEncoderCacheOption.WICBitmapEncoderNoCache));
			IWICBitmapFrameEncode frame;
			CheckResult(encoder.CreateNewFrame(out frame, IntPtr.Zero));
			CheckResult(frame.Initialize());
			CheckResult(frame.SetSize((uint)bd.Width, (uint)bd.Height));
			Guid pixelFormat = WICPixelFormatGUID.WICPixelFormat32bppBGRA;
			CheckResult(frame.SetPixelFormat(ref pixelFormat));
			// SetPixelFormat hands back the nearest format the encoder supports. Only when it kept
			// BGRA are the pixels written as they are.
			if (pixelFormat == WICPixelFormatGUID.WICPixelFormat32bppBGRA)
				CheckResult(frame.WritePixels((uint)bd.Height, (uint)bd.Stride, (uint)(bd.Stride * bd.Height), bd.Scan0));
			else
			{
				// the encoder takes another format (say JPEG 24-bit, GIF 8-bit indexed): the 32-bit pixels go through a converter to it
				Guid bgra = WICPixelFormatGUID.WICPixelFormat32bppBGRA;
				IWICBitmapSource bitmap;
				CheckResult(factory.CreateBitmapFromMemory((uint)bd.Width, (uint)bd.Height, ref bgra, (uint)bd.Stride, (uint)(bd.Stride * bd.Height), bd.Scan0, out bitmap));
				IWICFormatConverter converter;
				CheckResult(factory.CreateFormatConverter(out converter));
				CheckResult(converter.Initialize(bitmap, ref pixelFormat, WICBitmapDitherType.WICBitmapDitherTypeNone, null, 0, WICBitmapPaletteType.WICBitmapPaletteTypeMedianCut));
				CheckResult(frame.WriteSource(converter, IntPtr.Zero));
			}
			// The frame is committed before the encoder.
			CheckResult(frame.Commit());
			CheckResult(encoder.Commit());
		}

		// Encodes 32-bit ARGB pixels through the imaging factory of Windows CE 5 and 6.
		private static void SaveBitmapImaging(BitmapData bd, IStream stream, ImageFormatEx format)
		{
			// the encoders' class ids, as GetInstalledEncoders lists them
			Guid encoderId;
			switch (format)
			{
				case ImageFormatEx.Png:
					encoderId = new Guid("557cf406-1a04-11d3-9a73-0000f81ef32e");
					break;
				case ImageFormatEx.Jpeg:
					encoderId = new Guid("557cf401-1a04-11d3-9a73-0000f81ef32e");
					break;
				case ImageFormatEx.Gif:
					encoderId = new Guid("557cf402-1a04-11d3-9a73-0000f81ef32e");
					break;
				default:
					encoderId = new Guid("557cf400-1a04-11d3-9a73-0000f81ef32e");
					break;
			}
			IImagingFactory factory = (IImagingFactory)new ImagingFactory();
			// The bitmap image wraps the locked pixels, which must stay locked until the encoding
			// ends.
			ImageData data = new ImageData(bd.Width, bd.Height, bd.Stride, PixelFormatID.PixelFormat32bppARGB, bd.Scan0);
			IBitmapImage bitmapImage;
			CheckResult(factory.CreateBitmapFromBuffer(ref data, out bitmapImage));
			IImageEncoder encoder;
			CheckResult(factory.CreateImageEncoderToStream(ref encoderId, stream, out encoder));
			IntPtr sink = IntPtr.Zero;
			try
			{
				// The finally releases the sink, and terminates and releases the encoder, even
				// when pushing fails.
				CheckResult(encoder.GetEncodeSink(ref sink));
				CheckResult(((IImage)bitmapImage).PushIntoSink(sink));
			}
			finally
			{
				if (sink != IntPtr.Zero)
					Marshal.Release(sink);
				encoder.TerminateEncoder();
				Marshal.ReleaseComObject(encoder);
				Marshal.ReleaseComObject(bitmapImage);
			}
		}

		private static void CheckResult(int hresult)
		{
			// Negative HRESULTs are failures; success codes such as S_FALSE pass.
			if (hresult < 0)
				throw new COMException("Imaging call failed", hresult);
		}

		#endregion

		#region Alpha bitmaps

		/// <summary>
		/// Weak references mean registering doesn't keep a bitmap alive. CollectAlphaBitmaps drops
		/// the dead entries.
		/// </summary>
		private static List<WeakReference> m_alphaBitmaps = new List<WeakReference>();

		/// <summary>
		/// Registers a bitmap as one that carries alpha, without keeping it alive.
		/// </summary>
		/// <param name="bmp">The bitmap.</param>
		public static void AddAlphaBitmap(Bitmap bmp)
		{
			lock (m_alphaBitmaps)
			{
				// No duplicates are added. IsAlphaBitmap takes the same lock again, which a
				// monitor allows on the same thread.
				if (!IsAlphaBitmap(bmp))
					m_alphaBitmaps.Add(new WeakReference(bmp));
			}
		}

		/// <summary>
		/// Determines whether the bitmap is registered as one that carries alpha.
		/// </summary>
		/// <param name="bmp">The bitmap.</param>
		public static bool IsAlphaBitmap(Bitmap bmp)
		{
			lock (m_alphaBitmaps)
			{
				// This is a linear search by reference.
				foreach (WeakReference reference in m_alphaBitmaps)
				{
					if (reference.Target == bmp)
						return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Forgets the registered alpha bitmaps that are collected or disposed.
		/// </summary>
		public static void CollectAlphaBitmaps()
		{
			lock (m_alphaBitmaps)
			{
				// The loop runs backwards so that RemoveAt doesn't shift entries not yet visited.
				for (int i = m_alphaBitmaps.Count - 1; i >= 0; i--)
				{
					Bitmap bmp = m_alphaBitmaps[i].Target as Bitmap;
					if (bmp == null || IsDisposed(bmp))
						m_alphaBitmaps.RemoveAt(i);
				}
			}
		}

		private static bool IsDisposed(Image image)
		{
			try
			{
				// Width is read only for the exception a disposed image throws, and both exception
				// types count as disposed.
				return image.Width < 0;
			}
			catch (ObjectDisposedException)
			{
				return true;
			}
			catch (ArgumentException)
			{
				return true;
			}
		}

		#endregion
	}
}
