/*
 * Blends a 565 source bitmap onto a 565 destination at one fixed opacity, using
 * AlphaImage32Primitives.MakeAlpha16_16 for each pixel. The fills blend a solid color at that
 * color's own alpha instead. Both bitmaps are reached through the Scan0 pointers of their
 * BitmapData, so they must stay locked while any method runs.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// Implements primitives for copy operations of image 565 with additional alpha to image 565 (say for example screen) with alpha
	/// </summary>
	internal struct AlphaImage16Primitives : IImagePrimitives
	{
		private BitmapData m_dstBmp;
		private BitmapData m_srcBmp;
		/// <summary>
		/// Opacity in 0..255. MakeAlpha16_16 uses only its top five bits, so 128 gives a 16/32
		/// blend.
		/// </summary>
		private uint m_alpha;
		/// <summary>
		/// Strides are kept in ushort elements, not bytes, so adding one to a ushort* moves exactly
		/// one row.
		/// </summary>
		private int dstStride;
		private int srcStride;

		public AlphaImage16Primitives(BitmapData dstBmp, BitmapData srcBmp, uint opacity)
		{
			m_dstBmp = dstBmp;
			m_srcBmp = srcBmp;
			dstStride = dstBmp.Stride / sizeof(ushort);
			srcStride = srcBmp.Stride / sizeof(ushort);
			m_alpha = opacity & 0x0ff;
		}

		/// <summary>
		/// Unscaled copy of r to (dstX, dstY). A negative destination origin moves the source
		/// origin forward by the same amount and shrinks the size, and the right and bottom are cut
		/// at the bitmap edge. A width or height left at zero or below draws nothing, because both
		/// loops test it before writing.
		/// </summary>
		public unsafe void Copy(int dstX, int dstY, Rectangle r)
		{
			ushort* pDst = (ushort*)m_dstBmp.Scan0.ToPointer();
			ushort* pSrc = (ushort*)m_srcBmp.Scan0.ToPointer();
			int width = r.Width;
			int height = r.Height;

			// clip to the destination
			if (dstX < 0)
			{
				r.X -= dstX;
				width += dstX;
				dstX = 0;
			}
			if (dstY < 0)
			{
				r.Y -= dstY;
				height += dstY;
				dstY = 0;
			}
			if (dstX + width > m_dstBmp.Width)
				width = m_dstBmp.Width - dstX;
			if (dstY + height > m_dstBmp.Height)
				height = m_dstBmp.Height - dstY;

			pSrc += r.X + r.Y * srcStride;
			pDst += dstX + dstY * dstStride;

			while (height-- > 0)
			{
				for (int x = 0; x < width; x++)
				{
					pDst[x] = AlphaImage32Primitives.MakeAlpha16_16(m_alpha, pSrc[x], pDst[x]);
				}
				pDst += dstStride;
				pSrc += srcStride;
			}
		}

		/// <summary>
		/// Stretch copy with 16.16 fixed-point steps. For example, source width 10 into destination
		/// width 20 gives stepX 0x8000, so each source pixel feeds two destination pixels. A zero
		/// destination width or height throws DivideByZeroException.
		/// </summary>
		public unsafe void Copy(Rectangle destRect, Rectangle srcRect)
		{
			// 16.16 fixed point steps in source
			uint stepX = (uint)(srcRect.Width << 16) / (uint)destRect.Width;
			uint stepY = (uint)(srcRect.Height << 16) / (uint)destRect.Height;

			ushort* pDst = (ushort*)m_dstBmp.Scan0.ToPointer();
			ushort* pSrc = (ushort*)m_srcBmp.Scan0.ToPointer();
			pDst += destRect.X + destRect.Y * dstStride;
			uint srcY = (uint)(srcRect.Y << 16);

			for (int y = 0; y < destRect.Height; y++)
			{
				ushort* pRow = pSrc + (srcY >> 16) * srcStride + srcRect.X;
				uint srcX = 0;
				for (int x = 0; x < destRect.Width; x++)
				{
					// only the pixels inside the destination
					if (destRect.X + x >= 0 && destRect.X + x < m_dstBmp.Width && destRect.Y + y >= 0 && destRect.Y + y < m_dstBmp.Height)
					{
						uint pixel = pRow[srcX >> 16];
						uint dest = pDst[x];
						pDst[x] = AlphaImage32Primitives.MakeAlpha16_16(m_alpha, pixel, dest);
					}
					// srcX advances even for skipped pixels, so the source column stays matched to
					// the destination column.
					srcX += stepX;
				}
				pDst += dstStride;
				srcY += stepY;
			}
		}

		public unsafe void Fill(Rectangle dstRect, Color col)
		{
			ushort* pDst = (ushort*)m_dstBmp.Scan0.ToPointer();
			// Packs to 565 by keeping the top 5, 6 and 5 bits, e.g. R255 G128 B64 gives 0xF800 |
			// 0x0400 | 0x08 = 0xFC08.
			uint color = (ushort)((col.R & 0xF8) << 8 | (col.G & 0xFC) << 3 | col.B >> 3);
			uint alpha = col.A;
			int width = dstRect.Width;
			int height = dstRect.Height;

			pDst += dstRect.X + dstRect.Y * dstStride;

			while (height-- > 0)
			{
				for (int x = 0; x < width; x++)
				{
					pDst[x] = AlphaImage32Primitives.MakeAlpha16_16(alpha, color, pDst[x]);
				}
				pDst += dstStride;
			}
		}

		/// <summary>
		/// Widens each 565 field of one source pixel back to a byte with zero low bits, so Fill
		/// repacks it to the same 565 value, blended at m_alpha rather than a per-color alpha.
		/// </summary>
		public unsafe void Fill(Rectangle dstRect, int srcX, int srcY)
		{
			ushort* pSrc = (ushort*)m_srcBmp.Scan0.ToPointer();
			pSrc += srcY * srcStride;
			uint pixel = pSrc[srcX];
			// the 565 pixel at the opacity of the copies
			Color col = ColorEx.FromArgb((int)m_alpha, (int)((pixel >> 8) & 0xF8), 
				(int)((pixel >> 3) & 0xFC), (int)((pixel << 3) & 0xF8));
			Fill(dstRect, col);
		}
	}
}
