namespace Renvaren.Drawing.Imaging
{
	internal struct WICRect
	{
		// Horizontal coordinate of the rectangle.
		public int X;
		// Vertical coordinate of the rectangle.
		public int Y;
		// Width of the rectangle.
		public int Width;
		// Height of the rectangle.
		public int Height;

		public WICRect(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}
}
