using System.Collections;

namespace Renvaren.Drawing.Imaging
{
	///   	<remarks>
	///			Keeps the wrapping of the recently wrapped texts, by text.
	///    	</remarks>
	internal static class WrapTextCache
	{
		/// <summary>
		/// The most texts kept, and the most wraps kept for one text.
		/// </summary>
		public const int CacheCapacity = 64;

		private static Hashtable m_cache = new Hashtable(CacheCapacity);

		/// <summary>
		/// The lists of wrap data, by the key of their text.
		/// </summary>
		public static Hashtable Cache
		{
			get { return m_cache; }
		}

		/// <summary>
		/// Gets the cache key of a text. The wraps kept under a key are told apart only by length, width,
		/// font and direction, so the key is the text itself: no other text can share it.
		/// </summary>
		/// <param name="text">The text.</param>
		public static object GetHashKey(string text)
		{
			// Hashtable compares keys with Equals, so equal strings find the same entry even when
			// they are different instances.
			return text;
		}
	}
}
