using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// A VirtualBitmap that a control draws into before it shows it, kept by <see cref="VirtualBackBufferManager"/>.
	/// </summary>
	public class VirtualBackBuffer : BackBufferBase<VirtualBitmap>
	{
		/// <summary>
		/// Makes the VirtualBitmap of a size, in the screen's format.
		/// </summary>
		/// <param name="size">The size.</param>
		protected override VirtualBitmap CreateImage(Size size)
		{
			return new VirtualBitmap(size.Width, size.Height);
		}

		/// <summary>
		/// Gets the size of the VirtualBitmap.
		/// </summary>
		/// <param name="image">The VirtualBitmap.</param>
		protected override Size GetSize(VirtualBitmap image)
		{
			return new Size(image.Width, image.Height);
		}

		/// <summary>
		/// Makes the Graphics that draws into the VirtualBitmap, over its memory device context.
		/// </summary>
		/// <param name="image">The VirtualBitmap.</param>
		protected override Graphics CreateGraphics(VirtualBitmap image)
		{
			return GraphicsEx.FromVirtualImage(image);
		}
	}
}
