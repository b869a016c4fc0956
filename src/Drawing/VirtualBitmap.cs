/*
 * Wraps a native GDI bitmap whose pixel memory is directly addressable, so code can draw into it
 * through a device context and also blend colors or other bitmaps into its pixels with pointer
 * loops. The constructor fills a BITMAPINFO from the pixel format and hands it to an allocator
 * chosen once in the static constructor. Normally that is CreateDIBSection; on Windows CE before
 * major version 6 it is memory from VirtualMemoryManager plus CreateBitmapFromPointer. Each GDI
 * call goes through a wrapper that picks the coredll.dll or desktop export from the platform.
 * GetHdc creates the device context lazily and keeps it, with the bitmap selected, until Dispose,
 * which restores and deletes it before freeing the bitmap.
 */
namespace Renvaren.Drawing {
    using System;
    using System.Drawing;
    using System.Drawing.Imaging;
    using System.Runtime.InteropServices;
    using Renvaren.Drawing.Imaging;

    /// <summary>
    /// Owns the bitmap handle, its pixel memory and its cached DC; dispose it to release them
    /// deterministically.
    /// </summary>
    public class VirtualBitmap : IDisposable {
        /// <summary>
        /// GDI raster operation code for a plain copy of source pixels to the destination; both
        /// BitBlt and StretchBlt below are called with it.
        /// </summary>
        internal const int SRCCOPY = 0x00CC0020;

        /// <summary>
        /// Values for biCompression: BI_RGB for formats without explicit masks, BI_BITFIELDS when
        /// mask1 to mask3 give the channel bits; SetMask picks one.
        /// </summary>
        private const int BI_RGB = 0;
        private const int BI_BITFIELDS = 3;

        // 0 BI_RGB(!indexed) , 3 BI_BITFIELDS
        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFO {
            /// <summary>
            /// Sequential layout puts the three masks directly after the header, where GDI reads
            /// them when biCompression is BI_BITFIELDS; for BI_RGB they stay zero.
            /// </summary>
            public BITMAPINFOHEADER bmiHeader;
            public int mask1;
            public int mask2;
            public int mask3;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct BITMAPINFOHEADER {
            public int biSize;
            public int biWidth;
            public int biHeight;
            public short biPlanes;
            public short biBitCount;
            // 0 BI_RGB, 3 BI_BITFIELDS
            public int biCompression;
            // Size of image in bytes
            public int biSizeImage;
            // Resolution in pels-per-meter
            public int biXPelsPerMeter;
            public int biYPelsPerMeter;
            public int biClrUsed;
            public int biClrImportant;
        }

        /// <summary>
        /// Flags combined by bit: Both equals Horizontal plus Vertical, and the blend loops test
        /// each bit on its own to flip the source read order.
        /// </summary>
        public enum BlendMirroring : int {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Both = 3
        }

        /// <summary>
        /// Set once by Dispose(bool), so a second Dispose call, or the finalizer after an explicit
        /// Dispose, does nothing.
        /// </summary>
        private bool m_bDisposed;
        // Format of Bitmap
        private PixelFormat m_pixelFormat;

        private int m_width;
        private int m_height;
        /// <summary>
        /// Bytes per row, padded to a multiple of four bytes; Scan0 plus y times this value is the
        /// start of row y.
        /// </summary>
        private int m_stride;
        /// <summary>
        /// Start of the pixel memory, written by the allocator through its ref argument; rows run
        /// top-down.
        /// </summary>
        private IntPtr m_scan0;
        private IntPtr m_hBitmap;
        /// <summary>
        /// Memory DC created on the first GetHdc call and kept until Dispose; zero until then.
        /// </summary>
        private IntPtr m_hDC;
        /// <summary>
        /// Object that was selected in m_hDC before the bitmap; Dispose selects it back so the DC
        /// no longer holds the bitmap when both are freed.
        /// </summary>
        private IntPtr m_hOldObj;

        #region alloc/dealloc helpers
        /// <summary>
        /// Allocator contract: returns the bitmap handle or zero on failure, and writes the pixel
        /// pointer into bits.
        /// </summary>
        private delegate IntPtr AllocBmpDelegate(ref BITMAPINFO bi, int stride, ref IntPtr bits);
        private delegate bool FreeBmpDelegate(IntPtr hBitmap, IntPtr bits);

        /// <summary>
        /// Set once by the static constructor and shared by all instances, so allocation and
        /// release always use the matching pair.
        /// </summary>
        private static AllocBmpDelegate _AllocBmp;
        private static FreeBmpDelegate _FreeBmp;

        static VirtualBitmap() {
            // Picks the allocator pair once per process: Windows CE with a major version below 6
            // uses the VirtualMemoryManager path, every other platform uses CreateDIBSection.
            if ((System.Environment.OSVersion.Platform == PlatformID.WinCE) && (System.Environment.OSVersion.Version.Major < 6)) {
                // CF2 on Emulator or old Device 
                _AllocBmp = AllocBmpAtVirtualMem;
                _FreeBmp = FreeBmpVirtualMem;
            } else {
                _AllocBmp = AllocBmpAtProcessMem;
                _FreeBmp = FreeBmpProcessMem;
            }
        }

        /// <summary>
        /// Each GDI function is imported twice, from coredll.dll for Windows CE and from gdi32.dll
        /// or user32.dll for desktop Windows; the wrappers below choose between them.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateDIBSection", CharSet = CharSet.Unicode)]
        private extern static IntPtr CreateDIBSection_CE(IntPtr hdc,
            ref BITMAPINFO pbmi,
            uint iUsage, ref IntPtr ppvBits, IntPtr hSection, uint dwOffset);

        [DllImport("gdi32.dll", EntryPoint = "CreateDIBSection", CharSet = CharSet.Unicode)]
        private extern static IntPtr CreateDIBSection_DK(IntPtr hdc,
            ref BITMAPINFO pbmi,
            uint iUsage, ref IntPtr ppvBits, IntPtr hSection, uint dwOffset);

        /// <summary>
        /// Imported only from coredll.dll, and reached only through AllocBmpAtVirtualMem, which the
        /// static constructor selects only on Windows CE.
        /// </summary>
        [DllImport("coredll.dll", EntryPoint = "CreateBitmapFromPointer", CharSet = CharSet.Unicode)]
        private extern static IntPtr CreateBitmapFromPointer(ref BITMAPINFO pbmi, int iStride, IntPtr pvBits);

        [DllImport("coredll.dll", EntryPoint = "DeleteObject", CharSet = CharSet.Unicode)]
        private extern static bool DeleteObject_CE(IntPtr hObject);

        [DllImport("gdi32.dll", EntryPoint = "DeleteObject", CharSet = CharSet.Unicode)]
        private extern static bool DeleteObject_DK(IntPtr hObject);

        [DllImport("coredll.dll", EntryPoint = "CreateCompatibleDC", CharSet = CharSet.Unicode)]
        private extern static IntPtr CreateCompatibleDC_CE(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "CreateCompatibleDC", CharSet = CharSet.Unicode)]
        private extern static IntPtr CreateCompatibleDC_DK(IntPtr hdc);

