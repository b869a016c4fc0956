/*
 * Checks once, when the type initializes, whether the native drawing library can be loaded, and
 * declares its entry points for drawing and blending 16-bit bitmaps. A load is tried only on
 * Windows CE; on other platforms, or when the load returns a null handle, HasNative stays false.
 * The imported functions are bound on their first call, so HasNative tells a caller beforehand
 * whether those calls can succeed.
 */
using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	internal static class NativeHelper
	{
		/// <summary>
		/// Written only by the static constructor; it defaults to false.
		/// </summary>
		private static bool m_hasNative;

		[DllImport("coredll.dll", EntryPoint = "LoadLibrary", CharSet = CharSet.Unicode, SetLastError = true)]
		private static extern IntPtr LoadLibrary(string lpLibFileName);

		/// <summary>
		/// Strides and scan pointers describe the memory of locked bitmaps; the ref RECT and ref
		/// POINT arguments are passed as pointers to the native structures.
		/// </summary>
		[DllImport("Renvaren.Core.Native.dll", EntryPoint = "DrawAlphaBitmap16", CharSet = CharSet.Unicode)]
		public static extern void DrawAlphaBitmap16(int dstImageStride, int srcImageStride, int dstImageHeight, IntPtr dstScan0, IntPtr srcScan0, ref RECT dstRect, ref RECT srcRect, bool bColorKey, uint uColorKey);

		[DllImport("Renvaren.Core.Native.dll", EntryPoint = "BlendBitmap16", CharSet = CharSet.Unicode)]
		public static extern void BlendBitmap16(int dstImageStride, int srcImageStride, IntPtr dstScan0, IntPtr srcScan0, ref RECT dstRect, ref RECT srcRect, int opacity);

		[DllImport("Renvaren.Core.Native.dll", EntryPoint = "BlendVirtualBitmap16", CharSet = CharSet.Unicode)]
		public static extern void BlendVirtualBitmap16(int dstImageStride, int srcImageStride1, int srcImageStride2, IntPtr dstScan, IntPtr srcScan1, IntPtr srcScan2, ref RECT dstRect, ref POINT srcPos1, ref POINT srcPos2, int opacity);

		[DllImport("Renvaren.Core.Native.dll", EntryPoint = "BlendBitmap16Unstretched", CharSet = CharSet.Unicode)]
		public static extern void BlendBitmap16Unstretched(int dstImageStride, int srcImageStride, int srcWidth, int srcHeight, IntPtr dstScan0, IntPtr srcScan0, int dstX, int dstY, ref RECT srcRect, VirtualBitmap.BlendMirroring blendMirror);

		static NativeHelper()
		{
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
			{
				// The handle is never stored or freed, so the library stays loaded for the life of
				// the process; it is used only for the null check.
				IntPtr library = LoadLibrary("Renvaren.Core.Native.dll");
				if (library != IntPtr.Zero)
					m_hasNative = true;
			}
		}

		public static bool HasNative
		{
			get { return m_hasNative; }
		}
	}
}
