/*
 * Keeps a process-wide table of BackBuffer objects keyed by caller-chosen objects, creating a
 * buffer on first request and disposing buffers on removal or collection. The table is built
 * lazily under a lock by BackBuffers and dropped by Collect, which Release triggers once the
 * AddRef count falls to zero while CollectOnLastRelease is set.
 */
using System;
using System.Collections;

namespace Renvaren.Drawing
{
	public static class BackBufferManager
	{
		#region Public Methods

		public const string BackBufferKey = "BackBuffer";    // actually cache for preprocessed bulding blocks
		public const string TempBufferKey = "TempBuffer";

		public static void AddBackBuffer(object key, BackBuffer backBuffer)
		{
			BackBuffers[key] = backBuffer;
		}

		public static void RemoveBackBuffer(object key)
		{
			BackBuffer backBuffer = BackBuffers[key] as BackBuffer;
			if (backBuffer != null)
			{
				backBuffer.Dispose();
			}

			BackBuffers.Remove(key);
		}

		public static BackBuffer GetBackBuffer(object key)
		{
			BackBuffer backBuffer = BackBuffers[key] as BackBuffer;
			// A missing entry, or one whose buffer was already disposed, is replaced, so the
			// caller gets a live buffer for the key.
			if (backBuffer == null || backBuffer.IsDisposed)
			{
				backBuffer = new BackBuffer();
				AddBackBuffer(key, backBuffer);
			}

			return backBuffer;
		}

		public static void Collect(bool forceCollection)
		{
			lock(m_lockObject)
			{
				if (m_backBuffers != null)
				{
					foreach (BackBuffer backBuffer in m_backBuffers.Values)
					{
						if (backBuffer != null)
						{
							backBuffer.Dispose();
						}
					}
					m_backBuffers.Clear();
				}
				// Dropping the table instead of only clearing it lets the BackBuffers getter build
				// a fresh one on the next access.
				m_backBuffers = null;
			}

			if (forceCollection)
				System.GC.Collect();
		}

		public static bool CollectOnLastRelease = true;

		#endregion

		#region Private Fields

		public static Hashtable BackBuffers
		{
			get
			{
				Hashtable result;
				lock (m_lockObject)
				{
					if (m_backBuffers == null)
					{
						m_backBuffers = new Hashtable();
					}

					result = m_backBuffers;
				}

				return result;
			}
		}

		public static void AddRef()
		{
			++m_refCount;
		}

		public static void Release()
		{
			// Release calls past zero are ignored, so the count never goes negative.
			if (m_refCount > 0)
			{
				m_refCount -= 1;
				if (m_refCount <= 0 && CollectOnLastRelease)
				{
					Collect(false);
				}
			}
		}

		static Hashtable m_backBuffers = null;
		static int m_refCount = 0;
		static object m_lockObject = new object();

		#endregion

	}
}
