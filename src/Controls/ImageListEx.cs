using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;

namespace Renvaren.Controls
{
	/// <summary>
	/// Image list component that keeps its images as they are, with their alpha channel.
	/// </summary>
	public class ImageListEx : Component
	{
		private ImageCollection m_images = new ImageCollection();

		/// <summary>
		/// Gets the images of the list.
		/// </summary>
		public ImageCollection Images
		{
			get { return m_images; }
		}

		/// <summary>
		/// The collection of the images of an <see cref="ImageListEx"/>.
		/// </summary>
		public class ImageCollection : List<Image>
		{
			/// <summary>
			/// Gets a value indicating whether the collection is read-only; it never is.
			/// </summary>
			public bool IsReadOnly
			{
				get { return false; }
			}
		}
	}
}
