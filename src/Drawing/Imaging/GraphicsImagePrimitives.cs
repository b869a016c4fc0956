using System.Drawing;
using System.Drawing.Imaging;

namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// Implements primitives for copy operations of an image to a Graphics device, honouring the image attributes
	/// </summary>
	internal struct GraphicsImagePrimitives : IImagePrimitives
	{
		private Graphics m_graphics;
		private Image m_image;
		private ImageAttributes m_imageAttr;

		public GraphicsImagePrimitives(Graphics gr, Image image, ImageAttributes imageAttr)
		{
			m_graphics = gr;
			m_image = image;
			m_imageAttr = imageAttr;
		}

		/// <summary>
		/// Draws the source rectangle at the same size, so pixels map one to one.
		/// </summary>
		public void Copy(int dstX, int dstY, Rectangle srcRect)
		{
			Copy(new Rectangle(dstX, dstY, srcRect.Width, srcRect.Height), srcRect);
		}

		public void Copy(Rectangle destRect, Rectangle srcRect)
		{
			// Source coordinates are in image pixels; the result is scaled to destRect and passed
			// through the image attributes.
			m_graphics.DrawImage(m_image, destRect, srcRect.X, srcRect.Y, srcRect.Width, srcRect.Height, GraphicsUnit.Pixel, m_imageAttr);
		}

		public void Fill(Rectangle r, int imgX, int imgY)
		{
			// the pixel's colour over the rectangle, drawn through the image attributes as the rest of the image is
			using (Bitmap fill = new Bitmap(r.Width, r.Height))
			{
				using (Graphics gr = Graphics.FromImage(fill))
				{
					// The image must be a Bitmap here, and (imgX, imgY) must lie inside it.
					gr.Clear(((Bitmap)m_image).GetPixel(imgX, imgY));
				}
				m_graphics.DrawImage(fill, r, 0, 0, r.Width, r.Height, GraphicsUnit.Pixel, m_imageAttr);
			}
		}

		public void Fill(Rectangle r, Color col)
		{
			using (Brush brush = new SolidBrush(col))
			{
				m_graphics.FillRectangle(brush, r);
			}
		}
	}
}
