namespace Renvaren.Drawing.Imaging
{
	enum WICBitmapInterpolationMode
	{
		// Nearest neighbor interpolation.
		WICBitmapInterpolationModeNearestNeighbor,

		// Bi-linear interpolation. High quality/performance ratio.
		WICBitmapInterpolationModeLinear,

		// Bi-cubic interpolation. Best quality.
		WICBitmapInterpolationModeCubic,
		
		// High quality interpolation closely matching analytic downsampling
		// algorithms such as nearest neighbor interpolation. Best for
		// downsampling images down by more than half. Preserves smoothed
		// edges and image detail.
		WICBitmapInterpolationModeFant
	}
}
