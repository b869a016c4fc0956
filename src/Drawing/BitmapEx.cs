using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using Renvaren.Drawing.Imaging;

namespace Renvaren.Drawing
{
	/// <summary>
	/// Contains static methods to support easy <see cref="System.Drawing.Bitmap"/> creation
	/// </summary>
	public static class BitmapEx
	{
		/// <summary>
		/// Creates new instance of Bitmap class from image file
		/// </summary>
		/// <param name="filename">Path to image file</param>
		/// <returns>An instance of <see cref="System.Drawing.Bitmap"/> class, created from loaded file.</returns>
		public static Bitmap FromFile(string filename)
		{
			// Forwards SizeF.Empty as the scale factor. What LoadBitmap does with an empty factor
			// is up to DrawHelper.
			return FromFile(filename, SizeF.Empty);
		}

		/// <summary>
		/// Creates new instance of Bitmap class from image file
		/// </summary>
		/// <param name="filename">Path to image file</param>
		/// <param name="scaleFactor">Width and height scale factors to be applied</param>
		/// <returns>An instance of <see cref="System.Drawing.Bitmap"/> class, created from loaded file.</returns>
		public static Bitmap FromFile(string filename, SizeF scaleFactor)
		{
			// LoadBitmap takes either a file path or a byte array. The source not in use is passed
			// as null.
			return DrawHelper.LoadBitmap(filename, null, scaleFactor);
		}

		/// <summary>
		/// Creates new instance of Bitmap class from byte array
		/// </summary>
		/// <param name="array">Byte array of image to decode</param>
		/// <returns>An instance of <see cref="System.Drawing.Bitmap"/> class, created from array.</returns>
		public static Bitmap FromArray(byte[] array)
		{
			return FromArray(array, SizeF.Empty);
		}

		/// <summary>
		/// Creates new instance of Bitmap class from byte array
		/// </summary>
		/// <param name="array">Byte array of image to decode</param>
		/// <param name="scaleFactor">Width and height scale factors to be applied</param>
		/// <returns>An instance of <see cref="System.Drawing.Bitmap"/> class, created from array.</returns>
		public static Bitmap FromArray(byte[] array, SizeF scaleFactor)
		{
			// This is the array form of the same call: the path is null and the bytes carry the
			// image.
			return DrawHelper.LoadBitmap(null, array, scaleFactor);
		}

		/// <summary>
		/// Creates new instance of Bitmap class from stream
		/// </summary>
		/// <param name="stream">Input stream to read image data from</param>
		/// <returns>An instance of <see cref="System.Drawing.Bitmap"/> class, created from stream.</returns>
		public static Bitmap FromStream(Stream stream)
		{
			return FromStream(stream, SizeF.Empty);
		}

		/// <summary>
		/// Creates new instance of Bitmap class from stream
		/// </summary>
		/// <param name="stream">Input stream to read image data from</param>
		/// <param name="scaleFactor">Width and height scale factors to be applied</param>
		/// <returns>An instance of <see cref="System.Drawing.Bitmap"/> class, created from stream.</returns>
		public static Bitmap FromStream(Stream stream, SizeF scaleFactor)
		{
			byte[] buffer = null;

			//for memory stream, we have its bytes already
			if (stream is MemoryStream)
			{
				// If taking the bytes throws UnauthorizedAccessException, the exception is
				// swallowed and the stream is read through the general path below.
				try
				{
					// MemoryStream.ToArray copies the whole contents from offset 0, whatever the
					// current Position.
					buffer = ((MemoryStream)stream).ToArray();
					return FromArray(buffer, scaleFactor);
				}
				catch (UnauthorizedAccessException) { }
			}

			//no buffer or can't seek
			int size = 256 * 1024, readIndex = 0;
			if (stream.CanSeek)
			{
				// Length is cast to int, so the whole image must fit in one array. The buffer is
				// allocated at that size before any data is read.
				size = (int)stream.Length;
				buffer = new byte[size];
				// Read may return fewer bytes than asked, so the loop keeps reading into the next
				// free offset until the buffer is full. A zero or negative return stops it early,
				// and the unread part of the buffer keeps its zero bytes.
				while (size > 0)
				{
					int read = stream.Read(buffer, readIndex, size);
					if (read <= 0)
						break;
					size -= read;
					readIndex += read;
				}
			}
			else
			{
				// The buffer is scratch space here. Each block goes into the MemoryStream, and the
				// buffer is then replaced by the collected bytes.
				buffer = new byte[size];
				MemoryStream mem = new MemoryStream(size);
				int blockSize;
				// Reads until Read returns 0, which marks end of stream. The total length is not
				// known in advance.
				while ((blockSize = stream.Read(buffer, 0, buffer.Length)) != 0)
					mem.Write(buffer, 0, blockSize);
				buffer = mem.ToArray();
			}

			return FromArray(buffer, scaleFactor);
		}

