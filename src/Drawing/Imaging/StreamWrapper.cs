/*
 * Exposes a managed Stream to native code through the COM IStream interface. Read, Write and Seek
 * move bytes between native pointers and the stream through a temporary managed array, and Stat
 * reports only the type, size and time of the call. The byte-array constructor owns its
 * MemoryStream and disposes it. A stream passed in is only flushed on Dispose and stays open for
 * its caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	internal class StreamWrapper : IStream, IDisposable
	{
		private const int S_OK = 0x00000000;
		private const int E_INVALIDFUNCTION = unchecked((int)0x80030001); // -2147287039;

		private Stream m_baseStream;
		private bool m_baseStreamDispose;

		public StreamWrapper(Byte[] buffer)
		{
			m_baseStream = new MemoryStream(buffer);
			m_baseStreamDispose = true;
		}

		public StreamWrapper(Stream baseStream)
		{
			m_baseStream = baseStream;
			m_baseStreamDispose = false;
		}

		~StreamWrapper()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Flushing and disposal of an owned stream run only on an explicit Dispose. From the
		/// finalizer, other managed objects may already be gone, so the reference is just dropped.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_baseStream != null)
				{
					m_baseStream.Flush();
					if (m_baseStreamDispose) ((IDisposable)m_baseStream).Dispose();
				}
			}
			m_baseStream = null;
		}

		#region IStream Members

		int IStream.Read(IntPtr pv, int cb, IntPtr pcbRead)
		{
			Byte[] buf = new byte[cb];

			int cbRead = m_baseStream.Read(buf, 0, cb);
			// Only cbRead bytes are copied. At end of stream, a short read leaves the rest of the
			// native buffer untouched and reports the smaller count through pcbRead.
			Marshal.Copy(buf, 0, pv, cbRead);
			if (pcbRead != System.IntPtr.Zero) { Marshal.WriteInt32(pcbRead, cbRead); }
			return S_OK;
		}

		int IStream.Write(IntPtr pv, int cb, IntPtr pcbWritten)
		{
			Byte[] buf = new byte[cb];

			Marshal.Copy(pv, buf, 0, cb);
			m_baseStream.Write(buf, 0, cb);
			if (pcbWritten != System.IntPtr.Zero) { Marshal.WriteInt32(pcbWritten, cb); }
			return S_OK;
		}

		int IStream.Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
		{
			// The COM origin values 0, 1 and 2 map straight onto SeekOrigin Begin, Current and
			// End, which use the same numbers.
			long newPos = m_baseStream.Seek(dlibMove, (SeekOrigin)dwOrigin);
			if (plibNewPosition != System.IntPtr.Zero)
				Marshal.WriteInt64(plibNewPosition, newPos);
			return S_OK;
		}

		int IStream.SetSize(long libNewSize)
		{
			throw new NotImplementedException();
		}

		int IStream.CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten)
		{
			throw new NotImplementedException();
		}

		int IStream.Commit(int grfCommitFlags)
		{
			throw new NotImplementedException();
		}

		int IStream.Revert()
		{
			throw new NotImplementedException();
		}

		int IStream.LockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotImplementedException();
		}

		int IStream.UnlockRegion(long libOffset, long cb, int dwLockType)
		{
			throw new NotImplementedException();
		}

		int IStream.Stat(ref STATSTG pstatstg, STATFLAG grfStatFlag)
		{
			// Only the no-name request is served, so the name field is left unset and the caller
			// has nothing to free.
			if (grfStatFlag != STATFLAG.STATFLAG_NONAME)
				throw new NotImplementedException();

			pstatstg.type = STGTY.STGTY_STREAM;
			pstatstg.cbSize = (ulong)m_baseStream.Length;
			// The stream has no timestamps of its own, so all three times are set to the moment of
			// the call.
			pstatstg.ctime = DateTime.Now.ToFileTime();
			pstatstg.mtime = pstatstg.ctime;
			pstatstg.atime = pstatstg.ctime;
			pstatstg.grfMode = 0xC0000000;
			return S_OK;
		}

		int IStream.Clone(out IStream ppstm)
		{
			throw new NotImplementedException();
		}

		#endregion
	}
}
