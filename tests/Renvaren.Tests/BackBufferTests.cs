/*
 * Checks how BackBufferManager keeps buffers and how GraphicsEx.GetBackBufferImage links a
 * buffer's Graphics to its image. Drawing through a buffer's Graphics ends up in that image, and a
 * size that already fits gets the same Graphics back. A larger size grows the image and unlinks
 * the old Graphics. Removing, collecting or disposing a buffer ends it. Each test removes or
 * collects the keys it adds, because the manager's table is static and shared.
 */
using System.Drawing;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class BackBufferTests
	{
		[Fact]
		public void WhatABackBuffersGraphicsDraws_IsInTheImageGetBackBufferImageReturnsForIt()
		{
			BackBuffer backBuffer = BackBufferManager.GetBackBuffer("drawn");
			Graphics gr = backBuffer.GetGraphics(new Size(20, 10));
			gr.FillRectangle(Brushes.Red, 2, 3, 4, 4);

			// Only a Graphics that came from a back buffer maps back to an image; the one from
			// Graphics.FromImage below gives null.
			Bitmap image = GraphicsEx.GetBackBufferImage(gr);
			Assert.Equal(new Size(20, 10), image.Size);
			Assert.Equal(Color.Red.ToArgb(), image.GetPixel(3, 4).ToArgb());
			using (Bitmap other = new Bitmap(4, 4))
			using (Graphics otherGr = Graphics.FromImage(other))
				Assert.Null(GraphicsEx.GetBackBufferImage(otherGr));

			// A 10x10 request fits inside the 20x10 image, so the same Graphics comes back.
			Assert.Same(gr, backBuffer.GetGraphics(new Size(10, 10)));
			Graphics larger = backBuffer.GetGraphics(new Size(30, 5));
			// Each side becomes the larger of the old size and the one asked for: (20, 10) and
			// (30, 5) give (30, 10).
			Assert.Equal(new Size(30, 10), GraphicsEx.GetBackBufferImage(larger).Size);
			// Once the buffer has grown, the Graphics handed out before no longer maps to an
			// image.
			Assert.Null(GraphicsEx.GetBackBufferImage(gr));
			BackBufferManager.RemoveBackBuffer("drawn");
		}

		[Fact]
		public void RemoveAndCollectDisposeTheBuffers_AndGetBackBufferReplacesADisposedOne()
		{
			BackBuffer removed = BackBufferManager.GetBackBuffer("removed");
			Assert.Same(removed, BackBufferManager.GetBackBuffer("removed"));
			BackBufferManager.RemoveBackBuffer("removed");
			Assert.True(removed.IsDisposed);
			Assert.False(BackBufferManager.BackBuffers.ContainsKey("removed"));

			BackBuffer collected = BackBufferManager.GetBackBuffer("collected");
			Graphics gr = collected.GetGraphics(new Size(4, 4));
			BackBufferManager.AddRef();
			// The Release that balances this AddRef disposes the kept buffer, and its Graphics no
			// longer maps to an image.
			BackBufferManager.Release();
			Assert.True(collected.IsDisposed);
			Assert.Null(GraphicsEx.GetBackBufferImage(gr));

			BackBuffer disposed = new BackBuffer();
			BackBufferManager.AddBackBuffer("disposed", disposed);
			disposed.Dispose();
			// GetBackBuffer swaps the disposed buffer kept under the key for a new one.
			BackBuffer replaced = BackBufferManager.GetBackBuffer("disposed");
			Assert.NotSame(disposed, replaced);
			Assert.False(replaced.IsDisposed);
			BackBufferManager.Collect(false);
		}
	}
}
