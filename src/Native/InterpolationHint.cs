namespace Renvaren.Drawing.Imaging
{
	internal enum InterpolationHint
	{
		// Default mode of operation.
		Default,

		// Performs the least complex operation that ensures that every destination pixel is sourced from a source pixel.
		NearestNeighbor,

		// Applies a linear filter to produce a smooth continuous-tone appearance.
		Bilinear,

		// Averages all source pixels that fall into the destination pixel.
		Averaging,

		// Applies a cubic filter to produce a smooth continuous-tone appearance.
		Bicubic,
	}
}
