using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// An image that a control draws into before it shows it, with the Graphics that draws into it.
	/// </summary>
	/// <typeparam name="TImage">The type of the image.</typeparam>
	public abstract class BackBufferBase<TImage> : IDisposable where TImage : class, IDisposable
	{
		private TImage m_image;
		private Graphics m_graphics;
		private bool m_disposed;

		/// <summary>
		/// Gets the Graphics that draws into the back buffer, made large enough for the size.
		/// </summary>
		/// <param name="size">The size to draw.</param>
		/// <returns>The Graphics of the back buffer; a larger size than before makes the buffer again.</returns>
		public Graphics GetGraphics(Size size)
		{
			Size current = m_image != null ? GetSize(m_image) : Size.Empty;
			if (m_image == null || size.Width > current.Width || size.Height > current.Height)
			{
				ReleaseImage();
				m_image = CreateImage(new Size(Math.Max(size.Width, current.Width), Math.Max(size.Height, current.Height)));
				m_graphics = CreateGraphics(m_image);
			}
			return m_graphics;
		}

		/// <summary>
		/// If the Graphics device is the one that draws into this back buffer, returns the back buffer's image.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		public TImage GetImage(Graphics gr)
		{
			if (gr != null && gr == m_graphics)
				return m_image;
			return null;
		}

		/// <summary>
		/// Gets a value indicating whether the back buffer is disposed.
		/// </summary>
		public bool IsDisposed
		{
			get { return m_disposed; }
		}

		/// <summary>
		/// Releases the image and its Graphics.
		/// </summary>
		public void Dispose()
		{
			ReleaseImage();
			m_disposed = true;
		}

		/// <summary>
		/// Makes the image of a size.
		/// </summary>
		/// <param name="size">The size.</param>
		protected abstract TImage CreateImage(Size size);

		/// <summary>
		/// Gets the size of the image.
		/// </summary>
		/// <param name="image">The image.</param>
		protected abstract Size GetSize(TImage image);

		/// <summary>
		/// Makes the Graphics that draws into the image.
		/// </summary>
		/// <param name="image">The image.</param>
		protected abstract Graphics CreateGraphics(TImage image);

		private void ReleaseImage()
		{
			if (m_graphics != null)
			{
				m_graphics.Dispose();
				m_graphics = null;
			}
			if (m_image != null)
			{
				m_image.Dispose();
				m_image = null;
			}
		}
	}
}
