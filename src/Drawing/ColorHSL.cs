using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Color class represented by HSL.
	/// </summary>
	public struct ColorHSL
	{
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
			double r = (double)color.R / (double)255;
			double g = (double)color.G / (double)255;
			double b = (double)color.B / (double)255;

			double cmax, cmin;

			cmax = (r > g ? (r > b ? r : b) : (g > b ? g : b));
			cmin = (r < g ? (r < b ? r : b) : (g < b ? g : b));

			// R=G=B => h=0°,s=0%
			if (cmax == cmin)
			{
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
			double m_a;
			// compute m2
			m_a = lightness <= 0.5 ? lightness * (1 + saturation) : lightness + saturation - lightness * saturation;

			if (m_a > 0)
			{
				double m_f, m_fd;
				m_f = lightness + lightness - m_a;
				m_fd = (m_a - m_f) / m_a;

				hue *= 6;

				int sextant = (int)hue;

				double m_fract = hue - sextant;
				double m_v = m_a * m_fd * m_fract;

				// compute v1-v6
				double m_v1 = m_f + m_v;
				double m_v2 = m_a - m_v;


				switch (sextant % 6)
				{
					case 0:
						return Color.FromArgb((int)(Convert.ToByte(255.0 * m_a)),
							(int)Convert.ToByte(255.0 * m_v1),
							(int)(Convert.ToByte(255.0 * m_f)));
					case 1:
						return Color.FromArgb((int)Convert.ToByte(255.0 * m_v2),
							(int)Convert.ToByte(255.0 * m_a),
							(int)(Convert.ToByte(255.0 * m_f)));
					case 2:
						return Color.FromArgb((int)Convert.ToByte(255.0 * m_f),
							(int)Convert.ToByte(255.0 * m_a),
							(int)(Convert.ToByte(255.0 * m_v1)));
					case 3:
						return Color.FromArgb((int)Convert.ToByte(255.0 * m_f),
							(int)Convert.ToByte(255.0 * m_v2),
							(int)(Convert.ToByte(255.0 * m_a)));
					case 4:
						return Color.FromArgb((int)Convert.ToByte(255.0 * m_v1),
							(int)Convert.ToByte(255.0 * m_f),
							(int)(Convert.ToByte(255.0 * m_a)));
					case 5:
						return Color.FromArgb((int)Convert.ToByte(255.0 * m_a),
							(int)Convert.ToByte(255.0 * m_f),
							(int)(Convert.ToByte(255.0 * m_v2)));
					default:
						break;
				}
			}
			return m_a > 0 ? Color.Empty : Color.FromArgb(0, 0, 0);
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
