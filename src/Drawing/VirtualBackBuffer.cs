using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// A VirtualBitmap that a control draws into before it shows it, kept by <see cref="VirtualBackBufferManager"/>.
	/// </summary>
	public class VirtualBackBuffer : IDisposable
	{
		private VirtualBitmap m_image;
		private Graphics m_graphics;
		private bool m_disposed;

		/// <summary>
		/// Gets the Graphics that draws into the back buffer, made large enough for the size.
		/// </summary>
		/// <param name="size">The size to draw.</param>
		/// <returns>The Graphics of the back buffer; a larger size than before makes the buffer again.</returns>
		public Graphics GetGraphics(Size size)
		{
			if (m_image == null || size.Width > m_image.Width || size.Height > m_image.Height)
			{
				if (m_image != null)
					size = new Size(Math.Max(size.Width, m_image.Width), Math.Max(size.Height, m_image.Height));
				ReleaseImage();
				m_image = new VirtualBitmap(size.Width, size.Height);
				m_graphics = GraphicsEx.FromVirtualImage(m_image);
			}
			return m_graphics;
		}

		/// <summary>
		/// If the Graphics device is the one that draws into this back buffer, returns the back buffer's VirtualBitmap.
		/// </summary>
		/// <param name="gr">The Graphics device.</param>
		public VirtualBitmap GetImage(Graphics gr)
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
		/// Releases the VirtualBitmap and its Graphics.
		/// </summary>
		public void Dispose()
		{
			ReleaseImage();
			m_disposed = true;
		}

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
