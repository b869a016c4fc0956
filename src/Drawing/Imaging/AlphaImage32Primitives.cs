/*
 * Blends 32-bit ARGB source pixels onto a 565 destination using each pixel's own alpha, optionally
 * skipping pixels that match a color key taken from ImageAttributes. The factory methods read the
 * key and build the struct from raw scan pointers, byte strides and the destination height. Each
 * Copy hands the work to NativeHelper.DrawAlphaBitmap16 when NativeHelper.HasNative is set, and
 * otherwise runs managed loops. The static MakeAlpha helpers do the per-pixel 565 blend and are
 * also called by AlphaImage16Primitives.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Reflection;

namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// Implements primitives for copy operations of ARGB32 (with alpha channel) source bitmap to RGB565 destination device bitmap
	/// </summary>
	internal struct AlphaImage32Primitives : IImagePrimitives
	{
		/// <summary>
		/// Raw pointers and byte strides. Methods divide the strides by 2 or 4 to get ushort and
		/// uint element counts.
		/// </summary>
		private IntPtr m_dstScan0, m_srcScan0;
		private int m_dstStride, m_srcStride, m_dstHeight;
		/// <summary>
		/// When set, a source pixel whose whole 32-bit value, alpha included, equals m_uColorKey is
		/// not drawn.
		/// </summary>
		private bool m_bColorKey;
		private uint m_uColorKey;

		public static IImagePrimitives GetAlphaImageDraw(BitmapData dstBD, BitmapData srcBD, ImageAttributes imageAttr)
		{
			uint uColorKey;
			bool bColorKey = GetColorKey(imageAttr, out uColorKey);

			return new AlphaImage32Primitives(dstBD.Scan0, srcBD.Scan0, dstBD.Stride, 
				srcBD.Stride, dstBD.Height, bColorKey, uColorKey);
		}
	
		public static IImagePrimitives GetAlphaImageDraw(VirtualBitmap dstImage, BitmapData srcBD, ImageAttributes imageAttr)
		{
			uint uColorKey;
			bool bColorKey = GetColorKey(imageAttr, out uColorKey);

			return new AlphaImage32Primitives(dstImage.Scan0, srcBD.Scan0, dstImage.Stride, 
				srcBD.Stride, dstImage.Height, bColorKey, uColorKey);
		}

		/// <summary>
		/// Reads the fields m_fKey and m_colorKey of ImageAttributes by reflection. A null
		/// imageAttr, or a flag field that is not found, leaves keying off with the key at
		/// Color.Empty's ARGB value.
		/// </summary>
		private static bool GetColorKey(ImageAttributes imageAttr, out uint uColorKey)
		{
			bool bColorKey = false;

			FieldInfo fi;
			uColorKey = (uint)Color.Empty.ToArgb();
			if (imageAttr != null)
			{
				fi = typeof(ImageAttributes).GetField("m_fKey", 
					BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
				if (fi != null)
				{
					bColorKey = (bool)fi.GetValue(imageAttr);
				}

				if (bColorKey)
				{
					fi = typeof(ImageAttributes).GetField("m_colorKey", 
						BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
					if (fi != null)
					{
						uColorKey = (uint)((Color)fi.GetValue(imageAttr)).ToArgb();
					}
				}
			}
			return bColorKey;
		}

		public AlphaImage32Primitives(IntPtr dstScan0, IntPtr srcScan0, int dstStride, 
			int srcStride, int dstHeight, bool bColorKey, uint uColorKey)
		{
			m_bColorKey = bColorKey;
			m_uColorKey = uColorKey;
			m_dstScan0 = dstScan0;
			m_srcScan0 = srcScan0;
			m_dstStride = dstStride;
			m_srcStride = srcStride;
			m_dstHeight = dstHeight;
		}
		
		// returns dest + (src - dest) * opacity
		internal static ushort MakeAlpha32_16(uint opacity, uint srcPixel, uint destPixel)
		{
			// Converts 0xAARRGGBB to 565 by taking the top 5, 6 and 5 bits of red, green and blue,
			// dropping alpha. For example, 0xFFFF8000 gives 0xF800 | 0x0400 | 0 = 0xFC00.
			uint pix = srcPixel;

			// convert 888 to 565
			uint s = pix >> 8;
			s &= 0xf800;				// red
			uint t = pix >> 5;
			t &= 0x7e0;					// green
			s |= t;
			t = pix >> 3;
			t &= 0x1f;					// blue
			s |= t;

			uint a = opacity;
			uint d = destPixel;

			// Opacity 0..255 is reduced to a 0..31 fraction f, and each channel group becomes dest
			// + ((src - dest) * f >> 5).
			uint f = (a >> 3);			// fraction

			// Red and blue share this pass under one mask, green gets its own pass under 0x07E0,
			// and the two masked results are ORed.
			uint m = 0xF81F; //0xF800 | 0x1F;	// ye olde mask

			// red
			t =	d;						// pixel
			t &= m;						// masked
			uint tmp = s;				// src
			tmp &= m;					// masked-o
			tmp -= t;					// src-dest
			uint r =f;					// fraction
			r *=	tmp;				// scaled
			tmp =	r >> 5;				// >> 5... (#bits we care about)
			t += tmp;					// addback
			t &= m;						// mask

			// green
			m = 0x07E0;	//	0x07E0 only
			// Example at opacity 128 (f = 16), with dest green 0 and src green 0x07E0: (0x07E0 *
			// 16) >> 5 = 0x03F0, masked to 0x03E0, which is level 31 of 63.
			uint p = d;					// pixel
			p &= m;						// masked
			tmp = s;					// src
			tmp &= m;					// masked-o
			tmp -= p;					// src-dest
			r =	f;						// fraction
			r *=	tmp;				// scaled
			tmp = r >> 5;				// >> 5... (#bits we care about)
			p += tmp;					// addback
			p &= m;						// mask

			// combine masked channels
			t |= p;

			return (ushort)t;
		}

		/// <summary>
		/// Same blend as MakeAlpha32_16, but for a source already in 565, so the conversion step is
		/// left out. Opacity 0 gives f = 0 and returns the destination pixel unchanged.
		/// </summary>
		internal static ushort MakeAlpha16_16(uint opacity, uint srcPixel, uint destPixel)
		{
			uint a = opacity;
			uint s = srcPixel;
			uint d = destPixel;

			uint f = (a >> 3);			// fraction

			uint m = 0xF81F;			// red-blue mask
	
			// red
			uint t = d;					// pixel
			t &= m;						// masked
			uint tmp = s;				// src
			tmp &= m;					// masked-o
			tmp -= t;					// src-dest
			uint r =f;					// fraction
			r *=	tmp;				// scaled
			tmp =	r >> 5;				// >> 5... (#bits we care about)
			t += tmp;					// addback
			t &= m;						// mask

			m = 0x07E0;					// green mask
			// green
			uint p = d;					// pixel
			p &= m;						// masked
			tmp = s;					// src
			tmp &= m;					// masked-o
			tmp -= p;					// src-dest
			r =	f;						// fraction
			r *=	tmp;				// scaled
			tmp = r >> 5;				// >> 5... (#bits we care about)
			p += tmp;					// addback
			p &= m;						// mask

			// combine masked channels
			t |= p;

			return (ushort)t;
		}

		/// <summary>
		/// Unscaled copy of srcRect to (dstX, dstY). The managed path uses the destination row
		/// length in pixels as its right limit and returns at once when the target lies fully
		/// outside.
		/// </summary>
		public unsafe void Copy(int dstX, int dstY, Rectangle srcRect)
		{
			// The native call gets the byte strides and both rectangles and does all the drawing,
			// so the managed loops below do not run.
			if (NativeHelper.HasNative)
			{
				RECT rcDst = new RECT(dstX, dstY, dstX + srcRect.Width, dstY + srcRect.Height);
				RECT rcSrc = new RECT(srcRect);
				NativeHelper.DrawAlphaBitmap16(m_dstStride, m_srcStride, m_dstHeight, m_dstScan0, m_srcScan0, 
					ref rcDst, ref rcSrc, m_bColorKey, m_uColorKey);
				return;
			}

			int dstStride = m_dstStride / 2;
			int srcStride = m_srcStride / 4;
			int right = dstX + srcRect.Width;
			int bottom = dstY + srcRect.Height;

			if (right < 0 || dstX >= dstStride || bottom < 0 || dstY >= m_dstHeight)
				return;

			ushort* pDst = (ushort*)m_dstScan0.ToPointer();
			uint* pSrc = (uint*)m_srcScan0.ToPointer();
			int width = srcRect.Width;
			int height = srcRect.Height;

			// clip left and top
			if (dstX < 0)
			{
				srcRect.X -= dstX;
				width += dstX;
				dstX = 0;
			}
			if (dstY < 0)
			{
				srcRect.Y -= dstY;
				height += dstY;
				dstY = 0;
			}

			// clip right and bottom
			int over = right - dstStride;
			if (over > 0)
				width -= over;
			over = bottom - m_dstHeight;
			if (over > 0)
				height -= over;

			pSrc += srcRect.X + srcRect.Y * srcStride;
			pDst += dstX + dstY * dstStride;

			// Two copies of the loop keep the color-key test out of the unkeyed path. In both,
			// alpha comes from the top byte of each source pixel.
			if (m_bColorKey)
			{
				while (height-- > 0)
				{
					for (int x = 0; x < width; x++)
					{
						uint pixel = pSrc[x];
						if (pixel != m_uColorKey)
						{
							uint alpha = pixel >> 24;
							pDst[x] = MakeAlpha32_16(alpha, pixel, pDst[x]);
						}
					}
					pDst += dstStride;
					pSrc += srcStride;
				}
			}
			else
			{
				while (height-- > 0)
				{
					for (int x = 0; x < width; x++)
					{
						uint pixel = pSrc[x];
						uint alpha = pixel >> 24;
						pDst[x] = MakeAlpha32_16(alpha, pixel, pDst[x]);
					}
					pDst += dstStride;
					pSrc += srcStride;
				}
			}
		}

		/// <summary>
		/// Stretch copy with 16.16 source steps. Rows with y below 0 and columns with x below 0 are
		/// skipped, but srcY, pDst, srcX and col still advance, so sampling stays aligned. The
		/// loops stop at m_dstHeight and at the row length.
		/// </summary>
		public unsafe void Copy(Rectangle destRect, Rectangle srcRect)
		{
			if (NativeHelper.HasNative)
			{
				RECT rcDst = new RECT(destRect);
				RECT rcSrc = new RECT(srcRect);
				NativeHelper.DrawAlphaBitmap16(m_dstStride, m_srcStride, m_dstHeight, m_dstScan0, m_srcScan0, 
					ref rcDst, ref rcSrc, m_bColorKey, m_uColorKey);
				return;
			}

			int dstStride = m_dstStride / 2;
			int srcStride = m_srcStride / 4;
			int top = destRect.Top;
			int bottom = destRect.Bottom;
			int left = destRect.Left;
			int right = destRect.Right;

			// 16.16 fixed point steps in source
			uint stepX = (uint)(srcRect.Width << 16) / (uint)destRect.Width;
			uint stepY = (uint)(srcRect.Height << 16) / (uint)destRect.Height;

			ushort* pDst = (ushort*)m_dstScan0.ToPointer();
			uint* pSrc = (uint*)m_srcScan0.ToPointer();
			// pDst may point before the buffer when top or left is negative. It is written only at
			// rows and columns that are zero or above.
			pDst += top * dstStride + left;
			uint srcY = (uint)(srcRect.Y << 16);

			if (!m_bColorKey)
			{
				for (int y = top; y < bottom && y < m_dstHeight; y++)
				{
					if (y >= 0)
					{
						uint* pRow = pSrc + (srcY >> 16) * srcStride + srcRect.X;
						uint srcX = 0;
						uint col = 0;
						for (int x = left; x < right && x < dstStride; x++)
						{
							if (x >= 0)
							{
								uint pixel = pRow[srcX >> 16];
								uint alpha = pixel >> 24;
								pDst[col] = MakeAlpha32_16(alpha, pixel, pDst[col]);
							}
							col++;
							srcX += stepX;
						}
					}
					srcY += stepY;
					pDst += dstStride;
				}
			}
			else
			{
				for (int y = top; y < bottom && y < m_dstHeight; y++)
				{
					if (y >= 0)
					{
						uint* pRow = pSrc + (srcY >> 16) * srcStride + srcRect.X;
						uint srcX = 0;
						uint col = 0;
						for (int x = left; x < right && x < dstStride; x++)
						{
							if (x >= 0)
							{
								uint pixel = pRow[srcX >> 16];
								if (pixel != m_uColorKey)
								{
									uint alpha = pixel >> 24;
									pDst[col] = MakeAlpha32_16(alpha, pixel, pDst[col]);
								}
							}
							col++;
							srcX += stepX;
						}
					}
					srcY += stepY;
					pDst += dstStride;
				}
			}
		}

		/// <summary>
		/// Blends a solid color at its own alpha over dstRect. When keying is on, a color whose
		/// ARGB value equals the key draws nothing.
		/// </summary>
		public unsafe void Fill(Rectangle dstRect, Color col)
		{
			int dstStride = m_dstStride / 2;
			ushort* pDst = (ushort*)m_dstScan0.ToPointer();
			uint color = (ushort)((col.R & 0xF8) << 8 | (col.G & 0xFC) << 3 | col.B >> 3);

			if (m_bColorKey && (uint)col.ToArgb() == m_uColorKey)
				return;

			uint alpha = col.A;
			int width = dstRect.Width;
			int height = dstRect.Height;
			pDst += dstRect.X + dstRect.Y * dstStride;

			while (height-- > 0)
			{
				for (int x = 0; x < width; x++)
				{
					pDst[x] = MakeAlpha16_16(alpha, color, pDst[x]);
				}
				pDst += dstStride;
			}
		}

		/// <summary>
		/// Samples the ARGB source pixel at (srcX, srcY), splits it into its four bytes and fills
		/// with that color, so its alpha and the color-key test both take part.
		/// </summary>
		public unsafe void Fill(Rectangle dstRect, int srcX, int srcY)
		{
			int srcStride = m_srcStride / 4;
			uint* pSrc = (uint*)m_srcScan0.ToPointer();
			pSrc += srcY * srcStride;
			uint pixel = pSrc[srcX];
			Color col = ColorEx.FromArgb((int)(pixel >> 24), (int)((pixel >> 16) & 0xFF), 
				(int)((pixel >> 8) & 0xFF), (int)(pixel & 0xFF));
			Fill(dstRect, col);
		}
	}
}
