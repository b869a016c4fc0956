using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), 
		Guid("0000000c-0000-0000-C000-000000000046")]
	// Used to represent any byte stream object in which all output is written 
	// sequentially.
	internal interface IStream
	{
		// Reads a specified number of bytes from the stream object into memory
		// starting at the current seek pointer.
		[PreserveSig]
		int Read(
			IntPtr pv,
			int cb,
			IntPtr pcbRead);
		
		// Writes a specified number of bytes into the stream object starting at the
		// current seek pointer.
		[PreserveSig]
		int Write(
			IntPtr pv, 
			int cb, 
			IntPtr pcbWritten);

		// Changes the seek pointer to a new location. The new location is relative
		// to the beginning of the stream, to the end of the stream, or to the
		// current seek pointer.
		[PreserveSig]
		int Seek(
			long dlibMove,
			int dwOrigin,
			IntPtr plibNewPosition);

		// Changes the size of the stream object. This method can be used to enlarge
		// or reduce the storage allocation for the stream shortening the stream, the
		// extra data is removed.
		[PreserveSig]
		int SetSize(long libNewSize);

		// Copies a specified number of bytes from the current seek pointer in the
		// stream to the current seek pointer in another stream.
		[PreserveSig]
		int CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten);

		// Ensures that any changes made to a parent stream open in transacted mode
		// are reflected in the parent storage.
		[PreserveSig]
		int Commit(int grfCommitFlags);
		
		// Discards all changes to a transacted stream that were made since the stream
		// was opened or since the last Stream.Commit call, whichever is later.
		[PreserveSig]
		int Revert();
		
		// Restricts access to a Specified range of bytes in a stream.
		[PreserveSig]
		int LockRegion(long libOffset, long cb, int dwLockType);
		
		// Removes the access restriction on a range of bytes in a stream that was
		// previously restricted with the Stream.LockRegion method.		
		[PreserveSig]
		int UnlockRegion(long libOffset, long cb, int dwLockType);
		
		// Retrieves the STATSTG structure for this stream.
		[PreserveSig]
		int Stat(ref STATSTG pstatstg, STATFLAG grfStatFlag);
		
		// Creates a new stream object that references the same bytes as the original
		// stream but has its own seek pointer.
		[PreserveSig]
		int Clone(out IStream ppstm);
	}

	/// <summary>
	/// Passed to Stat. With STATFLAG_DEFAULT the callee allocates pwcsName, which the caller then
	/// owns and must free with CoTaskMemFree.
	/// </summary>
	internal enum STATFLAG : int
	{
		//Indicates that pwcsName member of the STATSTG structure does not 
		//need to be returned. 
		STATFLAG_DEFAULT = 0,

		// Indicates that pwcsName member of the STATSTG structure is not needed.
		STATFLAG_NONAME  = 1,

		//Indicates that the call can return an error if the snapshot and the current
		//stream have different amounts of uncommitted data. If a client must know
		//whether further changes to the underlying stream changed the data that is 
		//being enumerated, this flag must be set.
		STATFLAG_NOOPEN = 2,
	}

	/// <summary>
	/// Values of STATSTG.type, int-sized to match the native field.
	/// </summary>
	internal enum STGTY : int
	{
		// The object is a storage object.
		STGTY_STORAGE = 1,

		// The object is a stream object.
		STGTY_STREAM = 2,
		
		// The object is a byte array object supported by an ILockBytes interface.
		STGTY_LOCKBYTES = 3,

		// The object is a property of a storage or stream object.
		STGTY_PROPERTY = 4
	}

	/// <summary>
	/// Field order and sizes must match the native STATSTG for Stat to fill it. The three times are
	/// FILETIME values read as 64-bit integers.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct STATSTG
	{
		// Pointer to m_pIStream name string.
		public System.IntPtr pwcsName;

		// Indicates if the object is a storage, m_pIStream, or LockBytes object.
		public STGTY type;

		// Indicates the size, in bytes, of the stream or byte array defining the LockBytes object.
		public ulong cbSize;

		// Indicates the last modification time for this storage, m_pIStream, or LockBytes object.
		public long mtime;

		// Indicates the creation time for this storage, m_pIStream, or LockBytes object.
		public long ctime;

		// Indicates the last access time for this storage, m_pIStream, or LockBytes object.
		public long atime;

		// Indicates the access mode used to open the m_pIStream or storage object.
		public uint grfMode;

		// Indicates the locks supported by the implementation.
		public uint grfLocksSupported;

		// Specifies the class identifier for the stream object.
		public System.Guid clsid;

		// Specifies state bits for the stream. This is the current value last set by 
		//IStorage.SetStateBits or zero if IStorage.SetStateBits has never been called 
		//for the current open of the storage containing the stream.
		public uint grfStateBits;

		// Reserved. Must be zero.
		public uint reserved;
	}
}
