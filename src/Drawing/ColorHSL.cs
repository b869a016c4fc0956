using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Color class represented by HSL.
	/// </summary>
	public struct ColorHSL
	{
		/// <summary>
		/// Hue is stored unbounded. Saturation and lightness are kept in [0,1] by the constructor
		/// and setters. Hue values produced from a Color lie in (0,1], not degrees.
		/// </summary>
		private double m_h;
		private double m_s;
		private double m_l;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="hue">Hue component of a color.</param>
		/// <param name="saturation">Saturation component of a color.</param>
		/// <param name="lightness">Lightness component of a color.</param>
		public ColorHSL(double hue, double saturation, double lightness)
		{
			// Only saturation and lightness are range-checked. A NaN passes these checks because
			// both comparisons are false.
			if (lightness < 0 || lightness > 1)
				throw new ArgumentException("Property Lightness must be in interval<0,1>");
			if (saturation < 0 || saturation > 1)
				throw new ArgumentException("Property Saturation must be in interval<0,1>");

			m_h = hue;
			m_s = saturation;
			m_l = lightness;
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="color">Color that we want to transform to HSL color class.</param>
		public ColorHSL(Color color)
		{
			// Channels are scaled to [0,1]. Alpha is not read, so transparency is lost in the
			// conversion.
			double r = (double)color.R / (double)255;
			double g = (double)color.G / (double)255;
			double b = (double)color.B / (double)255;

			double cmax, cmin;

			cmax = (r > g ? (r > b ? r : b) : (g > b ? g : b));
			cmin = (r < g ? (r < b ? r : b) : (g < b ? g : b));

			// R=G=B => h=0°,s=0%
			if (cmax == cmin)
			{
				// For a grey, lightness is the shared channel value. For example, (128,128,128)
				// gives l ≈ 0.502 with hue and saturation 0.
				m_h = m_s = (double)0;
				m_l = cmax;
			}
			else
			{
				// Cmax-Cmin
				double cmaxCmin = cmax - cmin;
				// Cmax+Cmin
				double cmaxplCmin = cmax + cmin;
				// l:=(Cmax+Cmin)/2;
				m_l = cmaxplCmin / 2;
				// s:=Cmax-Cmin
				m_s = cmaxCmin; 

				// if l<=0.5 then s:=s/(Cmax+Cmin)

				if (m_s > 0)
				{
					// The divisor depends on which half lightness lies in. Red (255,0,0): sum 1, l
					// = 0.5, s = 1/1 = 1. For (255,128,128): sum ≈ 1.502, l ≈ 0.751, s ≈
					// 0.498/(2-1.502) = 1.
					m_s /= (m_l <= 0.5 ? (cmaxplCmin) : 2 - (cmaxplCmin));
				}
				else
				{
					m_h = m_s = m_l = (double)0;
					return;
				}

				// if R:=Cmax);
				if (r == cmax)
					m_h = (g == cmin ? 5 + (cmax - b) / cmaxCmin : 1 - (cmax - g) / cmaxCmin);
				else
				{
					// if G:=Cmax
					if (g == cmax)
						m_h = (b == cmin ? 1 + (cmax - r) / cmaxCmin : 3 - (cmax - b) / cmaxCmin);
					else
						// if B:=Cmax then h:=4+(Cmax-R)/(Cmax-Cmin)
						m_h = (r == cmin ? 3 + (cmax - g) / cmaxCmin : 5 - (cmax - r) / cmaxCmin);
				}
				// h:=h/6
				m_h /= 6;
			}
		}

		/// <summary>
		/// Hue component of a color.
		/// </summary>
		public double Hue
		{
			set
			{
				// There is no range check on hue. ToColor multiplies it by 6 and uses the integer
				// part modulo 6, so only hue in [0,1] maps to a sextant as expected.
				m_h = value;
			}
			get
			{
				return m_h;
			}
		}

		/// <summary>
		/// Saturation component of a color.
		/// </summary>
		public double Saturation
		{
			set
			{
				if (value < 0 || value > 1)
					throw new ArgumentException("Property Saturation must be in interval<0,1>");
				m_s = value;
			}
			get
			{
				return m_s;
			}
		}

		/// <summary>
		/// Lightness component of a color.
		/// </summary>
		public double Lightness
		{
			set
			{
				if (value < 0 || value > 1)
					throw new ArgumentException("Property Lightness must be in interval<0,1>");
				m_l = value;
			}
			get
			{
				return m_l;
			}
		}

		/// <summary>
		/// Transforms ColorHSL into Color.
		/// </summary>
		/// <returns>Returns color info like a Color type.</returns>
		public Color ToColor()
		{
			return ToColor(m_h, m_s, m_l);
		}

		/// <summary>
		/// Transforms ColorHSL into Color.
		/// </summary>
		/// <param name="hue">Hue component of a color.</param>
		/// <param name="saturation">Saturation component of a color.</param>
		/// <param name="lightness">Lightness component of a color.</param>
		/// <returns>Returns color based on parameters</returns>
		public static Color ToColor(double hue, double saturation, double lightness)
		{
			double m2;
			// compute m2
			m2 = lightness <= 0.5 ? lightness * (1 + saturation) : lightness + saturation - lightness * saturation;

			// With lightness and saturation in [0,1], m2 is 0 only when lightness is 0. That case
			// skips the switch and returns black at the end.
			if (m2 > 0)
			{
				double m1, fd;
				m1 = lightness + lightness - m2;
				// Since fd = (m2-m1)/m2, v works out to (m2-m1)*fract. Across a sextant, v1 rises
				// from m1 to m2 and v2 falls from m2 to m1.
				fd = (m2 - m1) / m2;

				hue *= 6;

				// The cast truncates toward zero. Hue 1.0 gives sextant 6, which % 6 folds back to
				// 0, so red from the Color constructor maps to the red case.
				int sextant = (int)hue;

				double fract = hue - sextant;
				double v = m2 * fd * fract;

				// compute v1-v6
				double v1 = m1 + v;
				double v2 = m2 - v;


				// Convert.ToByte rounds to the nearest value, ties to even, and throws
				// OverflowException if the product falls outside 0..255. Valid saturation and
				// lightness keep every product within that range.
				switch (sextant % 6)
				{
					case 0:
						return Color.FromArgb(Convert.ToByte(255.0 * m2),
							Convert.ToByte(255.0 * v1),
							Convert.ToByte(255.0 * m1));
					case 1:
						return Color.FromArgb(Convert.ToByte(255.0 * v2),
							Convert.ToByte(255.0 * m2),
							Convert.ToByte(255.0 * m1));
					case 2:
						return Color.FromArgb(Convert.ToByte(255.0 * m1),
							Convert.ToByte(255.0 * m2),
							Convert.ToByte(255.0 * v1));
					case 3:
						return Color.FromArgb(Convert.ToByte(255.0 * m1),
							Convert.ToByte(255.0 * v2),
							Convert.ToByte(255.0 * m2));
					case 4:
						return Color.FromArgb(Convert.ToByte(255.0 * v1),
							Convert.ToByte(255.0 * m1),
							Convert.ToByte(255.0 * m2));
					case 5:
						return Color.FromArgb(Convert.ToByte(255.0 * m2),
							Convert.ToByte(255.0 * m1),
							Convert.ToByte(255.0 * v2));
					default:
						break;
				}
			}
			// Reaching here with m2 > 0 means sextant % 6 was negative, which happens for negative
			// hue. Such input returns Color.Empty rather than a colour.
			return m2 > 0 ? Color.Empty : Color.FromArgb(0, 0, 0);
		}

		/// <summary>
		/// Transforms Color into ColorHSL
		/// </summary>
		/// <param name="color">Color that we want to transform</param>
		/// <returns>The same color representation in HSL.</returns>
		public static ColorHSL FormColor(Color color)
		{
			return new ColorHSL(color);
		}

		/// <summary>
		/// Equals operator.
		/// </summary>
		/// <param name="obj">Object to compare with.</param>
		/// <returns>Returns true if equals, else returns false.</returns>
		public override bool Equals(object obj)
		{
			if (obj is ColorHSL)
			{
				ColorHSL color = (ColorHSL)obj;
				// Equality is exact double comparison of the three components, not of the
				// resulting RGB.
				return this == color;
			}
			return false;
		}

		/// <summary>
		/// Gets hash code for a color.
		/// </summary>
		/// <returns>The hash code</returns>
		public override int GetHashCode()
		{
			// Equal structs have equal fields and so the same RGB and the same hash. Unequal
			// structs that round to the same RGB share a hash, which is allowed.
			return this.ToColor().ToArgb();
		}

		/// <summary>
		/// Equal operator overload.
		/// </summary>
		/// <param name="left">Parameter on the left side of operator.</param>
		/// <param name="right">Parameter on the right side of operator.</param>
		/// <returns>Returns true if equals, else false.</returns>
		public static bool operator ==(ColorHSL left, ColorHSL right)
		{
			// Doubles are compared exactly. Two values that differ only by rounding noise compare
			// unequal even if ToColor gives the same Color.
			return ((left.m_h == right.m_h) && (left.m_l == right.m_l) && (left.m_s == right.m_s));
		}

		/// <summary>
		/// Not equal operator overload.
		/// </summary>
		/// <param name="left">Parameter on the left side of operator.</param>
		/// <param name="right">Parameter on the right side of operator.</param>
		/// <returns>Returns true if not equals, else false.</returns>
		public static bool operator !=(ColorHSL left, ColorHSL right)
		{
			return !(left == right);
		}
	}
}
