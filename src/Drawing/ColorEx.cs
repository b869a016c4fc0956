using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Provides <see cref="Color"/> construction that .NET Compact Framework lacks.
	/// </summary>
	internal static class ColorEx
	{
		/// <summary>
		/// Creates a Color from the four 8-bit ARGB components.
		/// </summary>
		/// <param name="alpha">The alpha component (0 - 255).</param>
		/// <param name="red">The red component (0 - 255).</param>
		/// <param name="green">The green component (0 - 255).</param>
		/// <param name="blue">The blue component (0 - 255).</param>
		public static Color FromArgb(int alpha, int red, int green, int blue)
		{
			return Color.FromArgb(alpha << 24 | red << 16 | green << 8 | blue);
		}
	}
}
