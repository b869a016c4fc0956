namespace Renvaren.Drawing.Imaging
{
	enum WICBitmapDitherType
	{
		// A solid color algorithm that is lossy.
		WICBitmapDitherTypeNone = 0x00000000,

		// A solid color algorithm that is lossy.
		WICBitmapDitherTypeSolid = 0x00000000,

		// A 4x4 ordered dither algorithm that is lossy.
		WICBitmapDitherTypeOrdered4x4 = 0x00000001,

		// An 8x8 ordered dither algorithm that is lossy.
		WICBitmapDitherTypeOrdered8x8 = 0x00000002,

		// A 16x16 ordered dither algorithm that is lossy.
		WICBitmapDitherTypeOrdered16x16 = 0x00000003,

		// A 4x4 spiral dither algorithm that is lossy.
		WICBitmapDitherTypeSpiral4x4 = 0x00000004,
		
		// An 8x8 spiral dither algorithm that is lossy.
		WICBitmapDitherTypeSpiral8x8 = 0x00000005,
		
		// A 4x4 dual spiral dither algorithm that is lossy.
		WICBitmapDitherTypeDualSpiral4x4 = 0x00000006,
		
		// An 8x8 dual spiral dither algorithm that is lossy.
		WICBitmapDitherTypeDualSpiral8x8 = 0x00000007,
		
		// An error diffusion dither algorithm that uses an ordered serpentine pattern and is lossy.
		WICBitmapDitherTypeErrorDiffusion = 0x00000008,
		
	
	}
}
