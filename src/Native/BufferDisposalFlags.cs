namespace Renvaren.Drawing.Imaging
{
	internal enum BufferDisposalFlag
	{
		// Specifies that the system should not execute a post-allocation disposal action.
		BufferDisposalFlagNone = 0x00,

		// Specifies that the system should dispose of the buffer heap by using GlobalFree.
		BufferDisposalFlagGlobalFree = 0x01,

		// Specifies that the system should dispose of the buffer heap by using CoTaskMemFree.
		BufferDisposalFlagCoTaskMemFree = 0x02,
		
		// Specifies that the system should dispose of the buffer heap by using UnmapViewOfFile.
		BufferDisposalFlagUnmapView = 0x03,
	}
}
