/*
 * Lays out one axis of a destination span as three image sections: a leading part copied once, a
 * middle part that is tiled, and a trailing part copied once. This lets an image grow by repeating
 * a band or shrink by cutting a band out. One mask is built for each axis. Draw then crosses a Y
 * mask with an X mask into a 3×3 grid and sends Copy, RepeatX, RepeatY and Fill calls to
 * IImagePrimitives. ViewOffset moves the non-empty sections before drawing, and a section with
 * imgSize 0 is skipped.
 */
using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	internal struct ImageRepeatMask
	{
		/// <summary>
		/// Holds the leading, middle and trailing sections, with image offsets and sizes plus
		/// destination positions.
		/// </summary>
		ImageRepeatSection[] part;
		/// <summary>
		/// This is the destination length the middle section must cover, and it is non-zero only in
		/// the grow case.
		/// </summary>
		int viewMiddleSize;

		public ImageRepeatMask(int dstLeft, int dstRight, int clipL, int clipR, int repeatCenter, int repeatSize, int imageSize)
		{
			int viewSize = dstRight - dstLeft;

			if (clipL < dstLeft) clipL = dstLeft;
			if (clipR > dstRight) clipR = dstRight;
			// Setting -1 makes the shrink case clamp cutStart to 0, so the band is then cut from
			// the start of the image.
			if (repeatCenter > imageSize) repeatCenter = -1;

			part = new ImageRepeatSection[3];
			viewMiddleSize = 0;

			// With no repeat band the clipped span is copied one to one. The size is trimmed so it
			// does not read past the end of the image.
			if (repeatSize <= 0)
			{
				part[0].viewPos = clipL;
				part[0].imgPos = clipL - dstLeft;
				part[0].imgSize = clipR - clipL;
				if (part[0].imgPos + part[0].imgSize > imageSize) part[0].imgSize = imageSize - part[0].imgPos;
			}
			else if (viewSize == imageSize)
			{
				part[0].viewPos = clipL;
				part[0].imgPos = clipL - dstLeft;
				part[0].imgSize = clipR - clipL;
			}
			else if (viewSize < imageSize)
			{
				// In the shrink case a band of d pixels around repeatCenter is removed. For
				// example, with image 100, view 80 and center 50: d is 20, the cut runs from 40 to
				// 60, the lead shows image 0..40, and the trail shows image 60..100 placed at
				// dstLeft+40.
				int d = imageSize - viewSize;

				int cutStart = repeatCenter - d / 2;
				if (cutStart < 0) cutStart = 0;

				int cutEnd = cutStart + d;
				if (cutEnd > imageSize)
				{
					cutEnd = imageSize;
					cutStart = cutEnd - d;
				}

				part[0].imgSize = cutStart;
				part[2].imgPos = cutEnd;
				part[2].imgSize = imageSize - cutEnd;

				part[0].viewPos = dstLeft;
				part[2].viewPos = dstLeft + part[0].imgSize;

				// The trailing part is trimmed to the clip when the clip starts inside it. It is
				// emptied when the clip ends before it.
				if (clipL >= part[2].viewPos)
				{
					part[2].imgPos += clipL - part[2].viewPos;
					part[2].imgSize = clipR - clipL;
					part[2].viewPos = clipL;
				}
				else if (clipR < part[2].viewPos)
				{
					part[2].imgPos = 0;
					part[2].imgSize = 0;
					part[2].viewPos = 0;
				}
			}
			else
			{
				// In the grow case, for example span 0..200, image 100, center 50 and band 20: the
				// lead is image 0..40, the band is image 40..60 at view 40, the trail is image
				// 60..100 at view 160, and viewMiddleSize is 120.
				part[0].viewPos = dstLeft;
				part[0].imgSize = repeatCenter - repeatSize / 2;

				part[1].imgPos = part[0].imgSize;
				part[1].imgSize = repeatSize;
				part[1].viewPos = dstLeft + part[1].imgPos;

				part[2].imgPos = part[1].imgPos + part[1].imgSize;
				part[2].imgSize = imageSize - part[2].imgPos;
				part[2].viewPos = dstRight - part[2].imgSize;

				viewMiddleSize = dstRight - dstLeft - part[2].imgSize - part[0].imgSize;
			}
		}

		public void ViewOffset(int offset)
		{
			// Only sections that have content are moved, so empty sections keep position 0.
			if (part[0].imgSize > 0) part[0].viewPos += offset;
			if (part[1].imgSize > 0) part[1].viewPos += offset;
			if (part[2].imgSize > 0) part[2].viewPos += offset;
		}

		public static void Draw(IImagePrimitives draw, ref ImageRepeatMask maskY, ref ImageRepeatMask maskX)
		{
			ImageRepeatSection sectionX1 = maskX.part[0];
			ImageRepeatSection sectionX2 = maskX.part[1];
			ImageRepeatSection sectionX3 = maskX.part[2];

			ImageRepeatSection sectionY1 = maskY.part[0];
			ImageRepeatSection sectionY2 = maskY.part[1];
			ImageRepeatSection sectionY3 = maskY.part[2];

			if (sectionY1.imgSize > 0)
			{
				if (sectionX1.imgSize > 0)
					draw.Copy(sectionX1.viewPos, sectionY1.viewPos,
						new Rectangle(sectionX1.imgPos, sectionY1.imgPos, sectionX1.imgSize, sectionY1.imgSize));
				if (sectionX2.imgSize > 0)
					RepeatX(draw, sectionX2.viewPos, sectionY1.viewPos,
						new Rectangle(sectionX2.imgPos, sectionY1.imgPos, sectionX2.imgSize, sectionY1.imgSize),
						maskX.viewMiddleSize);
				if (sectionX3.imgSize > 0)
					draw.Copy(sectionX3.viewPos, sectionY1.viewPos,
						new Rectangle(sectionX3.imgPos, sectionY1.imgPos, sectionX3.imgSize, sectionY1.imgSize));
			}

			// The middle row depends on viewMiddleSize, not on a section size, so only a Y mask
			// built by the grow case draws this row.
			if (maskY.viewMiddleSize > 0)
			{
				if (sectionX1.imgSize > 0)
					RepeatY(draw, sectionX1.viewPos, sectionY2.viewPos,
						new Rectangle(sectionX1.imgPos, sectionY2.imgPos, sectionX1.imgSize, sectionY2.imgSize),
						maskY.viewMiddleSize);
				if (sectionX2.imgSize > 0)
					draw.Fill(new Rectangle(sectionX2.viewPos, sectionY2.viewPos, maskX.viewMiddleSize, maskY.viewMiddleSize),
						sectionX2.imgPos, sectionY2.imgPos);
				if (sectionX3.imgSize > 0)
					RepeatY(draw, sectionX3.viewPos, sectionY2.viewPos,
						new Rectangle(sectionX3.imgPos, sectionY2.imgPos, sectionX3.imgSize, sectionY2.imgSize),
						maskY.viewMiddleSize);
			}

			if (sectionY3.imgSize > 0)
			{
				if (sectionX1.imgSize > 0)
					draw.Copy(sectionX1.viewPos, sectionY3.viewPos,
						new Rectangle(sectionX1.imgPos, sectionY3.imgPos, sectionX1.imgSize, sectionY3.imgSize));
				if (sectionX2.imgSize > 0)
					RepeatX(draw, sectionX2.viewPos, sectionY3.viewPos,
						new Rectangle(sectionX2.imgPos, sectionY3.imgPos, sectionX2.imgSize, sectionY3.imgSize),
						maskX.viewMiddleSize);
				if (sectionX3.imgSize > 0)
					draw.Copy(sectionX3.viewPos, sectionY3.viewPos,
						new Rectangle(sectionX3.imgPos, sectionY3.imgPos, sectionX3.imgSize, sectionY3.imgSize));
			}
		}

		/// <summary>
		/// Tiles r across viewMiddleSize, moving by the full tile width each time and narrowing the
		/// last copy. For example, 50 pixels with a tile of 20 gives copies 20, 20 and 10 pixels
		/// wide.
		/// </summary>
		static void RepeatX(IImagePrimitives draw, int dstX, int dstY, Rectangle r, int viewMiddleSize)
		{
			int w = viewMiddleSize;
			int x = dstX;
			int copyWidth = r.Width;
			int tileWidth = copyWidth;

			r.Width = copyWidth;
			while (w > 0)
			{
				draw.Copy(x, dstY, r);
				w -= tileWidth;
				x += tileWidth;
				if (copyWidth > w)
				{
					copyWidth = w;
					r.Width = copyWidth;
				}
			}
		}

		/// <summary>
		/// Works like RepeatX but down the Y axis, with the last tile's height cut to whatever
		/// space is left.
		/// </summary>
		static void RepeatY(IImagePrimitives draw, int dstX, int dstY, Rectangle r, int viewMiddleSize)
		{
			int h = viewMiddleSize;
			int y = dstY;
			int copyHeight = r.Height;
			int tileHeight = copyHeight;

			r.Height = copyHeight;
			while (h > 0)
			{
				draw.Copy(dstX, y, r);
				h -= tileHeight;
				y += tileHeight;
				if (copyHeight > h)
				{
					copyHeight = h;
					r.Height = copyHeight;
				}
			}
		}
	}
}
