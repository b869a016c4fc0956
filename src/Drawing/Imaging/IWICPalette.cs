/*
 * Declares a WIC palette in vtable order; only HasAlpha declares its parameter, marshalling the
 * native BOOL to a bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000040-a8f2-4877-ba0a-fd2b6645fb94")]
	interface IWICPalette
	{
		int InitializePredefined();
		int InitializeCustom();
		int InitializeFromBitmap();
		int InitializeFromPalette();
		int GetType();
		int GetColorCount();
		int GetColors();
		int IsBlackWhite();
		int IsGrayscale();
		int HasAlpha([MarshalAs(UnmanagedType.Bool)]out bool pfHasAlpha);
	}
}
