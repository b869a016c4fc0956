namespace Renvaren.Drawing.Imaging
{
	enum WICBitmapEncoderCacheOption
	{
		// Cache entire image into memory.
		WICBitmapEncoderCacheInMemory,

		// Save temporary data into a file.
		WICBitmapEncoderCacheTempFile,

		// Does not apply any caching scheme.
		WICBitmapEncoderNoCache,
	}
}