		/// <summary>
		/// Save the image to a stream in the specified format.
		/// </summary>
		/// <param name="image">Image to save</param>
		/// <param name="stream">Output stream.</param>
		/// <param name="format">Format of the image. Must be one of the <see cref="ImageFormatEx"/> values. </param>
		public static void SaveEx(Image image, Stream stream, ImageFormatEx format)
		{
			// Only on Windows CE, and only for a Bitmap that HasAlphaChannel reports as having
			// alpha, is the image saved through DrawHelper.SaveBitmap. Everything else goes
			// through Image.Save with the mapped ImageFormat. The && order means HasAlphaChannel
			// is never called off CE or for non-Bitmap images.
			if (Environment.OSVersion.Platform == PlatformID.WinCE && image is Bitmap && HasAlphaChannel((Bitmap)image))
				DrawHelper.SaveBitmap((Bitmap)(image), null, stream, format);
			else
				image.Save(stream, DrawHelper.GetImageFormat(format));
		}

		/// <summary>
		/// Saves this Image to the specified file in the specified format.
		/// </summary>
		/// <param name="image">Image to save</param>
		/// <param name="filename">Name of the output file.</param>
		/// <param name="format">Format of the image. Must be one of the <see cref="ImageFormatEx"/> values. </param>
		public static void SaveEx(Image image, string filename, ImageFormatEx format)
		{
			// Same rule as the stream overload. Here the filename is passed and the stream
			// argument is null.
			if (Environment.OSVersion.Platform == PlatformID.WinCE && image is Bitmap && HasAlphaChannel((Bitmap)image))
				DrawHelper.SaveBitmap((Bitmap)(image), filename, null, format);
			else
				image.Save(filename, DrawHelper.GetImageFormat(format));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="System.Drawing.Bitmap"/> class with the specified size and format.
		/// </summary>
		/// <param name="width">The width, in pixels, of the new Bitmap.</param>
		/// <param name="height">The height, in pixels, of the new Bitmap.</param>
		/// <param name="format">The PixelFormat of the new Bitmap.</param>
		/// <returns>New instance of <see cref="System.Drawing.Bitmap"/> class.</returns>
		public static Bitmap Create(int width, int height, PixelFormatEx format)
		{
			// The cast assumes each PixelFormatEx value has the same number as the matching
			// PixelFormat member.
			Bitmap bmp = new Bitmap(width, height, (PixelFormat)format);
			// Only Format32bppArgb bitmaps get the extra DrawHelper.AddAlphaBitmap step. Other
			// formats come back as created.
			if (format == PixelFormatEx.Format32bppArgb)
				DrawHelper.AddAlphaBitmap(bmp);
			return bmp;
		}

		/// <summary>
		/// Determine whether bitmap has alpha channel.
		/// </summary>
		public static bool HasAlphaChannel(Bitmap bmp)
		{
			// A null bitmap counts as having no alpha channel. No exception is thrown.
			if (bmp == null)
				return false;

			// On Windows CE the answer comes only from DrawHelper.IsAlphaBitmap. The property
			// checks below are skipped.
			if (Environment.OSVersion.Platform == PlatformID.WinCE)
				return DrawHelper.IsAlphaBitmap(bmp);

			PixelFormatID pf = PixelFormatID.PixelFormatUndefined;
			// PixelFormat and Flags are read by reflection. If a property is not found, its check
			// falls through: pf stays PixelFormatUndefined and flags stays 0.
			PropertyInfo pi = typeof(Image).GetProperty("PixelFormat");
			if (pi != null)
				pf = (PixelFormatID)pi.GetValue(bmp, null);
			// Any format whose ID has the alpha bit set counts as alpha, with no pixel inspection.
			if ((pf & PixelFormatID.PixelFormatAlpha) != 0)
				return true;

			int flags = 0;
			pi = typeof(Image).GetProperty("Flags");
			if (pi != null)
				flags = (int)pi.GetValue(bmp, null);
			if ((flags & (int)System.Drawing.Imaging.ImageFlags.HasAlpha) != 0)
				return true;

			// If neither the format nor the flags show alpha, the bitmap itself is examined as a
			// last resort.
			return DrawHelper.IsAlphaBitmap(bmp);
		}
	}
}
