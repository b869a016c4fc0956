/*
 * Declares one operation that draws a line of text with a brush inside a box, given an index.
 */
using System.Drawing;

namespace Renvaren.Drawing.Imaging
{
	interface IDrawText
	{
		void DrawText(Brush brush, string line, int x, int y, int width, int height, int textIndex);
	}
}