        [DllImport("coredll.dll", EntryPoint = "DeleteDC", CharSet = CharSet.Unicode)]
        internal extern static bool DeleteDC_CE(IntPtr hdc);

        [DllImport("gdi32.dll", EntryPoint = "DeleteDC", CharSet = CharSet.Unicode)]
        internal extern static bool DeleteDC_DK(IntPtr hdc);

        [DllImport("coredll.dll", EntryPoint = "GetDC", CharSet = CharSet.Unicode)]
        private extern static IntPtr GetDC_CE(IntPtr hWnd);

        [DllImport("user32.dll", EntryPoint = "GetDC", CharSet = CharSet.Unicode)]
        private extern static IntPtr GetDC_DK(IntPtr hWnd);

        [DllImport("coredll.dll", EntryPoint = "ReleaseDC", CharSet = CharSet.Unicode)]
        private extern static int ReleaseDC_CE(IntPtr hWnd, IntPtr hDC);

        [DllImport("user32.dll", EntryPoint = "ReleaseDC", CharSet = CharSet.Unicode)]
        private extern static int ReleaseDC_DK(IntPtr hWnd, IntPtr hDC);

        [DllImport("coredll.dll", EntryPoint = "SelectObject", CharSet = CharSet.Unicode)]
        internal extern static IntPtr SelectObject_CE(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("gdi32.dll", EntryPoint = "SelectObject", CharSet = CharSet.Unicode)]
        internal extern static IntPtr SelectObject_DK(IntPtr hdc, IntPtr hgdiobj);

