using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Collections.Generic;
using Renvaren.Drawing.Imaging;
using System.Globalization;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Provides methods and enumarations for specific drawing.
	/// </summary>
	public static class GraphicsEx
	{
		/// <summary>
		/// The default rounded corner radius in pixels on 96 dpi.
		/// </summary>
		public static int DefaultRoundedCornerRadius = 6;
		/// <summary>
		/// Size.Empty means the DPI has not been measured yet. After the first successful read the
		/// value is cached for the process lifetime.
		/// </summary>
		static Size m_currentDpi = Size.Empty;
		/// <summary>
		/// Gets the system current DPI.
		/// </summary>
		/// <value>The system current DPI.</value>
		public static Size CurrentDpi
		{
			get
			{
				if (GraphicsEx.m_currentDpi.IsEmpty)
				{
					try
					{
						IntPtr hdc = DrawHelper.GetDC(IntPtr.Zero);
						// A zero DC handle, or any exception while measuring, falls back to 96×96.
						if (hdc != IntPtr.Zero)
						{
							using (Graphics gr = Graphics.FromHdc(hdc))
							{
								// DPI is truncated to whole numbers.
								GraphicsEx.m_currentDpi = new Size((int)gr.DpiX, (int)gr.DpiY);
							}
							// The Graphics wrapping the DC is disposed before the DC is released.
							DrawHelper.ReleaseDC(IntPtr.Zero, hdc);
						}
						else
							GraphicsEx.m_currentDpi = new Size(96, 96);
					}
					catch
					{
						GraphicsEx.m_currentDpi = new Size(96, 96);
					}
				}
				return m_currentDpi;
			}
		}

		private static bool m_drawFastStretchImage;
		/// <summary>
		/// true, if DrawImageEx uses the faster method where there's no image interpolation.
		/// </summary>
		public static bool DrawFastStretchImage
		{
			get
			{
				return Renvaren.Drawing.GraphicsEx.m_drawFastStretchImage;
			}
			set
			{
				Renvaren.Drawing.GraphicsEx.m_drawFastStretchImage = value;
			}
		}

		/// <summary>
		/// Draws the VirtualBitmap by byte copy.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The draw VirtualBitmap.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the drawn VirtualBitmap.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the drawn VirtualBitmap.</param>
		public static void DrawImageEx(Graphics gr, VirtualBitmap image, int x, int y)
		{
			// Draws the whole image unscaled.
			Renvaren.Drawing.GraphicsEx.DrawImageEx(gr, image, x, y, new Rectangle(0, 0, image.Width, image.Height));
		}
		/// <summary>
		/// Draws the VirtualBitmap by byte copy.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The draw VirtualBitmap.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		public static void DrawImageEx(Graphics gr, VirtualBitmap image, Rectangle destRect, Rectangle srcRect)
		{
			// When the sizes match, no stretching is needed, so the plain BitBlt overload is used
			// instead of StretchBlt.
			if (srcRect.Width == destRect.Width && srcRect.Height == destRect.Height)
			{
				Renvaren.Drawing.GraphicsEx.DrawImageEx(gr, image, destRect.Left, destRect.Top, srcRect);
				return;
			}
			// While the HDC is held, gr must not be drawn on. The finally block releases it even
			// if the blit throws.
			IntPtr hdcBackBuffer = gr.GetHdc();
			try
			{
				IntPtr hdcImage = image.GetHdc();
				// The source rectangle is scaled to fill the destination rectangle, copying pixels
				// with SRCCOPY.
				VirtualBitmap.StretchBlt(hdcBackBuffer, destRect.Left, destRect.Top, destRect.Width, destRect.Height, hdcImage, srcRect.Left, srcRect.Top, srcRect.Width, srcRect.Height, VirtualBitmap.SRCCOPY);
			}
			finally
			{
				if (hdcBackBuffer != IntPtr.Zero)
					gr.ReleaseHdc(hdcBackBuffer);
			}
		}
		/// <summary>
		/// Draws the VirtualBitmap by byte copy.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The draw VirtualBitmap.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the drawn VirtualBitmap.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the drawn VirtualBitmap.</param>
		/// <param name="srcRect">The source rectangle.</param>
		public static void DrawImageEx(Graphics gr, VirtualBitmap image, int x, int y, Rectangle srcRect)
		{
			IntPtr hdcBackBuffer = gr.GetHdc();
			try
			{
				IntPtr hdcImage = image.GetHdc();
				// The destination size equals srcRect's size, so this copy is one to one.
				VirtualBitmap.BitBlt(hdcBackBuffer, x, y, srcRect.Width, srcRect.Height, hdcImage, srcRect.Left, srcRect.Top, VirtualBitmap.SRCCOPY);
			}
			finally
			{
				if (hdcBackBuffer != IntPtr.Zero)
					gr.ReleaseHdc(hdcBackBuffer);
			}
		}
		/// <summary>
		/// Blends 2 source VirtualBitmaps to destination VirtualBitmap
		/// </summary>
		/// <param name="dstImage">The destination VirtualBitmap.</param>
		/// <param name="srcImage1">The 1.st source VirtualBitmap.</param>
		/// <param name="srcImage2">The 2.nd source VirtualBitmap.</param>
		/// <param name="dstRect">The destination rectangle.</param>
		/// <param name="srcPos1">The position on the 1.st source.</param>
		/// <param name="srcPos2">The position on the 2.nd source.</param>
		/// <param name="opacity">The opacity (0 - 255).</param>
		/// <exception cref="ArgumentException">If the destination rectangle bounndaries are not fitting in destination VirtualBitmap bounds or the souce VirtualBitmaps don't have the same PixelFormat.</exception>
		public unsafe static void DrawImageEx(VirtualBitmap dstImage, VirtualBitmap srcImage1, VirtualBitmap srcImage2, Rectangle dstRect, Point srcPos1, Point srcPos2, int opacity)
		{
			// Preconditions: dstRect lies inside dstImage, both source windows of the same size
			// lie inside their bitmaps, and all three bitmaps are Format16bppRgb565. Each
			// violation throws ArgumentException before any pixel is touched.
			int height = dstRect.Height;
			int width = dstRect.Width;
			PixelFormat format = dstImage.PixelFormat;
			// Right and Bottom are X+Width and Y+Height, so a rectangle ending exactly at the
			// image edge passes.
			if (dstRect.Left < 0 || dstRect.Top < 0 || dstRect.Right > dstImage.Width || dstRect.Bottom > dstImage.Height)
			{
				throw new ArgumentException("Destination rectangle must be within image dimensions");
			}
			if (srcPos1.X < 0 || srcPos1.Y < 0 || srcPos1.X + width > srcImage1.Width || srcPos1.Y + height > srcImage1.Height)
			{
				throw new ArgumentException("Source1 rectangle must be within image dimensions");
			}
			if (srcPos2.X < 0 || srcPos2.Y < 0 || srcPos2.X + width > srcImage2.Width || srcPos2.Y + height > srcImage2.Height)
			{
				throw new ArgumentException("Source2 rectangle must be within image dimensions");
			}
			if (format != srcImage1.PixelFormat || format != srcImage2.PixelFormat)
			{
				throw new ArgumentException("All bitmaps must have the some PixelFormat");
			}
			if (format != PixelFormat.Format16bppRgb565)
			{
				throw new ArgumentException("Bitmaps must have 16 bits per pixel");
			}
			// When the native helper is available the blend is done there with the same rectangles
			// and opacity. Otherwise the managed loop below runs.
			if (NativeHelper.HasNative)
			{
				RECT dst = new RECT(dstRect);
				POINT spos1 = new POINT(srcPos1);
				POINT spos2 = new POINT(srcPos2);
				NativeHelper.BlendVirtualBitmap16(dstImage.Stride, srcImage1.Stride, srcImage2.Stride,
					dstImage.Scan0, srcImage1.Scan0, srcImage2.Scan0, ref dst, ref spos1, ref spos2, opacity);
			}
			else
			{
				// Only the low 8 bits of opacity are used. 256 becomes 0 and 300 becomes 44.
				uint op = (uint)(opacity & 0xFF);
				// Stride is in bytes and each pixel is 2 bytes, so Stride/2 is the row length in
				// pixels. With stride 480, row length is 240, and pixel (10,3) is at offset
				// 3*240+10 = 730.
				int dstWidth = dstImage.Stride / 2;
				int src1Width = srcImage1.Stride / 2;
				int src2Width = srcImage2.Stride / 2;

				ushort* dst = (ushort*)(void*)dstImage.Scan0;
				ushort* src1 = (ushort*)(void*)srcImage1.Scan0;
				ushort* src2 = (ushort*)(void*)srcImage2.Scan0;

				// Each pointer is moved to the top-left pixel of its window. After that, j indexes
				// within the row and the row step adds one full stride.
				dst += dstRect.Y * dstWidth + dstRect.X;
				src1 += srcPos1.Y * src1Width + srcPos1.X;
				src2 += srcPos2.Y * src2Width + srcPos2.X;

				for (int i = 0; i < height; i++)
				{
					for (int j = 0; j < width; j++)
					{
						uint src1Color = src1[j];
						uint src2Color = src2[j];
						dst[j] = AlphaImage32Primitives.MakeAlpha16_16(op, src1Color, src2Color);
					}
					// Rows advance by each bitmap's own stride, not by width, so bitmaps of
					// different widths can be blended.
					dst += dstWidth;
					src1 += src1Width;
					src2 += src2Width;
				}
			}
		}

		/// <summary>
		/// Creates graphics object from image.
		/// </summary>
		/// <param name="image">The image.</param>
		public static Graphics FromVirtualImage(VirtualBitmap image)
		{
			// Returns null when the image has no HDC. Otherwise the new Graphics draws directly
			// into the image's DC.
			IntPtr hdcImage = image.GetHdc();
			if ( hdcImage == IntPtr.Zero)
				return null;
			return Graphics.FromHdc(hdcImage);
		}

		/// <summary>
		/// If the Graphics device is same as the virtual back buffer Graphics device, returns the corresponding VirtualBitmap.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		public static VirtualBitmap GetVirtualBackBufferImage(Graphics gr)
		{
			// The first back buffer whose GetImage recognises gr wins, in the order Values
			// enumerates. Null means gr belongs to no virtual back buffer.
			foreach (VirtualBackBuffer bb in VirtualBackBufferManager.BackBuffers.Values)
			{
				VirtualBitmap image = bb.GetImage(gr);
				if (image != null)
					return image;
			}
			return null;
		}

		/// <summary>
		/// Draws the specified image by Vista(only Registry option) or CE specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the drawn image.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the drawn image.</param>
		public static void DrawImageEx(Graphics gr, Image image, int x, int y)
		{
			// The null literal binds to the ImageAttributes overload, not the int opacity one,
			// because null cannot convert to int.
			GraphicsEx.DrawImageEx(gr, image, new Rectangle(x, y, image.Width, image.Height), new Rectangle(0, 0, image.Width, image.Height), null);
		}
		/// <summary>
		/// Draws the specified image by Vista(only Registry option) or CE specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		public static void DrawImageEx(Graphics gr, Image image, Rectangle destRect, Rectangle srcRect)
		{
			GraphicsEx.DrawImageEx(gr, image, destRect, srcRect, null);
		}
		/// <summary>
		/// Draws the specified image by Vista(only Registry option) or CE specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the drawn image.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the drawn image.</param>
		/// <param name="srcRect">The source rectangle.</param>
		public static void DrawImageEx(Graphics gr, Image image, int x, int y, Rectangle srcRect)
		{
			// The destination takes srcRect's size, so the image is not scaled.
			GraphicsEx.DrawImageEx(gr, image, new Rectangle(x, y, srcRect.Width, srcRect.Height), srcRect, null);
		}
		/// <summary>
		/// Draws the specified image by Vista(only Registry option) or CE specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcX">The x-coordinate of the upper left corner of the source rectangle.</param>
		/// <param name="srcY">The x-coordinate of the upper left corner of the source rectangle.</param>
		/// <param name="srcWidth">The source rectangle width.</param>
		/// <param name="srcHeight">The source rectangle height.</param>
		/// <param name="imageAttr">The image attributes.</param>
		public static void DrawImageEx(Graphics gr, Image image, Rectangle destRect, int srcX, int srcY, int srcWidth, int srcHeight, ImageAttributes imageAttr)
		{
			GraphicsEx.DrawImageEx(gr, image, destRect, new Rectangle(srcX, srcY, srcWidth, srcHeight), imageAttr);
		}
		/// <summary>
		/// Draws the specified image by Vista(only Registry option) or CE specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		/// <param name="imageAttr">The image attributes.</param>
		public static void DrawImageEx(Graphics gr, Image image, Rectangle destRect, Rectangle srcRect, ImageAttributes imageAttr)
		{
			DrawHelper.DrawImage(gr, image, destRect, srcRect, imageAttr);
		}
		/// <summary>
		/// Draws the specified image by Vista(only Registry option) or CE specific method.
		/// </summary>
		/// <param name="dstImage">The VirtualBitmap to draw.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		/// <param name="imageAttr">The image attributes.</param>
		public static void DrawImageEx(VirtualBitmap dstImage, Image image, Rectangle destRect, Rectangle srcRect, ImageAttributes imageAttr)
		{
			DrawHelper.DrawImage(dstImage, image, destRect, srcRect, imageAttr);
		}

		/// <summary>
		/// Draws the specified image by Vista(only Registry option) or CE specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="clipRectangle">The clip rectangle.</param>
		/// <param name="repeatBlockSize"> The target size of blocks of the image to be repeated when the entire image can not be drawn, indicating tiling.</param>
		/// <param name="repeatCenter">The point in the image from where the different block images should be aligned when repeated, they are placed around the center.</param>
		/// <param name="imageAttr">The image attributes.</param>
		public static void DrawImage(Graphics gr, Image image, Rectangle destRect, Rectangle clipRectangle,
			Size repeatBlockSize, Point repeatCenter, ImageAttributes imageAttr)
		{
			DrawHelper.DrawImage(gr, image, destRect, clipRectangle, repeatBlockSize, repeatCenter, imageAttr);
		}

		/// <summary>
		/// Draws the specified image with opacity by opacity specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the drawn image.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the drawn image.</param>
		/// <param name="opacity">The opacity (0 - 255).</param>
		public static void DrawImageEx(Graphics gr, Image image, int x, int y, int opacity)
		{
			// The int argument selects the opacity overload below, not the ImageAttributes one.
			GraphicsEx.DrawImageEx(gr, image, new Rectangle(x, y, image.Width, image.Height), new Rectangle(0, 0, image.Width, image.Height), opacity);
		}
		/// <summary>
		/// Draws the specified image with opacity by opacity specific method.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="image">The image to draw.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		/// <param name="opacity">The opacity (0 - 255).</param>
		public static void DrawImageEx(Graphics gr, Image image, Rectangle destRect, Rectangle srcRect, int opacity)
		{
			DrawHelper.DrawImage(gr, image, destRect, srcRect, opacity);
		}
		/// <summary>
		/// Draws the gradient.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="gradientColor">The gradient color.</param>
		/// <param name="destRect">The destination rectangle.</param>
		public static void DrawGradient(Graphics gr, GradientColor gradientColor, Rectangle destRect)
		{
			DrawHelper.DrawGradient(gr, gradientColor, destRect);
		}
		/// <summary>
		/// Draws the gradient with destination rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="gradientColor">The gradient color.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="srcRect">The source rectangle.</param>
		public static void DrawGradient(Graphics gr, GradientColor gradientColor, Rectangle destRect, Rectangle srcRect)
		{
			// srcRect is the full extent of the gradient and destRect the part actually drawn.
			// When they differ along the fill axis, the colours are recomputed for that part only.
			if (gradientColor.FillDirection == FillDirection.Horizontal)
			{
				// A horizontal gradient uses X and Width. Every other direction uses Y and Height.
				if (destRect.X != srcRect.X || destRect.Width != srcRect.Width)
					gradientColor = GetGradientPortion(gradientColor, destRect.X, srcRect.X, destRect.Width, srcRect.Width);
			}
			else
			{
				if (destRect.Y != srcRect.Y || destRect.Height != srcRect.Height)
					gradientColor = GetGradientPortion(gradientColor, destRect.Y, srcRect.Y, destRect.Height, srcRect.Height);
			}
			DrawHelper.DrawGradient(gr, gradientColor, destRect);
		}
		/// <summary>
		/// Draws the vista gradient.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="color">The color.</param>
		/// <param name="destRect">The destination rectangle.</param>
		public static void DrawVistaGradient(Graphics gr, Color color, Rectangle destRect)
		{
			DrawVistaGradient(gr, color, destRect, FillDirection.Vertical);
		}
		/// <summary>
		/// Draws the vista gradient.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="color">The color.</param>
		/// <param name="destRect">The destination rectangle.</param>
		/// <param name="fillDirection">The fill direction.</param>
		public static void DrawVistaGradient(Graphics gr, Color color, Rectangle destRect, FillDirection fillDirection)
		{
			GradientColor gradientColor = new GradientColor(color, fillDirection);
			DrawGradient(gr, gradientColor, destRect);
		}
        /// <summary>
        /// An escape mechanism for drawing methods that requre 3 points as a parallelogram (Rotate,Shear) and do not support text output
        /// </summary>
        public delegate void DrawTextLine(Graphics gr, string line, Font font, Brush brush, int x, int y, int width, int height, int textIndex);

        #region Multiway linear gradients
        /// <summary>
        /// Builds a gradient that covers only the drawn part. Start and end colours are
        /// interpolated at the part's edges, and middle colours are kept only when they fall
        /// strictly inside it. Example, no middle colours: srcWidth 200, destX 50, destWidth 100
        /// gives the start at 25% and the end at 75% of the way from StartColor to EndColor.
        /// </summary>
        private static GradientColor GetGradientPortion(GradientColor gradientColor, int destX, int srcX, int destWidth, int srcWidth)
		{
			GradientColor newGradientColor = new GradientColor(gradientColor.FillDirection);
			// first we find out what the original path looked like
			Color middleColor1 = gradientColor.MiddleColor1;
			Color middleColor2 = gradientColor.MiddleColor2;
			int middlePercent1 = gradientColor.MiddleColor1Offset;
			int middlePercent2 = gradientColor.MiddleColor2Offset;
			// Color.Transparent means no middle colour. If only one is set, it is copied into the
			// other slot, so both offsets coincide.
			bool hasMiddleColor = middleColor1 != Color.Transparent || middleColor2 != Color.Transparent;
			if (hasMiddleColor)
			{
				if (middleColor1 == Color.Transparent) { middleColor1 = middleColor2; middlePercent1 = middlePercent2; }
				if (middleColor2 == Color.Transparent) { middleColor2 = middleColor1; middlePercent2 = middlePercent1; }
			}
			// Offsets are percentages of srcWidth with integer truncation: 150*33/100 = 49.
			// Int32.MinValue marks an absent middle colour so every comparison against it fails.
			int middleOffset1 = middleColor1 != Color.Transparent ? srcWidth * middlePercent1 / 100 : Int32.MinValue;
			int middleOffset2 = middleColor2 != Color.Transparent ? srcWidth * middlePercent2 / 100 : Int32.MinValue;

			// portion offset relative to original surface
			int x1 = destX - srcX;
			int x2 = x1 + destWidth;

			// set the new middle color
			if (x1 < middleOffset1 && x2 > middleOffset1)
			{
				newGradientColor.MiddleColor1 = middleColor1;
				// The kept middle offset is re-expressed as a percentage of the drawn part. With
				// middle at 100 of 200, destX 50 and destWidth 100: (100-50)*100/100 = 50%.
				newGradientColor.MiddleColor1Offset = (int)Math.Round((middleOffset1 - x1) * 100f / destWidth);
			}
			if (x1 < middleOffset2 && x2 > middleOffset2)
			{
				newGradientColor.MiddleColor2 = middleColor2;
				newGradientColor.MiddleColor2Offset = (int)Math.Round((middleOffset2 - x1) * 100f / destWidth);
			}

			// calculate the new start color
			Color startColor = gradientColor.StartColor;
			int segmentStart = srcX;	// new start color segment
			// The start colour's segment is the one containing x1: after the second middle, after
			// the first middle, or from the start.
			if (middleOffset2 >= 0 && x1 >= middleOffset2)
			{
				startColor = middleColor2;
				segmentStart += middleOffset2;
			}
			else if (middleOffset1 >= 0 && x1 >= middleOffset1)
			{
				startColor = middleColor1;
				segmentStart += middleOffset1;
			}
			Color endColor = gradientColor.EndColor;
			int segmentLength = segmentStart - srcX;
			// With the middle at 100, x1 50 lies in the first segment of length 100. The offset is
			// 50/100 = 0.5, halfway between StartColor and the middle colour.
			if (x1 < middleOffset1)
			{
				endColor = middleColor1;
				segmentLength = middleOffset1;
			}
			else if (x1 < middleOffset2)
			{
				endColor = middleColor2;
				segmentLength = middleOffset2 - segmentLength;
			}
			else
				segmentLength = srcWidth - segmentLength;
			float cgradient = (float)(destX - segmentStart) / (float)segmentLength;	// gradient offste between segment endpoints
			newGradientColor.StartColor = GetGradientColor(startColor, endColor, cgradient);

			// calculate the new end color
			startColor = gradientColor.StartColor;
			segmentStart = srcX;	// new end color new segment
			// The end edge uses > and <= rather than >= and <. An edge lying exactly on a middle
			// offset therefore counts as the end of the earlier segment.
			if (middleOffset2 >= 0 && x2 > middleOffset2)
			{
				startColor = middleColor2;
				segmentStart += middleOffset2;
			}
			else if (middleOffset1 >= 0 && x2 > middleOffset1)
			{
				startColor = middleColor1;
				segmentStart += middleOffset1;
			}
			endColor = gradientColor.EndColor;
			segmentLength = segmentStart - srcX;
			if (x2 <= middleOffset1)
			{
				endColor = middleColor1;
				segmentLength = middleOffset1;
			}
			else if (x2 <= middleOffset2)
			{
				endColor = middleColor2;
				segmentLength = middleOffset2 - segmentLength;
			}
			else
				segmentLength = srcWidth - segmentLength;
			// Same example: x2 = 150 lies in the segment 100..200, so the offset is (150-100)/100
			// = 0.5, halfway between the middle colour and EndColor.
			cgradient = (float)(destX + destWidth - segmentStart) / (float)segmentLength;
			newGradientColor.EndColor = GetGradientColor(startColor, endColor, cgradient);

			return newGradientColor;
		}
		private static Color GetGradientColor(Color startColor, Color endColor, float offset)
		{
			int r = endColor.R - startColor.R;
			int g = endColor.G - startColor.G;
			int b = endColor.B - startColor.B;
			// Linear blend per channel with truncation: 0 to 255 at 0.5 gives 127. The
			// three-argument FromArgb makes the result fully opaque, so gradient alpha is dropped.
			return Color.FromArgb((byte)(startColor.R + r * offset), (byte)(startColor.G + g * offset), (byte)(startColor.B + b * offset));
		}
		#endregion

		#region RoundedRectangle

		/// <summary>
		/// Fills the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="rect">The destination rectangle.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void FillRoundedRectangle(Graphics gr, Brush brush, Rectangle rect, RoundedCornerStyles corners)
		{
			FillRoundedRectangle(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, corners);
		}
		/// <summary>
		/// Fills the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="rect">The destination rectangle.</param>
		/// <param name="radius">The corner radius.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void FillRoundedRectangle(Graphics gr, Brush brush, Rectangle rect, int radius, RoundedCornerStyles corners)
		{
			FillRoundedRectangle(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, radius, corners);
		}
		/// <summary>
		/// Fills the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the destination rectangle.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the destination rectangle.</param>
		/// <param name="width">The destination rectangle width.</param>
		/// <param name="height">The destination rectangle height.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void FillRoundedRectangle(Graphics gr, Brush brush, int x, int y, int width, int height, RoundedCornerStyles corners)
		{
			FillRoundedRectangle(gr, brush, x, y, width, height, corners, false);
		}
		public static void FillRoundedRectangle(Graphics gr, Brush brush, int x, int y, int width, int height, RoundedCornerStyles corners, bool inverted)
		{
			// The default radius scales with horizontal DPI and is truncated: 192 dpi gives 12 and
			// 120 dpi gives 7.
			FillRoundedRectangle(gr, brush, x, y, width, height, (int)(gr.DpiX / 96f * DefaultRoundedCornerRadius), corners, inverted);
		}
		/// <summary>
		/// Fills the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the destination rectangle.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the destination rectangle.</param>
		/// <param name="width">The destination rectangle width.</param>
		/// <param name="height">The destination rectangle height.</param>
		/// <param name="radius">The corner radius.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void FillRoundedRectangle(Graphics gr, Brush brush, int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
		{
			FillRoundedRectangle(gr, brush, x, y, width, height, radius, corners, false);
		}
		public static void FillRoundedRectangle(Graphics gr, Brush brush, int x, int y, int width, int height, int radius, RoundedCornerStyles corners, bool inverted)
		{
			if (corners == RoundedCornerStyles.None)
				gr.FillRectangle(brush, x, y, width, height);
			else
			{
				// The clip is narrowed to the intersection of the rectangle and the previous clip,
				// so corner ellipses cannot spill outside either. The previous clip is put back at
				// the end.
				using (Region oldRgn = gr.Clip)
				{
					using (Region rgn = new Region(new Rectangle(x, y, width, height)))
					{
						rgn.Intersect(oldRgn);
						gr.Clip = rgn;
						int dia = radius * 2;
						int halfHeight = height / 2;
						// Top and bottom strips are at most half the height. Height 10 with radius
						// 6 gives strips of 5, so the two strips never overlap.
						int stripHeight = radius < halfHeight ? radius : halfHeight;
						Rectangle rfill = new Rectangle(x, y, width, stripHeight);
						if ((corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft)
						{
							// A full ellipse in a (dia-1)-square box rounds the corner: radius 6
							// gives an 11×11 box. The strips and the middle band fill the area
							// around it.
							Rectangle rect = new Rectangle(x, y, dia - 1, dia - 1);
							// In inverted mode only the corner pieces are painted, through FillPie
							// with inverted set. The strips and the middle band are skipped.
							if (inverted)
								FillPie(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, 180, 90, true);
							else
								gr.FillEllipse(brush, rect);
							// The strip starts after the rounded corner so it does not paint over
							// the curve.
							rfill.X += radius;
							rfill.Width -= radius;
						}
						if ((corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight)
						{
							Rectangle rect = new Rectangle(x + width - dia, y, dia - 1, dia - 1);
							if (inverted)
								FillPie(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, 270, 90, true);
							else
								gr.FillEllipse(brush, rect);
							rfill.Width -= radius;
						}
						if (!inverted)
						{
							gr.FillRectangle(brush, rfill);
							// The middle band fills between the top and bottom radius. Height 30
							// with radius 6 gives a band starting at y+6 with height 18. When dia
							// >= height there is no band, because the strips cover everything.
							if (dia < height)
								gr.FillRectangle(brush, x, y + radius, width, height - dia);
						}
						// The bottom strip covers the last stripHeight rows and is shortened for
						// rounded bottom corners the same way.
						rfill = new Rectangle(x, y + height - stripHeight, width, stripHeight);
						if ((corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft)
						{
							Rectangle rect = new Rectangle(x, y + height - dia, dia - 1, dia - 1);
							if (inverted)
								FillPie(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, 90, 90, true);
							else
								gr.FillEllipse(brush, rect);
							rfill.X += radius;
							rfill.Width -= radius;
						}
						if ((corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight)
						{
							Rectangle rect = new Rectangle(x + width - dia, y + height - dia, dia - 1, dia - 1);
							if (inverted)
								FillPie(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, 0, 90, true);
							else
								gr.FillEllipse(brush, rect);
							rfill.Width -= radius;
						}
						if (!inverted)
							gr.FillRectangle(brush, rfill);
					}
					gr.Clip = oldRgn;
				}
			}
		}

		/// <summary>
		/// Draws the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="rect">The destination rectangle.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void DrawRoundedRectangle(Graphics gr, Pen pen, Rectangle rect, RoundedCornerStyles corners)
		{
			DrawRoundedRectangle(gr, pen, rect.X, rect.Y, rect.Width, rect.Height, corners);
		}
		/// <summary>
		/// Draws the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="rect">The destination rectangle.</param>
		/// <param name="radius">The corner radius.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void DrawRoundedRectangle(Graphics gr, Pen pen, Rectangle rect, int radius, RoundedCornerStyles corners)
		{
			DrawRoundedRectangle(gr, pen, rect.X, rect.Y, rect.Width, rect.Height, radius, corners);
		}

		/// <summary>
		/// Draws the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the drawn rectangle.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the drawn rectangle.</param>
		/// <param name="width">The drawn rectangle width.</param>
		/// <param name="height">The drawn rectangle height.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void DrawRoundedRectangle(Graphics gr, Pen pen, int x, int y, int width, int height, RoundedCornerStyles corners)
		{
			DrawRoundedRectangle(gr, pen, x, y, width, height, (int)(gr.DpiX / 96f * DefaultRoundedCornerRadius), corners);
		}
		/// <summary>
		/// Draws the rounded rectangle.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="x">The x-coordinate of the upper left corner of the drawn rectangle.</param>
		/// <param name="y">The y-coordinate of the upper left corner of the drawn rectangle.</param>
		/// <param name="width">The drawn rectangle width.</param>
		/// <param name="height">The drawn rectangle height.</param>
		/// <param name="radius">The corner radius.</param>
		/// <param name="corners">The rounded corner style.</param>
		public static void DrawRoundedRectangle(Graphics gr, Pen pen, int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
		{
			// DrawRectangle and DrawLine include the end pixel, so a width of w would cover w+1
			// pixels. Decrementing keeps the outline inside the given rectangle.
			width--;
			height--;
			if (corners == RoundedCornerStyles.None)
				gr.DrawRectangle(pen, x, y, width, height);
			else
			{
				bool roundedTopLeft = (corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft;
				bool roundedTopRight = (corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight;
				bool roundedBottomLeft = (corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft;
				bool roundedBottomRight = (corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight;
				// Pen-width adjustments: a 1-px pen gives offs 0, dw 0, add 1; 2 px gives 1, 1, 0;
				// 3 px gives 1, 0, 0.
				int offs = (int)pen.Width / 2;
				int dw = 1 - (int)pen.Width % 2;
				int add = pen.Width <= 1f ? 1 : 0;

				int dia = radius * 2;
				using (Region oldRgn = gr.Clip)
				{
					// rect tracks the straight part of the top edge that remains between rounded
					// corners.
					Rectangle rect = new Rectangle(x, y, width, radius);
					if (roundedTopLeft)
					{
						Rectangle rbox = new Rectangle(x - dw, y - dw, dia - 1, dia - 1);
						// The clip limits the full ellipse to its corner quadrant, widened by half
						// the pen width, so only a quarter arc shows.
						Rectangle clip = new Rectangle(x - offs, y - offs, radius + offs + 1, radius + offs + 1);
						using (Region rgn = new Region(clip))
						{
							rgn.Intersect(oldRgn);
							gr.Clip = rgn;
							gr.DrawEllipse(pen, rbox);
						}
						// The clip is restored after each corner so the straight lines drawn later
						// are not cut.
						gr.Clip = oldRgn;
						rect.X += radius;
						rect.Width -= radius;
					}
					if (roundedTopRight)
					{
						Rectangle rbox = new Rectangle(x + width - dia + add, y - dw, dia - 1, dia - 1);
						Rectangle clip = new Rectangle(x + width - radius, y - offs, radius + 2 * offs + 1, radius + offs + 1);
						using (Region rgn = new Region(clip))
						{
							rgn.Intersect(oldRgn);
							gr.Clip = rgn;
							gr.DrawEllipse(pen, rbox);
						}
						gr.Clip = oldRgn;
						rect.Width -= radius;
					}
					gr.DrawLine(pen, rect.X, rect.Y, rect.Right, rect.Y);
					// Side lines start radius below a rounded top corner and stop radius above a
					// rounded bottom corner, since y+height+radius-dia = y+height-radius.
					gr.DrawLine(pen, x, y + (roundedTopLeft ? radius : 0), x, y + height + (roundedBottomLeft ? radius - dia : 0));
					gr.DrawLine(pen, x + width, y + (roundedTopRight ? radius : 0), x + width, y + height + (roundedBottomRight ? radius - dia : 0));

					// rect.Bottom equals y+height, so the bottom edge line sits on the last row of
					// the outline.
					rect = new Rectangle(x, y + height - radius, width, radius);
					if (roundedBottomLeft)
					{
						Rectangle rbox = new Rectangle(x - dw, y + height - dia + add, dia - 1, dia - 1);
						Rectangle clip = new Rectangle(x - offs, y + height - radius, radius + offs + 1, radius + 2 * offs + 1);
						using (Region rgn = new Region(clip))
						{
							rgn.Intersect(oldRgn);
							gr.Clip = rgn;
							gr.DrawEllipse(pen, rbox);
						}
						gr.Clip = oldRgn;
						rect.X += radius;
						rect.Width -= radius;
					}
					if (roundedBottomRight)
					{
						Rectangle rbox = new Rectangle(x + width - dia + add, y + height - dia + add, dia - 1, dia - 1);
						Rectangle clip = new Rectangle(x + width - radius, y + height - radius, radius + 2 * offs + 1, radius + 2 * offs + 1);
						using (Region rgn = new Region(clip))
						{
							rgn.Intersect(oldRgn);
							gr.Clip = rgn;
							gr.DrawEllipse(pen, rbox);
						}
						gr.Clip = oldRgn;
						rect.Width -= radius;
					}
					gr.DrawLine(pen, rect.X, rect.Bottom, rect.Right, rect.Bottom);
				}
			}
		}
		/// <summary>
		/// Fills the rectangle blended with the specified color.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="rect">The rectangle to fill.</param>
		/// <param name="c">The color.</param>
		public static void BlendRectangle(Graphics gr, Rectangle rect, Color c)
		{
			// Off CE, a SolidBrush fill blends according to c's alpha. On CE the blend is left to
			// DrawHelper.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				DrawHelper.BlendRectangle(gr, rect, c);
			else
			{
				using (Brush brush = new SolidBrush(c))
				{
					gr.FillRectangle(brush, rect);
				}
			}
		}

		#endregion

        #region MeasureString
        /// <summary>
        /// Measures the size of the specified text.
        /// </summary>
        /// <param name="gr">The Graphics device.</param>
        /// <param name="text">The text to measure.</param>
        /// <param name="font">The font.</param>
        /// <returns>The measured text 'Rectangle' size.</returns>
        public static Size MeasureStringEx(Graphics gr, string text, Font font)
        {
            return DrawTextHelper.MeasureString(gr, text, font);
        }

		public static void DrawStringEx(Graphics gr, string s, Font font, Brush brush, float x, float y)
		{
			DrawTextHelper.DrawString(gr, s, font, brush, x, y);
		}
		#endregion

		#region WrapText
		/// <summary>
		/// Measures the size of the specified text wrapping at a maximum allowed width.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to measure.</param>
		/// <param name="font">The font.</param>
		/// <param name="maxWidth">The maximum allowed width.</param>
		public static Size MeasureString(Graphics gr, string text, Font font, int maxWidth)
		{
			// Measuring with an explicit (1,1) scale goes through the SizeF overload. The
			// two-argument path below passes null instead.
			return MeasureString(gr, text, font, maxWidth, false, new SizeF(1, 1));
		}
		/// <summary>
		/// Measures the size of the specified text wrapping at a maximum allowed width.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to measure.</param>
		/// <param name="font">The font.</param>
		/// <param name="rightToLeft">If true, draws the text right to left.</param>
		public static Size MeasureString(Graphics gr, string text, Font font, bool rightToLeft)
		{
			// int.MaxValue is passed as the maximum width.
			return MeasureString(gr, text, font, int.MaxValue, rightToLeft);
		}
		/// <summary>
		/// Measures the size of the specified text wrapping at a maximum allowed width.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to measure.</param>
		/// <param name="font">The font.</param>
		/// <param name="maxWidth">The maximum allowed width.</param>
		/// <param name="rightToLeftWrap">If true, draws the text right to left.</param>
		public static Size MeasureString(Graphics gr, string text, Font font, int maxWidth, bool rightToLeftWrap)
		{
			// null is passed for the scale factor here, unlike the overload that takes
			// scaleFactor.
			DrawTextHelper.WrapTextData wt = DrawTextHelper.WrapText(gr, text, font, maxWidth, rightToLeftWrap, null);
			return new Size(wt.Width, wt.Height);
		}
		/// <summary>
		/// Measures the size of the specified text wrapping at a maximum allowed width.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to measure.</param>
		/// <param name="font">The font.</param>
		/// <param name="rightToLeftWrap">If true, draws the text right to left.</param>
		/// <param name="scaleFactor">The draw font scale factor.</param>
		public static Size MeasureString(Graphics gr, string text, Font font, bool rightToLeftWrap, SizeF scaleFactor)
		{
			return MeasureString(gr, text, font, int.MaxValue, rightToLeftWrap, scaleFactor);
		}
		/// <summary>
		/// Measures the size of the specified text wrapping at a maximum allowed width.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to measure.</param>
		/// <param name="font">The font.</param>
		/// <param name="maxWidth">The maximum allowed width.</param>
		/// <param name="rightToLeftWrap">If true, draws the text right to left.</param>
		/// <param name="scaleFactor">The draw font scale factor.</param>
		public static Size MeasureString(Graphics gr, string text, Font font, int maxWidth, bool rightToLeftWrap, SizeF scaleFactor)
		{
			DrawTextHelper.WrapTextData wt = DrawTextHelper.WrapText(gr, text, font, maxWidth, rightToLeftWrap, scaleFactor);
			return new Size(wt.Width, wt.Height);
		}
		#endregion

		#region DrawAlignedString

		/// <summary>
		/// Draws the string alignment text.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to draw.</param>
		/// <param name="font">The font.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="layoutRectangle">The layout rectangle.</param>
		/// <param name="textAlignment">Type of the text align.</param>
		/// <param name="options">Indicates if the string should be drawn with ellipsis and/or underlined.</param>
		public static bool DrawAlignedString(Graphics gr, string text, Font font, Brush brush, Rectangle layoutRectangle, Alignment textAlignment, DrawStringOptions options)
		{
			Rectangle ellipsisArea;
			// TextSelection.Empty is a shared static field passed by ref. Any write to it inside
			// DrawAlignedString would affect every later call.
			return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref TextSelection.Empty, layoutRectangle, textAlignment, options, null, out ellipsisArea, null);
		}
		/// <summary>
		/// Draws the string alignment text.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to draw.</param>
		/// <param name="font">The font.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="shadowBrush">The shadow brush.</param>
		/// <param name="layoutRectangle">The layout rectangle.</param>
		/// <param name="textAlignment">Type of the text align.</param>
		/// <param name="options">Indicates if the string should be drawn with ellipsis and/or underlined.</param>
		public static bool DrawAlignedString(Graphics gr, string text, Font font, Brush brush, Brush shadowBrush, Rectangle layoutRectangle,
			Alignment textAlignment, DrawStringOptions options)
		{
			Rectangle ellipsisArea;
			return DrawTextHelper.DrawAlignedString(gr, text, font, brush, shadowBrush, ref TextSelection.Empty, layoutRectangle, textAlignment, options, null, out ellipsisArea, null);
		}
		/// <summary>
		/// Draws the string alignment text.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to draw.</param>
		/// <param name="font">The font.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="layoutRectangle">The layout rectangle.</param>
		/// <param name="textAlignment">Type of the text align.</param>
		/// <param name="options">Indicates if the string should be drawn with ellipsis and/or underlined.</param>
		/// <param name="ellipsisArea">The ellipsis area rectangle.</param>
		public static bool DrawAlignedString(Graphics gr, string text, Font font, Brush brush, Rectangle layoutRectangle,
			Alignment textAlignment, DrawStringOptions options, out Rectangle ellipsisArea)
		{
			return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref TextSelection.Empty, layoutRectangle, textAlignment, options, null, out ellipsisArea, null);
		}
		/// <summary>
		/// Draws the string alignment text with selection.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to draw.</param>
		/// <param name="selectedText">The text, which should be drawn as selected.</param>
		/// <param name="compareOptions">The culture type.</param>
		/// <param name="font">The font.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="selectedBrush">The selected brush.</param>
		/// <param name="selectedBackBrush">The selected back brush.</param>
		/// <param name="layoutRectangle">The layout rectangle.</param>
		/// <param name="textAlignment">Type of the text align.</param>
		/// <param name="options">Indicates if the string should be drawn with ellipsis and/or underlined.</param>
		/// <param name="ellipsisArea">The ellipsis area rectangle.</param>
		/// <param name="drawTextLineDelegate">An escape mechanism for drawing methods that requre 3 points as a parallelogram (Rotate,Shear) and do not support text output.</param>
		public static bool DrawAlignedString(Graphics gr, string text, string selectedText, CompareOptions compareOptions, Font font, Brush brush, Brush selectedBrush, Brush selectedBackBrush, Rectangle layoutRectangle,
			Alignment textAlignment, DrawStringOptions options, out Rectangle ellipsisArea, DrawTextLine drawTextLineDelegate)
		{
			// A fresh TextSelection is built per call from the text and selectedText, so no
			// selection state is shared between calls.
			TextSelection ts = new TextSelection(text, selectedText, compareOptions, selectedBrush, selectedBackBrush);
			return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref ts, layoutRectangle, textAlignment, options, null, out ellipsisArea, drawTextLineDelegate);
		}
		/// <summary>
		/// Draws the string alignment text with selection.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="text">The text to draw.</param>
		/// <param name="selectedText">The text, which should be drawn as selected.</param>
		/// <param name="compareOptions">The culture type.</param>
		/// <param name="font">The font.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="selectedBrush">The selected brush.</param>
		/// <param name="selectedBackBrush">The selected back brush.</param>
		/// <param name="layoutRectangle">The layout rectangle.</param>
		/// <param name="textAlignment">Type of the text align.</param>
		/// <param name="options">Indicates if the string should be drawn with ellipsis and/or underlined.</param>
		/// <param name="scaleFactor">The draw font scale factor.</param>
		/// <param name="ellipsisArea">The ellipsis area rectangle.</param>
		/// <param name="drawTextLineDelegate">An escape mechanism for drawing methods that requre 3 points as a parallelogram (Rotate,Shear) and do not support text output.</param>
		public static bool DrawAlignedString(Graphics gr, string text, string selectedText, CompareOptions compareOptions, Font font, Brush brush, Brush selectedBrush, Brush selectedBackBrush, Rectangle layoutRectangle,
			Alignment textAlignment, DrawStringOptions options, SizeF scaleFactor, out Rectangle ellipsisArea, DrawTextLine drawTextLineDelegate)
		{
			TextSelection ts = new TextSelection(text, selectedText, compareOptions, selectedBrush, selectedBackBrush);
			return DrawTextHelper.DrawAlignedString(gr, text, font, brush, null, ref ts, layoutRectangle, textAlignment, options, scaleFactor, out ellipsisArea, drawTextLineDelegate);
		}
		#endregion

		#region Placement APIs

		/// <summary>
		/// Draws an arc.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="rect">The rectangle describing the bounds of the arc.</param>
		/// <param name="startAngle">The <see cref="System.Single"/> starting angle.</param>
		/// <param name="sweepAngle">The <see cref="System.Single"/> sweeping angle.</param>
		public static void DrawArc(Graphics gr, Pen pen, Rectangle rect, float startAngle, float sweepAngle)
		{
			DrawArc(gr, pen, rect.X, rect.Y, rect.Width, rect.Height, startAngle, sweepAngle);
		}
		/// <summary>
		/// Draws an arc.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="rect">The rectangle describing the bounds of the arc.</param>
		/// <param name="startAngle">The <see cref="System.Single"/> starting angle.</param>
		/// <param name="sweepAngle">The <see cref="System.Single"/> sweeping angle.</param>
		public static void DrawArc(Graphics gr, Pen pen, RectangleF rect, float startAngle, float sweepAngle)
		{
			DrawArc(gr, pen, rect.X, rect.Y, rect.Width, rect.Height, startAngle, sweepAngle);
		}

		/// <summary>
		/// Draws an arc.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="width">The width of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="height">The height of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="startAngle">The angle, measured in degrees clockwise from the x-axis, from start of the arc.</param>
		/// <param name="sweepAngle">The angle, measured in degrees clockwise from the start of the arc, to draw.</param>
		public static void DrawArc(Graphics gr, Pen pen, int x, int y, int width, int height, int startAngle, int sweepAngle)
		{
			DrawArc(gr, pen, x, y, width, height, startAngle, sweepAngle, false);
		}
		/// <summary>
		/// Draws an arc.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="width">The width of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="height">The height of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="startAngle">The angle, measured in degrees clockwise from the x-axis, from start of the arc.</param>
		/// <param name="sweepAngle">The angle, measured in degrees clockwise from the start of the arc, to draw.</param>
		/// <param name="closeArc">If true, closes the arc back to the origin point.</param>
		public static void DrawArc(Graphics gr, Pen pen, int x, int y, int width, int height, int startAngle, int sweepAngle, bool closeArc)
		{
			// The pen is checked here, because DrawArcPie receives a null brush for arcs.
			if (pen == null)
				throw new ArgumentNullException("pen");
			// The last argument carries closeArc for arcs. For pies the same position carries
			// inverted.
			DrawHelper.DrawArcPie(gr, null, pen, x, y, width, height, startAngle, sweepAngle, true, closeArc);
		}

		/// <summary>
		/// Draws an arc.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="x">The <see cref="System.Single"/> value representing the x-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="y">The <see cref="System.Single"/> value representing the y-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="width">The <see cref="System.Single"/> value representing the width of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="height">The <see cref="System.Single"/> value representing the height of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="startAngle">The <see cref="System.Single"/> value representing the angle, measured in degrees clockwise from the x-axis, from start of the arc.</param>
		/// <param name="sweepAngle">The <see cref="System.Single"/> value representing the angle, measured in degrees clockwise from the start of the arc, to draw.</param>
		public static void DrawArc(Graphics gr, Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			DrawArc(gr, pen, x, y, width, height, startAngle, sweepAngle, false);
		}
		/// <summary>
		/// Draws an arc.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="pen">The pen.</param>
		/// <param name="x">The <see cref="System.Single"/> value representing the x-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="y">The <see cref="System.Single"/> value representing the y-coordinate of the upper-left corner of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="width">The <see cref="System.Single"/> value representing the width of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="height">The <see cref="System.Single"/> value representing the height of the bounding rectangle that defines the arc being drawn.</param>
		/// <param name="startAngle">The <see cref="System.Single"/> value representing the angle, measured in degrees clockwise from the x-axis, from start of the arc.</param>
		/// <param name="sweepAngle">The <see cref="System.Single"/> value representing the angle, measured in degrees clockwise from the start of the arc, to draw.</param>
		/// <param name="closeArc">If true, closes the arc back to the origin point.</param>
		public static void DrawArc(Graphics gr, Pen pen, float x, float y, float width, float height, float startAngle, float sweepAngle, bool closeArc)
		{
			if (pen == null)
				throw new ArgumentNullException("pen");
			DrawHelper.DrawArcPie(gr, null, pen, x, y, width, height, startAngle, sweepAngle, true, closeArc);
		}

		/// <summary>
		/// Fills the interior of a pie drawn on the Graphics point using the brush and default angle direction.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="rect">The rectangle describing the bounds of the pie.</param>
		/// <param name="startAngle">The <see cref="System.Single"/> starting angle.</param>
		/// <param name="sweepAngle">The <see cref="System.Single"/> sweeping angle.</param>
		public static void FillPie(Graphics gr, Brush brush, Rectangle rect, float startAngle, float sweepAngle)
		{
			FillPie(gr, brush, rect.X, rect.Y, rect.Width, rect.Height, startAngle, sweepAngle);
		}
		/// <summary>
		/// Fills the interior of a pie drawn on the Graphics point using the brush and default angle direction.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="width">The width of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="height">The height of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="startAngle">The angle, measured in degrees clockwise from the x-axis, that defines the starting angle of the pie to fill.</param>
		/// <param name="sweepAngle">The angle, measured in degrees clockwise from the startAngle parameter, that defines the arc of the pie to fill.</param>
		public static void FillPie(Graphics gr, Brush brush, int x, int y, int width, int height, int startAngle, int sweepAngle)
		{
			if (brush == null)
				throw new ArgumentNullException("brush");
			// The brush is checked here, because DrawArcPie receives a null pen for pies.
			DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, false);
		}
		/// <summary>
		/// Fills the interior of a pie drawn on the Graphics point using the brush and specified angle direction.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="x">The x-coordinate of the upper-left corner of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="y">The y-coordinate of the upper-left corner of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="width">The width of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="height">The height of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="startAngle">The angle, measured in degrees clockwise from the x-axis, that defines the starting angle of the pie to fill.</param>
		/// <param name="sweepAngle">The angle, measured in degrees clockwise from the startAngle parameter, that defines the arc of the pie to fill.</param>
		/// <param name="inverted">If true, inverts the angle direction.</param>
		public static void FillPie(Graphics gr, Brush brush, int x, int y, int width, int height, int startAngle, int sweepAngle, bool inverted)
		{
			if (brush == null)
				throw new ArgumentNullException("brush");
			DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, inverted);
		}
		/// <summary>
		/// Fills the interior of a pie drawn on the Graphics point using the brush and default angle direction.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="x">The <see cref="System.Single"/> value representing the x-coordinate of the starting point of the curve.</param>
		/// <param name="y">The <see cref="System.Single"/> value representing the y-coordinate of the starting point of the curve.</param>
		/// <param name="width">The <see cref="System.Single"/> value representing the width of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="height">The <see cref="System.Single"/> value representing the height of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="startAngle">The <see cref="System.Single"/> starting angle.</param>
		/// <param name="sweepAngle">The <see cref="System.Single"/> sweeping angle.</param>
		public static void FillPie(Graphics gr, Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle)
		{
			if (brush == null)
				throw new ArgumentNullException("brush");
			DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, false);
		}
		/// <summary>
		/// Fills the interior of a pie drawn on the Graphics point using the brush and specified angle direction.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		/// <param name="brush">The brush.</param>
		/// <param name="x">The <see cref="System.Single"/> value representing the x-coordinate of the starting point of the curve.</param>
		/// <param name="y">The <see cref="System.Single"/> value representing the y-coordinate of the starting point of the curve.</param>
		/// <param name="width">The <see cref="System.Single"/> value representing the width of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="height">The <see cref="System.Single"/> value representing the height of the bounding rectangle that defines the pie to fill.</param>
		/// <param name="startAngle">The <see cref="System.Single"/> starting angle.</param>
		/// <param name="sweepAngle">The <see cref="System.Single"/> sweeping angle.</param>
		/// <param name="inverted">If true, inverts the angle direction.</param>
		public static void FillPie(Graphics gr, Brush brush, float x, float y, float width, float height, float startAngle, float sweepAngle, bool inverted)
		{
			if (brush == null)
				throw new ArgumentNullException("brush");
			DrawHelper.DrawArcPie(gr, brush, null, x, y, width, height, startAngle, sweepAngle, false, inverted);
		}
		#endregion

		#region Rounded Region support
		/// <summary>
		/// Returns the specified rounded rectangle as points.
		/// </summary>
		/// <param name="x">The <see cref="System.Int32"/> value representing the x-coordinate of the upper-left corner of the rounded rectangle.</param>
		/// <param name="y">The <see cref="System.Int32"/> value representing the y-coordinate of the upper-left corner of the rounded rectangle.</param>
		/// <param name="width">The <see cref="System.Int32"/> value representing the width of the rounded rectangle.</param>
		/// <param name="height">The <see cref="System.Int32"/> value representing the height of the rounded rectangle.</param>
		/// <param name="radius">The corner radius.</param>
		/// <param name="corners">The <see cref="RoundedCornerStyles"/> style.</param>
		public static Point[] RoundedRectanglePoints(int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
		{
			// Without rounding, the outline is the four corners clockwise from top-left.
			if (corners == RoundedCornerStyles.None)
				return new Point[] {
					new Point(x, y),
					new Point(x + width, y),
					new Point(x + width, y + height),
					new Point(x, y + height),
				};
			List<Point> points = new List<Point>();
			bool roundedTopLeft = (corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft;
			bool roundedTopRight = (corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight;
			bool roundedBottomLeft = (corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft;
			bool roundedBottomRight = (corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight;
			int dia = radius * 2;
			// Corner arcs run TL 180→270, TR 270→360, BR 0→90, BL 90→180, so the point list traces
			// the outline clockwise in screen coordinates.
			if (roundedTopLeft)
			{
				points.AddRange(DrawHelper.ArcPiePoints(x, y, dia - 1, dia - 1, 180, 90, false));
			}
			else
				points.Add(new Point(x, y));
			if (roundedTopRight)
			{
				// The +1 with a (dia-1) box makes the arc end at x+width. Example: x 0, width 100,
				// radius 6 gives a box at 89 of width 11, ending at 100.
				points.AddRange(DrawHelper.ArcPiePoints(x + width - dia + 1, y, dia - 1, dia - 1, 270, 90, false));
			}
			else
				points.Add(new Point(x + width, y));
			if (roundedBottomRight)
			{
				points.AddRange(DrawHelper.ArcPiePoints(x + width - dia + 1, y + height - dia + 1, dia - 1, dia - 1, 0, 90, false));
			}
			else
				points.Add(new Point(x + width, y + height));
			if (roundedBottomLeft)
			{
				points.AddRange(DrawHelper.ArcPiePoints(x, y + height - dia + 1, dia - 1, dia - 1, 90, 90, false));
			}
			else
				points.Add(new Point(x, y + height));
			return points.ToArray();
		}
		/// <summary>
		/// Returns the specified rounded rectangle as a region.
		/// </summary>
		/// <param name="x">The <see cref="System.Int32"/> value representing the x-coordinate of the upper-left corner of the rounded rectangle.</param>
		/// <param name="y">The <see cref="System.Int32"/> value representing the y-coordinate of the upper-left corner of the rounded rectangle.</param>
		/// <param name="width">The <see cref="System.Int32"/> value representing the width of the rounded rectangle.</param>
		/// <param name="height">The <see cref="System.Int32"/> value representing the height of the rounded rectangle.</param>
		/// <param name="radius">The corner radius.</param>
		/// <param name="corners">The <see cref="RoundedCornerStyles"/> style.</param>
		public static Region RoundedRegion(int x, int y, int width, int height, int radius, RoundedCornerStyles corners)
		{
			// The region starts as the full rectangle. Each rounded corner is then passed to
			// DrawHelper.RoundedRegion with its quadrant.
			Region region = new Region(new Rectangle(x, y, width, height));
			if (corners == RoundedCornerStyles.None)
				return region;
			// Decrementing after the region is built makes corner boxes end on the last pixel.
			// Width 100 with radius 6 gives a box at 99-12 = 87 ending at 99.
			width--;
			height--;
			bool roundedTopLeft = (corners & RoundedCornerStyles.TopLeft) == RoundedCornerStyles.TopLeft;
			bool roundedTopRight = (corners & RoundedCornerStyles.TopRight) == RoundedCornerStyles.TopRight;
			bool roundedBottomLeft = (corners & RoundedCornerStyles.BottomLeft) == RoundedCornerStyles.BottomLeft;
			bool roundedBottomRight = (corners & RoundedCornerStyles.BottomRight) == RoundedCornerStyles.BottomRight;
			int dia = radius * 2;
			if (roundedTopLeft)
			{
				DrawHelper.RoundedRegion(region, x, y, dia, dia, RegionQuadrant.TopLeft);
			}
			if (roundedTopRight)
			{
				DrawHelper.RoundedRegion(region, x + width - dia, y, dia, dia, RegionQuadrant.TopRight);
			}
			if (roundedBottomRight)
			{
				DrawHelper.RoundedRegion(region, x + width - dia, y + height - dia, dia, dia, RegionQuadrant.BottomRight);
			}
			if (roundedBottomLeft)
			{
				DrawHelper.RoundedRegion(region, x, y + height - dia, dia, dia, RegionQuadrant.BottomLeft);
			}
			return region;
		}
		#endregion

		#region BackBuffer
		/// <summary>
		/// If the Graphics device is same as the back buffer Graphics device, returns the corresponding Bitmap.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		public static Bitmap GetBackBufferImage(Graphics gr)
		{
			// The first back buffer whose GetImage recognises gr wins, in the order Values
			// enumerates. Null means gr belongs to no back buffer.
			foreach (BackBuffer bb in BackBufferManager.BackBuffers.Values)
			{
				Bitmap bmp = bb.GetImage(gr);
				if (bmp != null)
					return bmp;
			}
			return null;
		}
		#endregion
	}
}
