/*
 * Declares rectangle copies and fills that take either an image position or a solid colour.
 */
using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	interface IImagePrimitives
	{
		void Copy(int dstX, int dstY, Rectangle srcRect);
		void Copy(Rectangle destRect, Rectangle srcRect);

		void Fill(Rectangle r, int imgX, int imgY);
		void Fill(Rectangle r, Color col);
	}
}
