/*
 * Paints rounded-corner shapes straight into a 16-bit RGB565 pixel buffer through an unmanaged
 * pointer, overriding the drawing hooks of CircleRegionDraw. The constructor caches the colour in
 * 565 form, the buffer address and the row stride counted in pixels, and every method indexes a
 * pixel as column plus row times that stride. Each call takes one circle point and mirrors it into
 * every corner whose show flag is set, measuring from the four corner centre coordinates. Solid
 * runs use the cached colour, while edge pixels blend the colour with the outer or inner
 * background by a 0 to 255 weight.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.Drawing
{

	internal class BBCircleRegionDraw : CircleRegionDraw
	{
		/// <summary>
		/// Read only in the constructor to fetch Scan0 and Stride; no method here uses it
		/// afterwards.
		/// </summary>
		private VirtualBitmap _Bitmap;
		/// <summary>
		/// Buffer start, read once at construction; writes index from it with no bounds checks, so
		/// callers must keep every computed coordinate inside the bitmap.
		/// </summary>
		private IntPtr _Scan0;
		/// <summary>
		/// Row length in 16-bit pixels rather than bytes, so pixel (column, row) is at column + row
		/// * _Stride; a byte stride of 480 gives 240.
		/// </summary>
		private int _Stride;
        
		private UInt16 _Color565 = 0;
        
		/// <summary>
		/// The base gets no bitmap and an empty colour, and the real colour is then stored in the
		/// color field that the blending methods read. The bitmap must hold 16-bit pixels with an
		/// even byte stride for the halving below to be exact.
		/// </summary>
		public BBCircleRegionDraw(VirtualBitmap bitmap, Rectangle rect, Color col, RoundedCornerStyles cornerStyle):
			base(null, rect, Color.Empty, cornerStyle, Rectangle.Empty)
		{
			this.color = col;
			this._Color565 = ColorTo565(col);
			this._Bitmap = bitmap;
			_Scan0 = _Bitmap.Scan0;
			_Stride = _Bitmap.Stride / 2;
		}

		/// <summary>
		/// Keeps the top 5 bits of blue in bits 0-4, the top 6 of green in bits 5-10 and the top 5
		/// of red in bits 11-15; RGB (255, 128, 0) gives 0xF800 | 0x0400 | 0 = 0xFC00.
		/// </summary>
		static UInt16 ColorTo565(Color col)
		{

			return (UInt16)((((col.B >> 3) & 31) | (((col.G >> 2) & 63) << 5) | (((col.R >> 3) & 31)) << 11));
		}

		/// <summary>
		/// Mixes fore and back per channel as fore * weight + back * (255 - weight), at most 255 *
		/// 255 = 65025, then shifts right 11 (or 10 for green) to land in 5 or 6 bits. With weight
		/// in 0..255: weight 255 and blue 255 gives 65025 &gt;&gt; 11 = 31; weight 128 of white
		/// over black gives 32640 &gt;&gt; 11 = 15 and green 31.
		/// </summary>
		unsafe static UInt16 GetWeightColor565(Color fore, Color back, int weight)
		{
			int diff = 255 - weight;
			
			return (UInt16)((((fore.B * weight + back.B * diff) >> 11) & 31 |
				((UInt16)(((fore.G * weight + back.G * diff) >> 10) & 63) << 5) |
				((UInt16)(((fore.R * weight + back.R * diff) >> 11) & 31)) << 11));
		}
		
		/// <summary>
		/// Releases nothing beyond what the base releases; _Bitmap is not disposed here.
		/// </summary>
		public override void Dispose()
		{
			base.Dispose();
		}
		
		/// <summary>
		/// Writes one horizontal run of s pixels per shown corner, on row centerTop - y for top
		/// corners and centerBottom + y for bottom ones.
		/// </summary>
		unsafe public override void Draw(int x1, int x2, int y, int s)
		{
			UInt16* pixels = (UInt16*)_Scan0.ToPointer();
			int pos;
			int count;

			if (bShowLeftTop)
			{
				// Left runs start x1 pixels left of centerLeft and go rightwards, so centerLeft
				// 10, x1 4, s 4 fills columns 6 to 9.
				pos = (this.centerLeft - x1) + (this.centerTop - y) * _Stride;
				count = s;
				while (count-- > 0)
					pixels[pos++] = _Color565;
			}
			if (bShowLeftBottom)
			{
				pos = (this.centerLeft - x1) + (this.centerBottom + y) * _Stride;
				count = s;
				while (count-- > 0)
					pixels[pos++] = _Color565;
			}
			if (bShowRightTop)
			{
				// Right runs start x2 pixels right of centerRight and also go rightwards, ending
				// at centerRight + x2 + s - 1.
				pos = this.centerRight + x2 + (this.centerTop - y) * _Stride;
				count = s;
				while (count-- > 0)
					pixels[pos++] = _Color565;
			}
			if (bShowRightBottom)
			{
				pos = (this.centerRight + x2) + (this.centerBottom + y) * _Stride;
				count = s;
				while (count-- > 0)
					pixels[pos++] = _Color565;
			}
		}
		
		/// <summary>
		/// Sets two antialiased edge pixels per octant: outer x0 + 1 blended toward OutBkgnd, inner
		/// x0 blended toward InBkgnd. fi 255 gives outer = color and inner = InBkgnd; fi 0 gives
		/// outer = OutBkgnd and inner = color.
		/// </summary>
		unsafe public override void DrawAliasedRegion(int x0, int y0, int fi)
		{
            UInt16 outerColor = GetWeightColor565(color, OutBkgnd, fi);
            UInt16 innerColor = GetWeightColor565(InBkgnd, color, fi);

            UInt16* pixels = (UInt16*)_Scan0.ToPointer();
            int x = x0 + 1;
            int left = this.centerLeft - y0;
            int right = this.centerRight + y0;
            // Row offsets for centerTop - y0 and centerBottom + y0, multiplied out once for the
            // writes that swap the two coordinates.
            int top = (this.centerTop - y0) * _Stride;
            int bottom = (this.centerBottom + y0) * _Stride;

			if (this.bShowLeftTop)
			{
				// Each corner gets the point with offsets (y0, x) and its transpose (x, y0), so
				// one call covers both octants of that corner.
				pixels[left + (this.centerTop - x) * _Stride] = outerColor;
				pixels[left + (this.centerTop - x0) * _Stride] = innerColor;
				pixels[this.centerLeft - x + top] = outerColor;
				pixels[this.centerLeft - x0 + top] = innerColor;
			}
			if (this.bShowLeftBottom)
			{
				pixels[this.centerLeft - x + bottom] = outerColor;
				pixels[this.centerLeft -x0 + bottom] = innerColor;
				pixels[left + (this.centerBottom + x) * _Stride] = outerColor;
				pixels[left + (this.centerBottom + x0) * _Stride] = innerColor;
			}
			if (this.bShowRightTop)
			{
				pixels[right + (this.centerTop - x) * _Stride] = outerColor;
				pixels[right + (this.centerTop - x0 ) * _Stride] = innerColor;
				pixels[this.centerRight + x + top] = outerColor;
				pixels[this.centerRight + x0 + top] = innerColor;
			}
			if (this.bShowRightBottom)
			{
				pixels[this.centerRight + x + bottom] = outerColor;
				pixels[this.centerRight + x0 + bottom] = innerColor;
				pixels[right + (this.centerBottom + x) * _Stride] = outerColor;
				pixels[right + (this.centerBottom + x0) * _Stride] = innerColor;
			}
		}

		/// <summary>
		/// Writes a blended outer pixel, then a solid run toward the corner's 45-degree diagonal,
		/// once along a row and once along a column per shown corner.
		/// </summary>
		unsafe public override void FillAliasedRegion(int x0, int y0, int f)
		{
			UInt16 outerColor = GetWeightColor565(color, OutBkgnd, f);
			int tmpPos;
			int cyc;
            
			UInt16* pixels = (UInt16*)_Scan0.ToPointer();

			int x = x0 + 1;
			// The run length reaches the diagonal: x0 5, y0 3 gives x 6 and diff 3, so top-left
			// fills columns centerLeft - 6 (blended) to centerLeft - 3 on row centerTop - 3. Past
			// the diagonal diff is clamped to 0 and only the blended pixel is written.
			int diff = x - y0;
			if (diff < 0)
				diff = 0;

			if (bShowLeftTop)
			{
				tmpPos = (this.centerLeft - x) + (this.centerTop - y0) * _Stride;
				pixels[tmpPos] = outerColor;
				cyc = diff;
				while(cyc-- > 0)
				{
					pixels[++tmpPos] = this._Color565;
				}

				//--------2. segment
				tmpPos = (this.centerLeft - y0) + (this.centerTop - x) * _Stride;
				pixels[tmpPos] = outerColor;
				cyc = diff;
				while (cyc-- > 0)
				{

					tmpPos += _Stride;
					pixels[tmpPos] = this._Color565;
				}
			}
			if (bShowLeftBottom)
			{

				tmpPos = (this.centerLeft - x) + (this.centerBottom + y0) * _Stride;
				pixels[tmpPos] = outerColor;
				cyc = diff;

				while (cyc-- > 0)
				{
					pixels[++tmpPos] = this._Color565;
				}

				//-----2 Segment
				tmpPos = (this.centerLeft - y0) + (this.centerBottom + x) * _Stride;
				pixels[tmpPos] = outerColor;
				cyc = diff;
				while (cyc-- > 0)
				{
					tmpPos -= _Stride;
					pixels[tmpPos] = this._Color565;
				}
			}
			if (bShowRightTop)
			{


				tmpPos = (this.centerRight + y0) + (this.centerTop - x) * _Stride;
				pixels[tmpPos] = outerColor;
				cyc = diff;
				while (cyc-- > 0)
				{

					tmpPos += _Stride;
					pixels[tmpPos] = this._Color565;
				}
				tmpPos = (this.centerRight + x) + (this.centerTop - y0) * _Stride;
				pixels[tmpPos] = outerColor;
				cyc = diff;
				while (cyc-- > 0)
				{

					pixels[--tmpPos] = _Color565;
				}
			}
			if (bShowRightBottom)
			{

				// Writes the pixel, then steps tmpPos back before the loop, matching the
				// pre-decrement used in the top-right corner.
				tmpPos = this.centerRight + x + (this.centerBottom + y0) * _Stride;
				pixels[tmpPos] = outerColor;
				--tmpPos;
				cyc = diff;
				while (cyc-- > 0)
				{

					pixels[tmpPos--] = _Color565;
				}
				tmpPos = (this.centerRight + y0) + (this.centerBottom + x) * _Stride;
				pixels[tmpPos] = outerColor;
				cyc = diff;
				while (cyc-- > 0)
				{
					tmpPos -= _Stride;
					pixels[tmpPos] = _Color565;
				}
			}
		}
		
		
		/// <summary>
		/// Draws a ring segment: blended outer pixel at x0 + 1, solid pixels, then a pixel blended
		/// toward InBkgnd by in_f. x0 7, in_x0 4 gives x 8 and diff 4, so top-left writes the outer
		/// pixel at centerLeft - 8, solid at -7 to -5 and inner at -4, which is centerLeft - in_x0.
		/// </summary>
		unsafe public override void DrawAliasedRegion(int x0, int in_x0, int y0, int f, int in_f)
        {
            UInt16 outerColor = GetWeightColor565(color, OutBkgnd, f);
            UInt16 innerColor = GetWeightColor565(InBkgnd, color, in_f);
            int tmpPos, cyc;
            UInt16* pixels = (UInt16*)_Scan0.ToPointer();

            int x = x0 + 1;
            int diff = x - in_x0;
            if (diff < 0)
                diff = 0;

            if (bShowLeftTop)
            {

                tmpPos = (this.centerLeft - x) + (this.centerTop - y0) * _Stride;
                pixels[tmpPos] = outerColor;
                cyc = diff;
                // The pre-decrement runs the loop diff - 1 times, keeping the last step for the
                // inner pixel; for diff 0 or 1 the inner pixel sits right beside the outer one.
                while(--cyc >0 )
                {
                    pixels[++tmpPos] = this._Color565;
                }                
                pixels[++tmpPos] = innerColor;

                tmpPos = (this.centerLeft - y0) + (this.centerTop - x) * _Stride;
                pixels[tmpPos] = outerColor;
                cyc = diff;
                while (--cyc >0)
                {
                    tmpPos += _Stride;
                    pixels[tmpPos] = this._Color565;
                }
                // The inner pixel lies one row past the last solid pixel; tmpPos itself is not
                // advanced.
                pixels[tmpPos+_Stride] = innerColor;
            }
            if (bShowLeftBottom)
            {

                tmpPos = (this.centerLeft - x) + (this.centerBottom + y0) * _Stride;
                pixels[tmpPos] = outerColor;
                cyc = diff;
                while (--cyc >0 )
                {
                    pixels[++tmpPos] = this._Color565;                    
                }                
                pixels[++tmpPos] = innerColor;

                tmpPos = (this.centerLeft - y0) + (this.centerBottom + x) * _Stride;
                pixels[tmpPos] = outerColor;
                cyc = diff;
                while (--cyc >0)
                {
                    tmpPos -= _Stride;
                    pixels[tmpPos] = this._Color565;                    
                }
                pixels[tmpPos-_Stride] = innerColor;
            }
            if (bShowRightTop)
            {

                tmpPos = (this.centerRight + y0) + (this.centerTop - x) * _Stride;
                pixels[tmpPos] = outerColor;
                cyc = diff;
                while (--cyc >0)
                {
                    tmpPos += _Stride;
                    pixels[tmpPos] = this._Color565;
                }

                pixels[tmpPos+_Stride] = innerColor;

                tmpPos = (this.centerRight + x) + (this.centerTop - y0) * _Stride;
                pixels[tmpPos] = outerColor;
                cyc = diff;
                while (--cyc >0)
                {
                    pixels[--tmpPos] = this._Color565;
                }
                pixels[tmpPos-1] = innerColor;
            }
            if (bShowRightBottom)
            {

                tmpPos = (this.centerRight + x) + (this.centerBottom + y0) * _Stride;
                pixels[tmpPos] = outerColor;

                cyc = diff;
                while (--cyc >0)
                {
                    pixels[--tmpPos] = this._Color565;
                }
                pixels[--tmpPos] = innerColor;


                tmpPos = (this.centerRight + y0) + (this.centerBottom + x) * _Stride;
                pixels[tmpPos] = outerColor;
                cyc = diff;
                while (--cyc >0)
                {
                    tmpPos -= _Stride;
                    pixels[tmpPos] = this._Color565;
                }
                pixels[tmpPos-_Stride] = innerColor;
            }
        }
	}

}