        [DllImport("coredll.dll", EntryPoint = "BitBlt", CharSet = CharSet.Unicode)]
        internal extern static bool BitBlt_CE(IntPtr hdcDest, int nXDest, int nYDest, int nWidth,
            int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        [DllImport("gdi32.dll", EntryPoint = "BitBlt", CharSet = CharSet.Unicode)]
        internal extern static bool BitBlt_DK(IntPtr hdcDest, int nXDest, int nYDest, int nWidth,
            int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop);

        [DllImport("coredll.dll", EntryPoint = "StretchBlt", CharSet = CharSet.Unicode)]
        internal extern static bool StretchBlt_CE(IntPtr hdcDest, int nXDest, int nYDest, int nWidthDest, int nHeightDest,
            IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, int dwRop);

        [DllImport("gdi32.dll", EntryPoint = "StretchBlt", CharSet = CharSet.Unicode)]
        internal extern static bool StretchBlt_DK(IntPtr hdcDest, int nXDest, int nYDest, int nWidthDest, int nHeightDest,
            IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, int dwRop);

        /// <summary>
        /// Each wrapper checks the platform on every call, routing Windows CE to the _CE import and
        /// all other platforms to the _DK import.
        /// </summary>
        private static IntPtr CreateDIBSection(IntPtr hdc, ref BITMAPINFO pbmi, uint iUsage, ref IntPtr ppvBits, IntPtr hSection, uint dwOffset) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return CreateDIBSection_CE(hdc, ref pbmi, iUsage, ref ppvBits, hSection, dwOffset);
            else
                return CreateDIBSection_DK(hdc, ref pbmi, iUsage, ref ppvBits, hSection, dwOffset);
        }

        private static bool DeleteObject(IntPtr hObject) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return DeleteObject_CE(hObject);
            else
                return DeleteObject_DK(hObject);
        }

