using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// A Bitmap that a control draws into before it shows it, kept by <see cref="BackBufferManager"/>.
	/// </summary>
	public class BackBuffer : BackBufferBase<Bitmap>
	{
		/// <summary>
		/// Makes the Bitmap of a size.
		/// </summary>
		/// <param name="size">The size.</param>
		protected override Bitmap CreateImage(Size size)
		{
			return new Bitmap(size.Width, size.Height);
		}

		/// <summary>
		/// Gets the size of the Bitmap.
		/// </summary>
		/// <param name="image">The Bitmap.</param>
		protected override Size GetSize(Bitmap image)
		{
			return new Size(image.Width, image.Height);
		}

		/// <summary>
		/// Makes the Graphics that draws into the Bitmap.
		/// </summary>
		/// <param name="image">The Bitmap.</param>
		protected override Graphics CreateGraphics(Bitmap image)
		{
			return Graphics.FromImage(image);
		}
	}
}
