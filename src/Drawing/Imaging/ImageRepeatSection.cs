namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// This structure describes image as number of overlapping repeating sections
	/// </summary>
	/// 
	internal struct ImageRepeatSection
	{
		/// <summary>
		/// Section position relative to the source image
		/// </summary>
		public int imgPos;
		/// <summary>
		/// Section size
		/// </summary>
		public int imgSize;
		/// <summary>
		/// Section position relative to the displaying surface
		/// </summary>
		public int viewPos;
	}
}
