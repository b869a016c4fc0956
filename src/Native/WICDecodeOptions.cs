namespace Renvaren.Drawing.Imaging
{
	internal enum WICDecodeOptions
	{
		// Cache metadata when needed.
		WICDecodeMetadataCacheOnDemand = 0x00000000,
	}
}
