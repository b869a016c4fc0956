using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Allocates the pixel memory of VirtualBitmaps with VirtualAlloc on Windows CE before 6,
	/// whose process slot is too small for large DIB sections.
	/// </summary>
	internal sealed class VirtualMemoryManager
	{
		private const uint MEM_COMMIT = 0x1000;
		private const uint MEM_RESERVE = 0x2000;
		private const uint MEM_RELEASE = 0x8000;
		private const uint PAGE_READWRITE = 0x04;

		/// <summary>
		/// SetLastError lets a caller read the failure code with Marshal.GetLastWin32Error after
		/// VirtualAlloc returns zero or VirtualFree returns false.
		/// </summary>
		[DllImport("coredll.dll", EntryPoint = "VirtualAlloc", SetLastError = true)]
		private static extern IntPtr VirtualAlloc(IntPtr lpAddress, uint dwSize, uint flAllocationType, uint flProtect);

		[DllImport("coredll.dll", EntryPoint = "VirtualFree", SetLastError = true)]
		private static extern bool VirtualFree(IntPtr lpAddress, uint dwSize, uint dwFreeType);

		private static readonly VirtualMemoryManager m_instance = new VirtualMemoryManager();

		private VirtualMemoryManager()
		{
		}

		/// <summary>
		/// Gets the only instance.
		/// </summary>
		public static VirtualMemoryManager Instance
		{
			get { return m_instance; }
		}

		/// <summary>
		/// Reserves and commits zeroed read/write memory.
		/// </summary>
		/// <param name="size">The size in bytes.</param>
		/// <returns>The memory, or IntPtr.Zero when it can't be allocated.</returns>
		public IntPtr AllocMemory(uint size)
		{
			// Reserving and committing in one call gives usable pages straight away, and newly
			// committed pages are zero-filled. A size of 0 or a request the slot can't hold yields
			// IntPtr.Zero.
			return VirtualAlloc(IntPtr.Zero, size, MEM_RESERVE | MEM_COMMIT, PAGE_READWRITE);
		}

		/// <summary>
		/// Releases memory allocated by AllocMemory.
		/// </summary>
		/// <param name="pointer">The memory.</param>
		public void FreeMemory(IntPtr pointer)
		{
			// With MEM_RELEASE the size must be 0 and the pointer must be the base AllocMemory
			// returned. The whole region is released at once.
			VirtualFree(pointer, 0, MEM_RELEASE);
		}
	}
}