        private static IntPtr CreateCompatibleDC(IntPtr hdc) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return CreateCompatibleDC_CE(hdc);
            else
                return CreateCompatibleDC_DK(hdc);
        }

        internal static bool DeleteDC(IntPtr hdc) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return DeleteDC_CE(hdc);
            else
                return DeleteDC_DK(hdc);
        }

        internal static IntPtr GetDC(IntPtr hWnd) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return GetDC_CE(hWnd);
            else
                return GetDC_DK(hWnd);
        }

        internal static int ReleaseDC(IntPtr hWnd, IntPtr hDC) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return ReleaseDC_CE(hWnd, hDC);
            else
                return ReleaseDC_DK(hWnd, hDC);
        }

        internal static IntPtr SelectObject(IntPtr hdc, IntPtr hgdiobj) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return SelectObject_CE(hdc, hgdiobj);
            else
                return SelectObject_DK(hdc, hgdiobj);
        }

        internal static bool BitBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidth,
            int nHeight, IntPtr hdcSrc, int nXSrc, int nYSrc, int dwRop) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return BitBlt_CE(hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
            else
                return BitBlt_DK(hdcDest, nXDest, nYDest, nWidth, nHeight, hdcSrc, nXSrc, nYSrc, dwRop);
        }

        internal static bool StretchBlt(IntPtr hdcDest, int nXDest, int nYDest, int nWidthDest, int nHeightDest,
            IntPtr hdcSrc, int nXSrc, int nYSrc, int nWidthSrc, int nHeightSrc, int dwRop) {
            if (System.Environment.OSVersion.Platform == PlatformID.WinCE)
                return StretchBlt_CE(hdcDest, nXDest, nYDest, nWidthDest, nHeightDest, hdcSrc, nXSrc, nYSrc, nWidthSrc, nHeightSrc, dwRop);
            else
                return StretchBlt_DK(hdcDest, nXDest, nYDest, nWidthDest, nHeightDest, hdcSrc, nXSrc, nYSrc, nWidthSrc, nHeightSrc, dwRop);
        }
        #endregion

        #region Construction and destruction
        /// <summary>
        /// Defaults to 16-bit RGB565 on Windows CE and 32-bit RGB elsewhere, the two formats the
        /// BlendRect methods handle.
        /// </summary>
        public VirtualBitmap(int width, int height)
            : this(width, height, (System.Environment.OSVersion.Platform == PlatformID.WinCE) ? PixelFormat.Format16bppRgb565 : PixelFormat.Format32bppRgb) {
        }

        /// <summary>
        /// Throws OutOfMemoryException when the allocator returns no bitmap; otherwise m_scan0
        /// points at Stride times height bytes of pixel memory.
        /// </summary>
        public VirtualBitmap(int width, int height, PixelFormat pixelFormat) {
            m_bDisposed = false;
            m_pixelFormat = pixelFormat;

            m_width = width;
            m_height = height;

            // GDI+ pixel format values carry bits per pixel in bits 8 to 15; for example
            // Format16bppRgb565 gives 16 and Format32bppRgb gives 32.
            short depth = (short)((((int)pixelFormat) >> 8) & 0xFF);

            // Rounds each row up to whole 32-bit words, as DIB rows require: width 101 at 16 bpp
            // is 1616 bits, rounded to 1632, which is 204 bytes.
            m_stride = ((width * depth + 31 & ~31) / 8);
            int ncbImageSize = m_stride * m_height;
            BITMAPINFO bmi = new BITMAPINFO();
            bmi.bmiHeader.biSize = Marshal.SizeOf(typeof(BITMAPINFOHEADER));
            bmi.bmiHeader.biWidth = width;
            bmi.bmiHeader.biHeight = -height; /* Negative sign so DIB is top-down */
            bmi.bmiHeader.biPlanes = 1;
            bmi.bmiHeader.biBitCount = depth;
            // AllocBmpAtVirtualMem allocates exactly this many bytes.
            bmi.bmiHeader.biSizeImage = ncbImageSize;
            bmi.bmiHeader.biClrUsed = 0;
            bmi.bmiHeader.biClrImportant = 0;
            // Sets biCompression and, for the 16-bit formats, the channel masks.
            SetMask(ref bmi, pixelFormat);

            // The allocator writes the pixel pointer straight into m_scan0.
            m_hBitmap = _AllocBmp.Invoke(ref bmi, m_stride, ref m_scan0);
            if (m_hBitmap == IntPtr.Zero) {
                throw new OutOfMemoryException();
            }
        }

        /// <summary>
        /// Runs only if Dispose was not called; it still frees the DC and bitmap and raises
        /// Disposed, so handlers can run on the finalizer thread.
        /// </summary>
        ~VirtualBitmap() {
            Dispose(false);
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Releases in a fixed order: the previous object is selected back and the DC deleted
        /// before the bitmap is freed, so the bitmap is never deleted while still selected. Handles
        /// are zeroed as they are released.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (m_bDisposed) return;
            if (disposing) GC.SuppressFinalize(this);
            m_bDisposed = true;

            if (m_hDC != IntPtr.Zero) {
                SelectObject(m_hDC, m_hOldObj);
                DeleteDC(m_hDC);
                m_hDC = IntPtr.Zero;
            }

            if (m_hBitmap != IntPtr.Zero) {
                _FreeBmp.Invoke(m_hBitmap, m_scan0);
                m_hBitmap = IntPtr.Zero;
            }
            // Raised on both the explicit and the finalizer path.
            OnDisposed(EventArgs.Empty);
        }
        #endregion

        #region properties
        public bool IsDisposed {
            get { return m_bDisposed; }
        }

        public event EventHandler Disposed;
        protected virtual void OnDisposed(EventArgs e) {
            if (Disposed != null)
                Disposed(this, e);
        }

        public PixelFormat PixelFormat {
            get { return m_pixelFormat; }
        }

        public IntPtr HBitmap {
            get {
                return m_hBitmap;
            }
        }

        /// <summary>
        /// Reading this property creates the memory DC on first use; the DC belongs to this object
        /// and is deleted by Dispose.
        /// </summary>
        public IntPtr HDC {
            get {
                return GetHdc();
            }
        }

        public int Width {
            get {
                return m_width;
            }
        }

        public int Height {
            get {
                return m_height;
            }
        }

        public int Stride {
            get {
                return m_stride;
            }
        }

        /// <summary>
        /// Valid only until Dispose; the usable range is Stride times Height bytes from here.
        /// </summary>
        public IntPtr Scan0 {
            get {
                return m_scan0;
            }
        }
        #endregion

        #region methods

        /// <summary>
        /// Creates a memory DC compatible with the screen, selects this bitmap into it and caches
        /// it; later calls return the cached DC. If CreateCompatibleDC fails, zero is returned and
        /// the next call tries again.
        /// </summary>
        internal IntPtr GetHdc() {
            if (m_hDC == IntPtr.Zero) {
                IntPtr hScreenDC = GetDC(IntPtr.Zero);
                try {
                    m_hDC = CreateCompatibleDC(hScreenDC);
                    if (m_hDC != IntPtr.Zero) {
                        m_hOldObj = SelectObject(m_hDC, this.HBitmap);
                    }
                } finally {
                    // The screen DC is only needed to create the compatible DC, so it is released
                    // at once, even if creation throws.
                    ReleaseDC(IntPtr.Zero, hScreenDC);
                }
            }
            return m_hDC;
        }

        /// <summary>
        /// Copies a srcRect-sized block from the Graphics surface to (x, y) in this bitmap without
        /// scaling. The Graphics HDC is released in finally because the Graphics cannot be used
        /// while its HDC is held.
        /// </summary>
        public void BlitFrom(Graphics gr, Rectangle srcRect, int x, int y) {
            IntPtr hSrcDC = gr.GetHdc();
            try {
                IntPtr hDstDC = GetHdc();
                BitBlt(hDstDC, x, y, srcRect.Width, srcRect.Height, hSrcDC, srcRect.Left, srcRect.Top, SRCCOPY);
            } finally {
                if (hSrcDC != IntPtr.Zero) gr.ReleaseHdc(hSrcDC);
            }
        }

        public void BlitFrom(Graphics gr, Rectangle srcRect, Rectangle dstRect) {
            // Equal sizes take the plain BitBlt path; otherwise StretchBlt scales srcRect to fill
            // dstRect.
            if (srcRect.Size == dstRect.Size) {
                BlitFrom(gr, srcRect, dstRect.X, dstRect.Y);
                return;
            }
            IntPtr hSrcDC = gr.GetHdc();
            try {
                IntPtr hDstDC = GetHdc();
                StretchBlt(hDstDC, dstRect.X, dstRect.Y, dstRect.Width, dstRect.Height,
                    hSrcDC, srcRect.Left, srcRect.Top, srcRect.Width, srcRect.Height, SRCCOPY);
            } finally {
                if (hSrcDC != IntPtr.Zero) gr.ReleaseHdc(hSrcDC);
            }
        }

        public void BlendRect(Rectangle rect, Color color) {
            BlendRect(rect.X, rect.Y, rect.Width, rect.Height, color);
        }

        /// <summary>
        /// Alpha-blends a solid color over the area, per channel (color times A plus dest times
        /// (255 minus A)) divided by 255. Only RGB565 and 32-bit RGB are handled; other formats
        /// return at once.
        /// </summary>
        public void BlendRect(int xPos, int yPos, int width, int height, Color color) {
            if (m_pixelFormat != PixelFormat.Format16bppRgb565 && m_pixelFormat != PixelFormat.Format32bppRgb)
                return;

            // fit into target
            if (xPos < 0) { width += xPos; xPos = 0; }
            if (yPos < 0) { height += yPos; yPos = 0; }
            // After clipping, a rect wholly outside the bitmap leaves width or height at zero or
            // below, so the loops below do nothing.
            if (xPos + width > m_width) width = m_width - xPos;
            if (yPos + height > m_height) height = m_height - yPos;

            bool f565 = m_pixelFormat == PixelFormat.Format16bppRgb565;
            // Stride converted from bytes to pixels so pointer steps count whole pixels.
            int stride = Stride / (f565 ? 2 : 4);

            unsafe {
                ushort* ptr16 = null;
                uint* ptr32 = null;
                if (f565) {
                    ptr16 = (ushort*)(void*)Scan0;
                    ptr16 += xPos + yPos * stride;
                } else {
                    ptr32 = (uint*)(void*)Scan0;
                    ptr32 += xPos + yPos * stride;
                }

                // The color's share is computed once for all pixels; for example R 255 at A 128
                // gives r2 32640 and alphaInv 127.
                uint alpha = color.A;
                uint alphaInv = 255u - alpha;
                uint r2 = ((uint)color.R) * alpha;
                uint g2 = ((uint)color.G) * alpha;
                uint b2 = ((uint)color.B) * alpha;

                if (f565) {
                    for (int y = 0; y < height; ++y) {
                        for (int x = 0; x < width; ++x) {
                            uint c = ptr16[x];
                            // Each 565 field is shifted to the top of an 8-bit range: full red
                            // 0xF800 becomes 248, full green 0x7E0 becomes 252, full blue 0x1F
                            // becomes 248.
                            uint r1 = (c & 0xF800u) >> 8;
                            uint g1 = (c & 0x7E0u) >> 3;
                            uint b1 = (c & 0x1Fu) << 3;

                            // Blended 8-bit channels are shifted back and masked, keeping their
                            // top 5, 6 and 5 bits; with the numbers above and dest red 0, 32640 /
                            // 255 = 128, stored as red field 16.
                            ptr16[x] = (ushort)((((r2 + r1 * alphaInv) / 255u) << 8) & 0xF800u | (((g2 + g1 * alphaInv) / 255u) << 3) & 0x7E0u | ((b2 + b1 * alphaInv) / 255u) >> 3 & 0x1Fu);
                        }
                        // Advance by the full stride, not by width, to skip the row padding and
                        // the columns outside the rect.
                        ptr16 += stride;
                    }
                } else {
                    for (int y = 0; y < height; ++y) {
                        for (int x = 0; x < width; ++x) {
                            uint c = ptr32[x];
                            uint r1 = (c & 0xFF0000u) >> 16;
                            uint g1 = (c & 0x00FF00u) >> 8;
                            uint b1 = c & 0x0000FFu;

                            // Same blend on 8-bit channels; the top byte of each written
                            // destination pixel becomes zero.
                            ptr32[x] = (((r2 + r1 * alphaInv) / 255u) << 16) & 0xFF0000u | (((g2 + g1 * alphaInv) / 255u) << 8) & 0x00FF00u | (b2 + b1 * alphaInv) / 255u & 0x0000FFu;
                        }
                        ptr32 += stride;
                    }
                }
            }
        }

        public void BlendRect(Rectangle dstRect, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror) {
            BlendRect(dstRect.Left, dstRect.Top, dstRect.Width, dstRect.Height, bmp, srcX, srcY, mirror);
        }

        /// <summary>
        /// Dispatches on this bitmap's format; formats other than RGB565 and 32-bit RGB are
        /// ignored.
        /// </summary>
        public void BlendRect(int dstX, int dstY, int w, int h, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror) {
            switch (m_pixelFormat) {
                case PixelFormat.Format16bppRgb565: BlendRect16(dstX, dstY, w, h, bmp, srcX, srcY, mirror); break;
                case PixelFormat.Format32bppRgb: BlendRect32(dstX, dstY, w, h, bmp, srcX, srcY, mirror); break;
            }
        }

        /// <summary>
        /// Blends a w by h area of bmp, starting at (srcX, srcY), onto this bitmap at (dstX, dstY),
        /// taking alpha from the top byte of each source pixel. Returns without change if this
        /// bitmap is not RGB565 or the area misses it entirely.
        /// </summary>
        public void BlendRect16(int dstX, int dstY, int w, int h, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror) {
            if (m_pixelFormat != PixelFormat.Format16bppRgb565)
                return;
            if (dstX + w <= 0 || dstY + h <= 0 || dstX >= m_width || dstY >= m_height)
                return;
            // fit into target
            if (dstX < 0) {
                // Clipping on the left or top moves the source origin by the same amount so the
                // visible part stays aligned; for example dstX -3 shifts srcX by 3 and cuts w by
                // 3.
                int diff = -dstX; dstX = 0;
                w -= diff; srcX += diff;
            }
            if (dstX + w > m_width) {
                w -= (dstX + w - m_width);
            }
            if (dstY < 0) {
                int diff = -dstY; dstY = 0;
                h -= diff; srcY += diff;
            }
            if (dstY + h > m_height) {
                h -= (dstY + h - m_height);
            }

            // The whole source is locked as 32-bit read-only data and unlocked in finally, so
            // source coordinates index the full bitmap.
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            try {
                // When NativeHelper.HasNative is set, the work goes to
                // NativeHelper.BlendBitmap16Unstretched with both strides, the source size, both
                // pixel pointers, the target position and the source rectangle.
                if (NativeHelper.HasNative) {
                    RECT rc = new RECT(srcX, srcY, srcX + w, srcY + h);
                    NativeHelper.BlendBitmap16Unstretched(m_stride, bmpData.Stride,
                        bmp.Width, bmp.Height, m_scan0, bmpData.Scan0, dstX, dstY, ref rc, mirror);
                } else {
                    unsafe {
                        // Strides converted from bytes to element counts for the typed pointers.
                        int srcStride = bmpData.Stride / sizeof(uint);
                        int dstStride = m_stride / sizeof(ushort);
                        uint* srcPtr = (uint*)(void*)bmpData.Scan0;
                        ushort* dstPtr = (ushort*)(void*)m_scan0 + dstX + dstY * dstStride;

                        if ((mirror & BlendMirroring.Vertical) == 0) {
                            srcPtr += srcY * srcStride;
                        } else {
                            // Vertical mirroring starts at the mirrored row and walks upward by
                            // negating the stride; for example height 10 and srcY 2 start at row
                            // 7.
                            srcPtr += (bmp.Height - srcY - 1) * srcStride;
                            srcStride = -srcStride;
                        }
                        int srcX1, dx1;
                        if ((mirror & BlendMirroring.Horizontal) != 0) {
                            // Horizontal mirroring starts at the mirrored column and steps left;
                            // for example width 20 and srcX 5 start at column 14.
                            srcX1 = bmp.Width - srcX - 1; dx1 = -1;
                        } else {
                            srcX1 = srcX; dx1 = 1;
                        }

                        // blend pixels one by one
                        for (int rows = h; rows > 0; rows--) {
                            // one row
                            for (int cols = 0, col = srcX1; cols < w; cols++, col += dx1) {
                                uint c0 = srcPtr[col];
                                uint c = dstPtr[cols];

                                // The top byte of the source pixel serves as alpha.
                                uint alpha = (c0 & 0xFF000000) >> 24;
                                uint alphaInv = 0xFFu - alpha;
                                uint r2 = (c0 & 0x00FF0000) >> 16;
                                uint g2 = (c0 & 0x0000FF00) >> 8;
                                uint b2 = c0 & 0x000000FF;

                                // The destination is widened as in the solid-color blend; below,
                                // only it is scaled by (255 minus alpha) / 255 while the source
                                // channel is added as is: alpha 255 gives the source, and s 100,
                                // alpha 128, d 200 gives 100 + 99 = 199.
                                uint r1 = (c & 0x0000F800) >> 8;
                                uint g1 = (c & 0x000007E0) >> 3;
                                uint b1 = (c & 0x0000001F) << 3;

                                //blend
                                dstPtr[cols] = (ushort)(
                                    ((r2 + r1 * alphaInv / 0xFFu) << 8 & 0xF800u) |
                                    ((g2 + g1 * alphaInv / 0xFFu) << 3 & 0x7E0u) |
                                    ((b2 + b1 * alphaInv / 0xFFu) >> 3 & 0x1Fu)
                                    );
                            }
                            // The source pointer moves up or down by the signed stride, the
                            // destination always down one row.
                            srcPtr += srcStride; dstPtr += dstStride;
                        }
                    }
                }
            } finally {
                bmp.UnlockBits(bmpData);
            }
        }

        /// <summary>
        /// Same clipping, mirroring and blend as BlendRect16, for a 32-bit destination and always
        /// in managed code.
        /// </summary>
        public void BlendRect32(int dstX, int dstY, int w, int h, Bitmap bmp, int srcX, int srcY, BlendMirroring mirror) {
            if (m_pixelFormat != PixelFormat.Format32bppRgb)
                return;
            if (dstX + w <= 0 || dstY + h <= 0 || dstX >= m_width || dstY >= m_height)
                return;
            // fit into target
            if (dstX < 0) {
                int diff = -dstX; dstX = 0;
                w -= diff; srcX += diff;
            }
            if (dstX + w > m_width) {
                w -= (dstX + w - m_width);
            }
            if (dstY < 0) {
                int diff = -dstY; dstY = 0;
                h -= diff; srcY += diff;
            }
            if (dstY + h > m_height) {
                h -= (dstY + h - m_height);
            }
            BitmapData bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height),
                ImageLockMode.ReadOnly, PixelFormat.Format32bppRgb);
            try {
                unsafe {
                    int srcStride = bmpData.Stride / sizeof(uint);
                    int dstStride = m_stride / sizeof(uint);
                    uint* srcPtr = (uint*)bmpData.Scan0;
                    uint* dstPtr = (uint*)m_scan0 + dstX + dstY * dstStride;

                    if ((mirror & BlendMirroring.Vertical) == 0) {
                        srcPtr += srcY * srcStride;
                    } else {
                        srcPtr += (bmp.Height - srcY - 1) * srcStride;
                        srcStride = -srcStride;
                    }
                    int srcX1, dx1;
                    if ((mirror & BlendMirroring.Horizontal) != 0) {
                        srcX1 = bmp.Width - srcX - 1; dx1 = -1;
                    } else {
                        srcX1 = srcX; dx1 = 1;
                    }

                    // blend pixels one by one
                    for (int rows = h; rows > 0; rows--) {
                        // one row
                        for (int cols = 0, col = srcX1; cols < w; cols++, col += dx1) {
                            uint c0 = srcPtr[col];
                            uint c = dstPtr[cols];
                            uint alpha = (c0 & 0xFF000000) >> 24;
                            uint alphaInv = 0xFFu - alpha;
                            uint r2 = (c0 & 0x00FF0000) >> 16;
                            uint g2 = (c0 & 0x0000FF00) >> 8;
                            uint b2 = c0 & 0x000000FF;
                            // Destination channels are already 8-bit, so no widening is needed
                            // here.
                            uint r1 = (c & 0x00FF0000) >> 16;
                            uint g1 = (c & 0x0000FF00) >> 8;
                            uint b1 = c & 0x000000FF;
                            //blend
                            dstPtr[cols] = ((r2 + r1 * alphaInv / 0xFFu) << 16 & 0xFF0000u) |
                                ((g2 + g1 * alphaInv / 0xFFu) << 8 & 0x00FF00u) |
                                (b2 + b1 * alphaInv / 0xFFu) & 0x0000FFu;
                        }
                        srcPtr += srcStride; dstPtr += dstStride;
                    }
                }
            } finally {
                bmp.UnlockBits(bmpData);
            }
        }
        #endregion

        #region mask stuff
        /// <summary>
        /// Fills biCompression and the masks: the two 16-bit formats get BI_BITFIELDS with their
        /// 555 or 565 channel masks, every other format gets BI_RGB with zero masks.
        /// </summary>
        private void SetMask(ref BITMAPINFO pbmi, PixelFormat pixelFormat) {
            switch (pixelFormat) {
                case PixelFormat.Format16bppRgb555:
                    pbmi.bmiHeader.biCompression = BI_BITFIELDS;
                    pbmi.mask1 = 0x7C00;
                    pbmi.mask2 = 0x3E0;
                    pbmi.mask3 = 0x1F;
                    break;
                case PixelFormat.Format16bppRgb565:
                    pbmi.bmiHeader.biCompression = BI_BITFIELDS;
                    pbmi.mask1 = 0xF800;
                    pbmi.mask2 = 0x7E0;
                    pbmi.mask3 = 0x1F;
                    break;
                case PixelFormat.Format24bppRgb:
                case PixelFormat.Format32bppRgb:
                default:
                    pbmi.bmiHeader.biCompression = BI_RGB;
                    pbmi.mask1 = 0;
                    pbmi.mask2 = 0;
                    pbmi.mask3 = 0;
                    break;
            }
        }
        #endregion

        #region Bitmap alloc/dealloc helper methods
        /// <summary>
        /// Default allocator: CreateDIBSection with usage 0, DIB_RGB_COLORS, lets GDI allocate the
        /// pixel memory and return its address through bits.
        /// </summary>
        private static IntPtr AllocBmpAtProcessMem(ref BITMAPINFO bi, int stride, ref IntPtr bits) {
            IntPtr hDC = GetDC(IntPtr.Zero);
            IntPtr hBitmap = CreateDIBSection(hDC, ref bi, 0, ref bits, IntPtr.Zero, 0);
            // The screen DC serves only as the reference for CreateDIBSection and is released
            // straight away.
            ReleaseDC(IntPtr.Zero, hDC);
            return hBitmap;
        }

        /// <summary>
        /// DeleteObject on a DIB section also releases the pixel memory GDI allocated for it, so
        /// bits needs no separate release.
        /// </summary>
        private static bool FreeBmpProcessMem(IntPtr hBitmap, IntPtr bits) {
            return DeleteObject(hBitmap);
        }

        /// <summary>
        /// Allocates biSizeImage bytes from VirtualMemoryManager and wraps them in a bitmap with
        /// the given stride; returns zero on either failure, which makes the constructor throw
        /// OutOfMemoryException.
        /// </summary>
        private static IntPtr AllocBmpAtVirtualMem(ref BITMAPINFO bi, int stride, ref IntPtr bits) {
            bits = VirtualMemoryManager.Instance.AllocMemory((uint)bi.bmiHeader.biSizeImage);
            if (bits == IntPtr.Zero) return IntPtr.Zero;

            IntPtr hBitmap = CreateBitmapFromPointer(ref bi, stride, bits);
            // Frees the block when the bitmap cannot be created, since no handle will exist to
            // free it later.
            if (hBitmap == IntPtr.Zero)
                VirtualMemoryManager.Instance.FreeMemory(bits);

            return hBitmap;
        }

        /// <summary>
        /// Deletes the bitmap first, then returns the memory it was built on, because this path
        /// owns that memory.
        /// </summary>
        private static bool FreeBmpVirtualMem(IntPtr hBitmap, IntPtr bits) {
            bool ret = DeleteObject(hBitmap);
            if (bits != IntPtr.Zero)
                VirtualMemoryManager.Instance.FreeMemory(bits);
            return ret;
        }
        #endregion
    }
}
