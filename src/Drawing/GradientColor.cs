using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Describes a linear gradient from a start colour through up to two middle colours to an end colour.
	/// </summary>
	public class GradientColor
	{
		private Color m_startColor;
		private Color m_endColor;
		private Color m_middleColor1 = Color.Transparent;
		private Color m_middleColor2 = Color.Transparent;
		private int m_middleColor1Offset;
		private int m_middleColor2Offset;
		private FillDirection m_fillDirection;

		/// <summary>
		/// Initializes a gradient with no middle colours.
		/// </summary>
		/// <param name="fillDirection">The fill direction.</param>
		public GradientColor(FillDirection fillDirection)
		{
			m_fillDirection = fillDirection;
		}

		/// <summary>
		/// Initializes the Vista-style gradient of a colour: a light upper half over the colour itself.
		/// </summary>
		/// <param name="color">The colour.</param>
		/// <param name="fillDirection">The fill direction.</param>
		public GradientColor(Color color, FillDirection fillDirection)
			: this(fillDirection)
		{
			ColorHSL hsl = new ColorHSL(color);
			m_startColor = Lighten(hsl, 0.6);
			m_middleColor1 = Lighten(hsl, 0.35);
			m_middleColor1Offset = 50;
			m_middleColor2 = color;
			m_middleColor2Offset = 50;
			m_endColor = Lighten(hsl, 0.2);
		}

		private static Color Lighten(ColorHSL hsl, double amount)
		{
			return ColorHSL.ToColor(hsl.Hue, hsl.Saturation, hsl.Lightness + (1 - hsl.Lightness) * amount);
		}

		/// <summary>
		/// Gets or sets the start colour.
		/// </summary>
		public Color StartColor
		{
			get { return m_startColor; }
			set { m_startColor = value; }
		}

		/// <summary>
		/// Gets or sets the end colour.
		/// </summary>
		public Color EndColor
		{
			get { return m_endColor; }
			set { m_endColor = value; }
		}

		/// <summary>
		/// Gets or sets the first middle colour; Color.Transparent when it isn't used.
		/// </summary>
		public Color MiddleColor1
		{
			get { return m_middleColor1; }
			set { m_middleColor1 = value; }
		}

		/// <summary>
		/// Gets or sets the second middle colour; Color.Transparent when it isn't used.
		/// </summary>
		public Color MiddleColor2
		{
			get { return m_middleColor2; }
			set { m_middleColor2 = value; }
		}

		/// <summary>
		/// Gets or sets the position of the first middle colour, in percent of the length.
		/// </summary>
		public int MiddleColor1Offset
		{
			get { return m_middleColor1Offset; }
			set { m_middleColor1Offset = value; }
		}

		/// <summary>
		/// Gets or sets the position of the second middle colour, in percent of the length.
		/// </summary>
		public int MiddleColor2Offset
		{
			get { return m_middleColor2Offset; }
			set { m_middleColor2Offset = value; }
		}

		/// <summary>
		/// Gets or sets the fill direction.
		/// </summary>
		public FillDirection FillDirection
		{
			get { return m_fillDirection; }
			set { m_fillDirection = value; }
		}
	}
}
