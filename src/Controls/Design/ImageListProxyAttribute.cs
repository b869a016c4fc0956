using System;

namespace Renvaren.Controls.Design
{
	/// <summary>
	/// ImageListProxyAttribute class, attribute for ImageList proxy support in designer and serialization
	/// </summary>
	public class ImageListProxyAttribute : Attribute
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public ImageListProxyAttribute()
		{
		}
	}
}
