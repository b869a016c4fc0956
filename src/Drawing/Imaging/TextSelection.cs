/*
 * Finds selectedText inside text using culture-invariant comparison and records its start and
 * length, along with the brushes for drawing it. StartIndex stays -1 and Length stays 0 when
 * either string is null or empty or there is no match.
 */
using System;

using System.Drawing;
using System.Globalization;

namespace Renvaren.Drawing.Imaging
{
	internal struct TextSelection
	{
		public Brush ForeBrush;
		public Brush BackBrush;

		public int Length;
		public int StartIndex;

		public static TextSelection Empty = new TextSelection(null);

		/// <summary>
		/// The brush argument is ignored, so Empty carries no brushes and no match.
		/// </summary>
		public TextSelection(Brush selectedBrush)
		{
			this.ForeBrush = null;
			this.BackBrush = null;
			this.Length = 0;
			this.StartIndex = -1;
		}

		public TextSelection(String text, String selectedText, CompareOptions compareOptions, Brush selectedBrush, Brush selectedBackBrush)
		{
			this.StartIndex = -1;
			this.Length = 0;

			this.ForeBrush = selectedBrush;
			this.BackBrush = selectedBackBrush;

			if (!String.IsNullOrEmpty(selectedText) && (!String.IsNullOrEmpty(text)))
			{
				this.StartIndex = CultureInfo.InvariantCulture.CompareInfo.IndexOf(text, selectedText, compareOptions);
				if (this.StartIndex >= 0)
					this.Length = selectedText.Length;
			}
		}
	}
}
