using System;
using System.Collections.Generic;

namespace Renvaren.Drawing
{
	/// <summary>
	/// One row of a rasterised circle, counted from the centre.
	/// </summary>
	internal struct c_line
	{
		/// <summary>
		/// The outermost column of the circle on the row.
		/// </summary>
		public int x;
		/// <summary>
		/// How many columns, from x inwards, the 1-pixel outline covers on the row.
		/// </summary>
		public int size;
		/// <summary>
		/// The last column fully inside the circle on the row (anti-aliased drawing).
		/// </summary>
		public int xa;
		/// <summary>
		/// The coverage (0 - 255) of the column just outside xa.
		/// </summary>
		public int alpha;
	}

	/// <summary>
	/// Rasterises a circle of a radius into rows, for the row by row drawing of CircleDraw.
	/// </summary>
	internal class CircleDrawCalculator
	{
		private static Dictionary<int, CircleDrawCalculator> m_helpers = new Dictionary<int, CircleDrawCalculator>();
		private static CircleDrawCalculator m_empty = new CircleDrawCalculator(0);

		private int m_r;
		private int m_rSqrt2;
		private c_line[] m_p;

		/// <summary>
		/// Calculates the rows of the circle.
		/// </summary>
		/// <param name="R">The radius in pixels.</param>
		public CircleDrawCalculator(int R)
		{
			m_r = Math.Max(R, 0);
			m_rSqrt2 = (int)(m_r / Math.Sqrt(2));
			m_p = new c_line[m_r + 1];

			// a pixel belongs to the disc when its centre lies within R + 0.5 of the centre pixel's
			double outer = (m_r + 0.5) * (m_r + 0.5);
			for (int y = 0; y <= m_r; y++)
			{
				m_p[y].x = (int)Math.Sqrt(outer - y * y);

				// the anti-aliased edge runs at R from the centre pixel's centre
				double edge = Math.Sqrt((double)m_r * m_r - y * y) - 0.5;
				int xa = (int)Math.Floor(edge);
				m_p[y].xa = xa;
				m_p[y].alpha = (int)Math.Round((edge - xa) * 255);
			}

			// the outline covers the columns that the row further out leaves uncovered
			for (int y = 0; y < m_r; y++)
				m_p[y].size = Math.Max(m_p[y].x - m_p[y + 1].x, 1);
			m_p[m_r].size = m_p[m_r].x + 1;
		}

		/// <summary>
		/// Gets the calculator shared for a radius.
		/// </summary>
		/// <param name="R">The radius in pixels.</param>
		public static CircleDrawCalculator GetHelper(int R)
		{
			lock (m_helpers)
			{
				CircleDrawCalculator helper;
				if (!m_helpers.TryGetValue(R, out helper))
				{
					helper = new CircleDrawCalculator(R);
					m_helpers.Add(R, helper);
				}
				return helper;
			}
		}

		/// <summary>
		/// The circle of no radius: a ring's missing inner circle.
		/// </summary>
		public static CircleDrawCalculator Empty
		{
			get { return m_empty; }
		}

		/// <summary>
		/// Gets whether the circle has no radius.
		/// </summary>
		public bool IsEmpty
		{
			get { return m_r == 0; }
		}

		/// <summary>
		/// Gets the radius.
		/// </summary>
		public int R
		{
			get { return m_r; }
		}

		/// <summary>
		/// Gets the last row of the first octant, R / sqrt(2).
		/// </summary>
		public int R_Sqrt2
		{
			get { return m_rSqrt2; }
		}

		/// <summary>
		/// Gets the rows 0 to R, counted from the centre.
		/// </summary>
		public c_line[] P
		{
			get { return m_p; }
		}
	}
}
