/*
 * Draws onto a white 240x160 bitmap a gradient band, a filled circle, a rounded rectangle and
 * wrapped, centred text, then saves it to the path given as the only argument as PNG. It then maps
 * that file under a key in an ImageManager and loads it back to print its size.
 */
using System;
using System.Drawing;
using Renvaren.Drawing;
using Renvaren.ImageManager;

namespace Renvaren.Example
{
	/// <summary>
	/// Draws a few shapes and a text with Renvaren, saves them as PNG and loads the file back through an ImageManager.
	/// </summary>
	static class Program
	{
		static int Main(string[] args)
		{
			// Any count other than exactly one argument prints the usage and returns 1 before
			// anything is drawn.
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: Renvaren.Example <output.png>");
				return 1;
			}
			string path = args[0];

			using (Bitmap bmp = new Bitmap(240, 160))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
				{
					gr.Clear(Color.White);
					GraphicsEx.DrawGradient(gr, new GradientColor(Color.SteelBlue, FillDirection.Vertical), new Rectangle(0, 0, 240, 40));
					CircleDraw.FillCircle(gr, new Point(50, 90), 30, Color.OrangeRed, Rectangle.Empty);
					using (Brush brush = new SolidBrush(Color.SeaGreen))
					{
						GraphicsEx.FillRoundedRectangle(gr, brush, new Rectangle(100, 60, 120, 60), 12, RoundedCornerStyles.All);
					}
					using (Font font = new Font(FontFamily.GenericSansSerif, 10f))
					{
						GraphicsEx.DrawAlignedString(gr, "Renvaren draws this text centred and wrapped", font, Brushes.Black,
							new Rectangle(10, 125, 220, 35), Alignment.MiddleCenter, DrawStringOptions.None);
					}
				}
				// The save is outside the Graphics block, so all drawing is finished before the
				// bitmap is written.
				BitmapEx.SaveEx(bmp, path, ImageFormatEx.Png);
			}

			using (ImageManager.ImageManager images = new ImageManager.ImageManager())
			{
				images.AddImageFileMapping("example", images.CurrentDpi, path);
				Bitmap loaded = images.GetImage("example");
				Console.WriteLine("Loaded {0}: {1}x{2}", path, loaded.Width, loaded.Height);
			}
			return 0;
		}
	}
}
