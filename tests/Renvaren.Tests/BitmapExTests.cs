/*
 * Tests BitmapEx loading from a file, a byte array and streams, scaling on load, saving in each
 * ImageFormatEx, and creating bitmaps with or without alpha. Each test gets its own temporary
 * folder holding an 8x6 PNG, made in the constructor and deleted in Dispose. This works because
 * xUnit makes a new instance for every test and disposes it afterwards. The half-transparent pixel
 * lets the checks see whether alpha survives a load, a scale or a save.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Threading;
using Renvaren.Drawing;
using Xunit;

namespace Renvaren.Tests
{
	public class BitmapExTests : IDisposable
	{
		/// <summary>
		/// Alpha 128 sits midway, so a loader that dropped alpha or made the pixel fully
		/// transparent fails the comparison.
		/// </summary>
		static readonly Color HalfGreen = Color.FromArgb(128, 0, 255, 0);

		/// <summary>
		/// A new Guid names each folder, so instances running side by side never share files.
		/// </summary>
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "renvaren-" + Guid.NewGuid().ToString("N"));
		readonly string m_png;

		public BitmapExTests()
		{
			Directory.CreateDirectory(m_folder);
			m_png = Path.Combine(m_folder, "image.png");
			using (Bitmap bmp = Image(8, 6))
				bmp.Save(m_png, ImageFormat.Png);
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		// red with a half transparent green pixel at (1, 2)
		static Bitmap Image(int width, int height)
		{
			Bitmap bmp = new Bitmap(width, height, PixelFormat.Format32bppArgb);
			using (Graphics gr = Graphics.FromImage(bmp))
				gr.Clear(Color.Red);
			bmp.SetPixel(1, 2, HalfGreen);
			return bmp;
		}

		static void AssertImage(Bitmap bmp)
		{
			Assert.Equal(new Size(8, 6), bmp.Size);
			Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(5, 5).ToArgb());
			// The message shows the colour actually read when the check fails.
			Assert.True(Pixels.Near(bmp.GetPixel(1, 2), HalfGreen, 1), bmp.GetPixel(1, 2).ToString());
		}

		[Fact]
		public void FromFileArrayAndStream_ReturnTheImageWithItsAlpha()
		{
			byte[] bytes = File.ReadAllBytes(m_png);

			AssertImage(BitmapEx.FromFile(m_png));
			AssertImage(BitmapEx.FromArray(bytes));
			AssertImage(BitmapEx.FromStream(new MemoryStream(bytes)));
			using (FileStream fs = File.OpenRead(m_png))
				AssertImage(BitmapEx.FromStream(fs));
			// OneWayStream cannot seek and cannot report its length, so FromStream has to succeed
			// reading forward only.
			AssertImage(BitmapEx.FromStream(new OneWayStream(bytes)));
		}

		[Fact]
		public void ScaleFactor_ResizesWidthAndHeight()
		{
			using (Bitmap bmp = BitmapEx.FromFile(m_png, new SizeF(2, 2)))
			{
				// A scale factor of (2, 2) turns 8x6 into 16x12.
				Assert.Equal(new Size(16, 12), bmp.Size);
				Assert.Equal(Color.Red.ToArgb(), bmp.GetPixel(10, 8).ToArgb());
				Assert.True(BitmapEx.HasAlphaChannel(bmp));
			}
			using (Bitmap bmp = BitmapEx.FromArray(File.ReadAllBytes(m_png), new SizeF(0.5f, 1)))
				Assert.Equal(new Size(4, 6), bmp.Size);
		}

		[Fact]
		public void ScaleFactor_KeepsAnImageWithoutAlphaOpaqueToItsEdgesInItsOwnColours()
		{
			// The image is 9x6 and 24-bit with no alpha channel. It is green with a navy band over
			// columns 5 to 8, so the left and right edges differ in colour.
			string opaque = Path.Combine(m_folder, "opaque.png");
			using (Bitmap bmp = new Bitmap(9, 6, PixelFormat.Format24bppRgb))
			{
				using (Graphics gr = Graphics.FromImage(bmp))
				{
					gr.Clear(Color.Green);
					gr.FillRectangle(Brushes.Navy, 5, 0, 4, 6);
				}
				bmp.Save(opaque, ImageFormat.Png);
			}

			using (Bitmap bmp = BitmapEx.FromFile(opaque, new SizeF(2, 2)))
			{
				Assert.Equal(new Size(18, 12), bmp.Size);
				Assert.False(BitmapEx.HasAlphaChannel(bmp));
				// Columns 0 and 17 keep their exact source colours on every row, so scaling blends
				// no transparency or foreign colour into the edges.
				for (int y = 0; y < 12; y++)
					foreach (int x in new[] { 0, 17 })
						Assert.Equal((x == 0 ? Color.Green : Color.Navy).ToArgb(), bmp.GetPixel(x, y).ToArgb());
				// Every pixel of the top row is fully opaque after scaling.
				for (int x = 0; x < 18; x++)
					Assert.Equal(255, bmp.GetPixel(x, 0).A);
			}
		}

		[Fact]
		public void SaveEx_WritesEachFormatToAFileAndAStream()
		{
			using (Bitmap bmp = Image(8, 6))
			{
				// Every ImageFormatEx value is saved twice, once to a file named after the format
				// and once to a memory stream.
				foreach (ImageFormatEx format in Enum.GetValues(typeof(ImageFormatEx)))
				{
					string file = Path.Combine(m_folder, "saved." + format);
					BitmapEx.SaveEx(bmp, file, format);
					MemoryStream stream = new MemoryStream();
					BitmapEx.SaveEx(bmp, stream, format);
					// The stream is rewound so FromStream reads from its start.
					stream.Position = 0;

					foreach (Bitmap loaded in new[] { BitmapEx.FromFile(file), BitmapEx.FromStream(stream) })
					{
						Assert.Equal(bmp.Size, loaded.Size);
						// Only Png and Bmp are compared pixel for pixel; the other formats are
						// checked for size alone.
						if (format == ImageFormatEx.Png || format == ImageFormatEx.Bmp)
							Assert.Equal(bmp.GetPixel(5, 5), loaded.GetPixel(5, 5));
						// Only Png is expected to keep the half-transparent pixel exactly.
						if (format == ImageFormatEx.Png)
							Assert.Equal(bmp.GetPixel(1, 2), loaded.GetPixel(1, 2));
					}
				}
			}
		}

		[Fact]
		public void Create_WithAlphaFormat_GivesABitmapThatHasAnAlphaChannel()
		{
			using (Bitmap argb = BitmapEx.Create(4, 4, PixelFormatEx.Format32bppArgb))
			using (Bitmap rgb = BitmapEx.Create(4, 4, PixelFormatEx.Format24bppRgb))
			{
				Assert.True(BitmapEx.HasAlphaChannel(argb));
				Assert.False(BitmapEx.HasAlphaChannel(rgb));
				// A null bitmap gives false instead of throwing.
				Assert.False(BitmapEx.HasAlphaChannel(null));
			}
		}

		[Fact]
		public void Create_KeepsNoAlphaBitmapAlive()
		{
			WeakReference created = null;
			// The bitmap is made on another thread, so nothing on this method's stack still refers
			// to it when the collector runs.
			Thread thread = new Thread(() => created = new WeakReference(BitmapEx.Create(4, 4, PixelFormatEx.Format32bppArgb)));
			thread.Start();
			thread.Join();

			GC.Collect();
			GC.WaitForPendingFinalizers();
			// Running the collector, then finalizers, then the collector again also reclaims
			// objects that were freed only after finalizers ran.
			GC.Collect();
			Assert.False(created.IsAlive);
		}

		[Fact]
		public void FromFile_OfAMissingFile_Throws()
		{
			Assert.Throws<FileNotFoundException>(() => BitmapEx.FromFile(Path.Combine(m_folder, "missing.png")));
		}

		// a stream that can only be read forward
		class OneWayStream : MemoryStream
		{
			/// <summary>
			/// The stream is not writable and wraps the given bytes.
			/// </summary>
			public OneWayStream(byte[] bytes) : base(bytes, false)
			{
			}

			public override bool CanSeek
			{
				get { return false; }
			}

			public override long Length
			{
				// Any caller that asks for the length fails here, so it has to read until the end
				// of the stream.
				get { throw new NotSupportedException(); }
			}
		}
	}
}
