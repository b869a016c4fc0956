using System;
using System.Drawing;

namespace Renvaren.Drawing
{
	/// <summary>Defines ColorHSV - HSV color representation.</summary>
	/// <remarks>Hue is stored in degrees 0-360.
	/// Saturation and Value are stored in interval 0-1. Value outside of this range will throw an ArgumentException.</remarks>
	public struct ColorHSV
	{
		/// <summary>
		/// Hue is in degrees. Saturation and value are in [0,1]. A colour built from black gets hue
		/// -1.
		/// </summary>
		private double m_h, m_s, m_v;

		public ColorHSV(double hue, double saturation, double value)
		{
			// Hue is not validated. ToColor treats hue of 360 or more as 0, and can return
			// Color.Empty for negative hue.
			if (saturation < 0 || saturation > 1) throw new ArgumentException("Property Saturation must be in interval<0,1>");
			if (value < 0 || value > 1) throw new ArgumentException("Property Value must be in interval<0,1>");
			m_h = hue;
			m_s = saturation;
			m_v = value;
		}
		public ColorHSV(Color color)
		{
			double min, max, delta;

			// Channels stay as 0..255 integers. Only value is normalised. Saturation is a ratio,
			// so the scale cancels out.
			int r = color.R;
			int g = color.G;
			int b = color.B;

			min = r < g ? r : g;
			min = min < b ? min : b;

			max = r > g ? r : g;
			max = max > b ? max : b;

			m_v = max / 255d;		// v

			delta = max - min;

			if (max > 0)
			{
				// delta and max are doubles, so this is real division. (255,128,0): max 255, min
				// 0, s = 1, v = 1.
				m_s = (delta / max);			// s
			}
			else
			{
				// r = g = b = 0			// s = 0, v is undefined
				m_s = 0d;
				// Black is marked with hue -1. ToColor ignores hue when saturation is 0, so black
				// still converts back to black. Note that FromColor(black) and new ColorHSV(0,0,0)
				// compare unequal because their hues differ.
				m_h = -1d;
				return;
			}

			if (delta == 0)
			{
				// r = g = b: a grey has no hue
				m_h = 0d;
				return;
			}

			// r >= max holds only when r equals max. Ties go to red first, then green.
			if (r >= max)                           // > is bogus, just keeps compilor happy
				m_h = (g - b) / delta;        // between yellow & magenta
			else if (g >= max)
				m_h = 2d + (b - r) / delta;  // between cyan & yellow
			else
				m_h = 4d + (r - g) / delta;  // between magenta & cyan

			// (255,128,0): (128-0)/255 ≈ 0.502, times 60 ≈ 30.1°.
			m_h *= 60d;                             // degrees

			// The red branch goes negative when b > g. (255,0,128): -128/255 ≈ -0.502, times 60 ≈
			// -30.1, plus 360 ≈ 329.9°.
			if (m_h < 0d)
				m_h += 360d;
		}

		///<summary>Hue color center (0-360)</summary>
		public double Hue
		{
			get { return m_h; }
			set { m_h = value; }
		}
		///<summary>Color Saturation (0-1)</summary>
		public double Saturation
		{
			get { return m_s; }
			set { if (value < 0 || value > 1) throw new ArgumentException("Property Saturation must be in interval<0,1>"); m_s = value; }
		}
		///<summary>Color intensivity</summary>
		public double Value
		{
			get { return m_v; }
			set { if (value < 0 || value > 1) throw new ArgumentException("Property Value must be in interval<0,1>"); m_v = value; }
		}

		///<summary>Convert this color when to Color</summary>
		public Color ToColor()
		{
			return ToColor(m_h, m_s, m_v);
		}
		///<summary>Convert color with specified values to Color</summary>
		public static Color ToColor(double hue, double saturation, double value)
		{
			// A zero or negative saturation yields a grey. The byte cast truncates, so value 0.5
			// gives 127, not 128.
			if (saturation <= 0)
				return Color.FromArgb((Byte)(value * 255d), (Byte)(value * 255d), (Byte)(value * 255d));
			value *= 255d;
			// Only hue of 360 or more is wrapped, always to 0. Hue 360 and hue 720 both map to
			// red's sextant.
			double hh = hue >= 360d ? 0d : hue / 60d;
			double p, q, t, f;
			long i;
			// i is the sextant, 0..5 for hue in [0,360), and f is the position inside it. Hue 30
			// gives hh 0.5, i 0, f 0.5.
			i = (long)hh;
			f = hh - i;

			// For hue 30, s 1, v 1: value 255, p 0, q 127.5, t 127.5. Case 0 then gives
			// (255,127,0) after truncation.
			p = value * (1 - saturation);
			q = value * (1 - saturation * f);
			t = value * (1 - saturation * (1 - f));
			// Sextants outside 0..5 return Color.Empty. This happens for hue at or below -60.
			if (i > 5 || i < 0) return Color.Empty;
			switch (i)
			{
				case 0:
					return Color.FromArgb((Byte)value, (Byte)t, (Byte)p);

				case 1:
					return Color.FromArgb((Byte)q, (Byte)value, (Byte)p);

				case 2:
					return Color.FromArgb((Byte)p, (Byte)value, (Byte)t);

				case 3:
					return Color.FromArgb((Byte)p, (Byte)q, (Byte)value);

				case 4:
					return Color.FromArgb((Byte)t, (Byte)p, (Byte)value);

				// Only i == 5 reaches the default, since the check above rejects every other
				// value.
				default:
					return Color.FromArgb((Byte)value, (Byte)p, (Byte)q);
			}
		}
		///<summary>Convert color to ColorHSV</summary>
		public static ColorHSV FromColor(Color color)
		{
			return new ColorHSV(color);
		}

		///<summary>Compare with other color</summary>
		public override bool Equals(object obj)
		{
			if (obj is ColorHSV)
			{
				ColorHSV hsv2 = (ColorHSV)obj;
				return (this == hsv2);
			}
			return false;
		}

		///<summary>Get hash code of this object</summary>
		public override int GetHashCode()
		{
			// Hash is taken from the RGB result, so components that differ but give the same
			// colour collide. Equality still compares the components.
			return ToColor().ToArgb();
		}
		///<summary>Test if to ColorHSV are equal</summary>
		public static bool operator ==(ColorHSV left, ColorHSV right)
		{
			return (left.m_h == right.m_h && left.m_s == right.m_s && left.m_v == right.m_v);
		}
		///<summary>Test if to ColorHSV are differ</summary>
		public static bool operator !=(ColorHSV left, ColorHSV right)
		{
			return (!(left == right));
		}
	}

}
