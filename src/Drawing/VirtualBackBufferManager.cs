using System.Collections;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Keeps the virtual back buffers by key, as <see cref="BackBufferManager"/> keeps the back buffers.
	/// </summary>
	public static class VirtualBackBufferManager
	{
		static Hashtable m_backBuffers = new Hashtable();

		/// <summary>
		/// Gets the virtual back buffer kept under the key, made anew when there is none or it is disposed.
		/// </summary>
		/// <param name="key">The key.</param>
		public static VirtualBackBuffer GetBackBuffer(object key)
		{
			VirtualBackBuffer backBuffer = BackBuffers[key] as VirtualBackBuffer;
			if (backBuffer == null || backBuffer.IsDisposed)
			{
				backBuffer = new VirtualBackBuffer();
				BackBuffers[key] = backBuffer;
			}

			return backBuffer;
		}

		/// <summary>
		/// Gets the virtual back buffers by key.
		/// </summary>
		public static Hashtable BackBuffers
		{
			get { return m_backBuffers; }
		}
	}
}
