/*
 * Maps image names to image sources and loads them on demand as bitmaps scaled for the screen DPI.
 * Construction picks one source kind, and Init fills the name-to-mapping table from it: entries of
 * a compiled .resources stream, files under a content folder, or manifest resources whose names
 * start with a base name. A trailing WxH part in a source name gives the DPI the image was made
 * for; it is cut from the image name and decides which of several same-named sources is kept.
 * GetImage loads through LoadImage into a bitmap cache that Collect clears, and the mappings
 * round-trip through XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Resources;
using System.Reflection;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.IO;
using System.Drawing;
using Renvaren.Drawing;

namespace Renvaren.ImageManager
{
	public class ImageManager : IDisposable, IXmlSerializable
	{
		
		/// <summary>
		/// Selects what Init and LoadImage read; the parameterless constructor sets Content, but
		/// with no assembly Init reads nothing.
		/// </summary>
		private ImageManagerType m_imageManagerType;
		private string m_imageManagerPath;
		/// <summary>
		/// The resource type's full name or the given base name; used as the .resources stem, as
		/// the embedded-name prefix and, for content, to derive a folder name.
		/// </summary>
		private string m_imageManagerSource;
		private Assembly m_imageManagerAssembly;
		/// <summary>
		/// Stays open after Init for the ResX source, because LoadImage enumerates it again on each
		/// load; Dispose closes it.
		/// </summary>
		private ResourceReader m_resourceReader;

		/// <summary>
		/// DPI-free image name to the one source chosen for it; filled by Init, AddImageFileMapping
		/// and ReadXml.
		/// </summary>
		private Dictionary<string, ImageManagerMapping> m_imageMappings;
		private Dictionary<string, Bitmap> m_images;

		#region [ Initialization ]

		public ImageManager()
		{
			m_imageManagerType = ImageManagerType.Content;
			Init();
		}
		public ImageManager(Type resourceType)
			: this(resourceType, ImageManagerType.ResX)
		{
		}
		public ImageManager(Type resourceType, ImageManagerType type)
			: this(resourceType, type, null)
		{
		}

		public ImageManager(Type resourceType, ImageManagerType type, string contentPath)
		{
			if (resourceType == null)
				throw new ArgumentNullException("resourceType");

			m_imageManagerType = type;
			m_imageManagerSource = resourceType.FullName;
			m_imageManagerAssembly = resourceType.Assembly;
			m_imageManagerPath = contentPath;

			Init();
		}

		public ImageManager(string baseName, Assembly assembly)
			: this(baseName, assembly, ImageManagerType.ResX)
		{
		}

		public ImageManager(string baseName, Assembly assembly, ImageManagerType type)
			: this(baseName, assembly, type, null)
		{
		}

		public ImageManager(string baseName, Assembly assembly, ImageManagerType type, string contentPath)
		{
			m_imageManagerType = type;
			m_imageManagerSource = baseName;
			m_imageManagerAssembly = assembly;
			m_imageManagerPath = contentPath;

			Init();
		}

		#endregion

		#region [ IDisposable Members ]

		~ImageManager()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (m_resourceReader != null)
					m_resourceReader.Close();

				if (m_imageMappings != null)
					m_imageMappings.Clear();

				if (m_images != null)
					Collect(false);
			}

			m_resourceReader = null;
			m_imageMappings = null;
			m_images = null;
		}

		#endregion

		#region [ Public methods ]

		public Size CurrentDpi
		{
			get { return GraphicsEx.CurrentDpi; }
		}

		/// <summary>
		/// Returns null when the name has no mapping or its source yields no bitmap. A cached
		/// bitmap is probed with GetPixel; if it was disposed elsewhere the probe throws, and the
		/// image is loaded again, replacing the cache entry.
		/// </summary>
		public Bitmap GetImage(string name)
		{
			Bitmap image = null;
			if (!m_images.TryGetValue(name, out image))
				image = LoadImage(name);

			try
			{
				if (image != null)
					image.GetPixel(0, 0); // to check if image was not disposed 
			}
			catch (System.ObjectDisposedException)
			{
				image = LoadImage(name);
			}
			catch (ArgumentException)
			{
				image = LoadImage(name);
			}

			return image;
		}

		public bool ContainsImage(string name)
		{
			return m_imageMappings.ContainsKey(name);
		}

		/// <summary>
		/// Only the cached bitmaps are dropped; the mappings stay, so later GetImage calls reload
		/// from the source.
		/// </summary>
		public void Collect(bool forceCollection)
		{
			if (m_images != null)
				m_images.Clear();

			if (forceCollection)
				GC.Collect();

			Renvaren.Drawing.Imaging.DrawHelper.CollectAlphaBitmaps();
		}

		/// <summary>
		/// The mapping has Content type, so LoadImage reads the file directly whatever the
		/// manager's source kind; an existing mapping for the name is replaced unless its DPI is
		/// closer to CurrentDpi.
		/// </summary>
		public void AddImageFileMapping(string imageName, Size imageDpi, string imageFile)
		{
			if (!File.Exists(imageFile))
				throw new FileNotFoundException(imageFile);

			AddImage(imageName, imageDpi, imageFile, ImageManagerMappingType.Content);
		}
		#endregion

		#region [ Private methods ]

		/// <summary>
		/// Both tables exist before any source is read, even with no assembly, so lookups on an
		/// empty manager find nothing instead of failing.
		/// </summary>
		private void Init()
		{
			m_imageMappings = new Dictionary<string, ImageManagerMapping>();
			m_images = new Dictionary<string, Bitmap>();

			if (m_imageManagerAssembly != null)
			{
				switch (m_imageManagerType)
				{
					case ImageManagerType.ResX:
						{
							string resourceName = GetResourceFileName();
							Stream resStream = m_imageManagerAssembly.GetManifestResourceStream(resourceName);
							if (resStream == null)
								throw new MissingManifestResourceException(string.Format("Missing '{0}' resource.", resourceName));
							m_resourceReader = new ResourceReader(resStream);

							GetResXImageMappings();
							break;
						}
					case ImageManagerType.Content:
						{
							// A rooted path is used as given; an empty or relative one is resolved
							// against the assembly's directory, taken from its CodeBase URI.
							if (string.IsNullOrEmpty(m_imageManagerPath) || !Path.IsPathRooted(m_imageManagerPath))
							{
								// relative path - we need to use content location
								// in fact, this path is invalid due '\' and '/' characters
								string executablePath = Path.GetDirectoryName(new Uri(m_imageManagerAssembly.GetName().CodeBase).LocalPath);

								executablePath = executablePath.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);

								// Without a path, the last dot-separated part of the base name
								// names the folder: My.App.Images gives Images; a base name ending
								// in a dot is kept whole.
								if (string.IsNullOrEmpty(m_imageManagerPath))
								{
									// no path specified - use classname with '.' replacements as path
									m_imageManagerPath = m_imageManagerSource;
									int index = m_imageManagerSource.LastIndexOf('.');
									if (index >= 0 && index < m_imageManagerSource.Length - 1)
										m_imageManagerPath = m_imageManagerSource.Substring(index + 1);
								}

								// combine executable path with relative path
								m_imageManagerPath = Path.Combine(executablePath, m_imageManagerPath);
							}
							GetContentImageMappings();

							break;
						}
					case ImageManagerType.Embedded:
						{
							GetEmbeddedImageMappings();
							break;
						}
				}
			}
		}

		/// <summary>
		/// Default mappings follow the manager's source kind (resource entry, manifest resource or
		/// file path), Content mappings are always file paths, and any other type gives null.
		/// </summary>
		private Bitmap LoadImage(string name)
		{
			ImageManagerMapping mapping = null;
			if (!m_imageMappings.TryGetValue(name, out mapping) || mapping == null)
				return null;

			Bitmap image = null;
			byte[] imageData = null;
			Stream imageStream = null;
			string fileName = null;
			Size oldDpi = mapping.Dpi;

			if (mapping.Type == ImageManagerMappingType.Default)
			{
				string resourceName = mapping.ImagePath;

				switch (m_imageManagerType)
				{
					case ImageManagerType.ResX:
						{
							
							#region ResourceReader disposes since it returns stream as an out parameter and there is no using statement
							System.Collections.IDictionaryEnumerator enumerator =
									m_resourceReader.GetEnumerator();
							while (enumerator.MoveNext())
							{
								// Keys are matched ignoring case; the first match ends the scan,
								// and its value is taken as a stream or otherwise as a byte array.
								if (String.Compare(resourceName, Convert.ToString(enumerator.Key), true) == 0)
								{
									object resourceValue = enumerator.Value;
									if (resourceValue is Stream)
									{
										imageStream = resourceValue as Stream;
										break;
									}
									else
									{
										imageData = resourceValue as byte[];
										break;
									}
								}
							}

							if (imageStream is MemoryStream)
							{
								// ResourceReader.GetResourceData return MemoryStream, but with closed stream
								MemoryStream msClone = new MemoryStream((int)imageStream.Length);
								((MemoryStream)imageStream).WriteTo(msClone);
								imageStream = msClone;
							}
							#endregion
							break;
						}
					case ImageManagerType.Embedded:
						{
							imageStream = m_imageManagerAssembly.GetManifestResourceStream(resourceName);
							break;
						}
					case ImageManagerType.Content:
						{
							fileName = resourceName;
							break;
						}
				}
			}
			else if (mapping.Type == ImageManagerMappingType.Content)
			{
				fileName = mapping.ImagePath;
			}
			else
				return null;


			// The mapping's declared DPI decides the scaling; a successful load replaces any
			// cached bitmap for the name.
			image = LoadImageForDpi(imageStream, imageData, fileName, oldDpi, CurrentDpi);

			if (image != null)
				m_images[name] = image;

			imageStream = null;

			return image;
		}

		/// <summary>
		/// LoadImage sets at most one of stream, bytes or file name, tried in that order. With no
		/// declared DPI, or one equal to newDpi, the bitmap loads as is; otherwise each axis is
		/// scaled by newDpi/oldDpi, e.g. an image made for 96x96 on a 144x144 screen gets zoom 1.5,
		/// 1.5.
		/// </summary>
		private Bitmap LoadImageForDpi(Stream imageStream, byte[] imageData, string fileName, Size oldDpi, Size newDpi)
		{
			if (oldDpi.IsEmpty || (oldDpi.Width == newDpi.Width && oldDpi.Height == newDpi.Height))
			{
				if (imageStream != null)
					return BitmapEx.FromStream(imageStream);
				if (imageData != null)
					return BitmapEx.FromArray(imageData);
				if (!String.IsNullOrEmpty(fileName))
					return BitmapEx.FromFile(fileName);
			}
			else
			{
				SizeF zoom = new SizeF((float)newDpi.Width / (float)oldDpi.Width, (float)newDpi.Height / (float)oldDpi.Height);

				if (imageStream != null)
					return BitmapEx.FromStream(imageStream, zoom);
				if (imageData != null)
					return BitmapEx.FromArray(imageData, zoom);
				if (!String.IsNullOrEmpty(fileName))
					return BitmapEx.FromFile(fileName, zoom);
			}

			return null;
		}

		private string GetResourceFileName()
		{
			return m_imageManagerSource + ".resources";
		}

		private void GetResXImageMappings()
		{
			IDictionaryEnumerator iter = m_resourceReader.GetEnumerator();
			while (iter.MoveNext())
			{
				string resourceKey = Convert.ToString(iter.Key);

				string imageName = GetImageName(resourceKey);
				Size imageDpi = GetImageDpi(resourceKey);
				AddImage(imageName, imageDpi, resourceKey, ImageManagerMappingType.Default);
			}
		}

		/// <summary>
		/// Among same-named sources, the one whose DPI is nearer CurrentDpi (Euclidean distance,
		/// truncated) is kept, and on a tie the new one wins. E.g. at 96x96 with 192x192 stored
		/// (distance 135), a new 96x96 (distance 0) replaces it.
		/// </summary>
		private void AddImage(string imageName, Size imageDpi, string resourceName, ImageManagerMappingType type)
		{
			ImageManagerMapping imageData = null;
			if (m_imageMappings.TryGetValue(imageName, out imageData))
			{
				Size oldSize = imageData.Dpi;

				int len = GetSizeLength(GetSizeSubstract(CurrentDpi, imageDpi));
				int oldLen = GetSizeLength(GetSizeSubstract(CurrentDpi, oldSize));

				if (len > oldLen)
					m_imageMappings[imageName] = imageData;
				else
					m_imageMappings[imageName] = new ImageManagerMapping(type, imageDpi, resourceName);
			}
			else
				m_imageMappings.Add(imageName, new ImageManagerMapping(type, imageDpi, resourceName));
		}

		/// <summary>
		/// Each file path, with its extension removed, becomes a dotted name relative to the
		/// folder: under C:\app\Images, the file tool\open.96x96.png becomes tool.open at 96x96,
		/// mapped to the full path. On a DPI tie the earlier file is kept.
		/// </summary>
		private void GetContentImageMappings()
		{
			if (!Directory.Exists(m_imageManagerPath))
				return;

			List<string> files = new List<string>();
			BuildContentFiles(files, m_imageManagerPath);

			foreach (string file in files)
			{
				string fileName = Path.ChangeExtension(file, null);
				string imageName = GetImageName(fileName);
				imageName = imageName.Remove(0, m_imageManagerPath.Length + 1);
				imageName = imageName.Replace(Path.DirectorySeparatorChar, '.').Replace(Path.AltDirectorySeparatorChar, '.');

				Size imageDpi = GetImageDpi(fileName);

				ImageManagerMapping imageData = null;
				if (m_imageMappings.TryGetValue(imageName, out imageData))
				{
					Size oldSize = imageData.Dpi;

					int len = GetSizeLength(GetSizeSubstract(CurrentDpi, imageDpi));
					int oldLen = GetSizeLength(GetSizeSubstract(CurrentDpi, oldSize));

					if (len < oldLen)
						m_imageMappings[imageName] = new ImageManagerMapping(ImageManagerMappingType.Default, imageDpi, file);
					else
						m_imageMappings[imageName] = imageData;
				}
				else
					m_imageMappings.Add(imageName, new ImageManagerMapping(ImageManagerMappingType.Default, imageDpi, file));
			}
		}

		private void BuildContentFiles(List<string> files, string path)
		{
			files.AddRange(Directory.GetFiles(path));

			string[] dirs = Directory.GetDirectories(path);
			foreach (string dir in dirs)
			{
				BuildContentFiles(files, dir);
			}
		}

		/// <summary>
		/// Only manifest resources whose names start with the base name plus a dot (ignoring case)
		/// are taken, and that prefix is cut: base My.Images and resource My.Images.open.96x96.png
		/// give open at 96x96. On a DPI tie the earlier resource is kept.
		/// </summary>
		private void GetEmbeddedImageMappings()
		{
			string prefix = m_imageManagerSource + ".";
			string[] resources = m_imageManagerAssembly.GetManifestResourceNames();

			foreach (string resource in resources)
			{
				if (resource.StartsWith(prefix, StringComparison.CurrentCultureIgnoreCase))
				{
					string imageName = GetImageName(Path.GetFileNameWithoutExtension(resource));
					imageName = imageName.Remove(0, prefix.Length);

					Size imageDpi = GetImageDpi(Path.GetFileNameWithoutExtension(resource));

					ImageManagerMapping imageData = null;
					if (m_imageMappings.TryGetValue(imageName, out imageData))
					{
						Size oldSize = imageData.Dpi;

						int len = GetSizeLength(GetSizeSubstract(CurrentDpi, imageDpi));
						int oldLen = GetSizeLength(GetSizeSubstract(CurrentDpi, oldSize));

						if (len < oldLen)
							m_imageMappings[imageName] = new ImageManagerMapping(ImageManagerMappingType.Default, imageDpi, resource);
						else
							m_imageMappings[imageName] = imageData;
					}
					else
						m_imageMappings.Add(imageName, new ImageManagerMapping(ImageManagerMappingType.Default, imageDpi, resource));
				}
			}
		}

		/// <summary>
		/// The text after the last dot must be two x-separated integers: open.96x96 gives 96x96,
		/// while open.png, a name without a dot, or open.x (empty numbers) give Size.Empty.
		/// </summary>
		private static Size GetImageDpi(string resourceName)
		{
			// resource postfix
			// - 300x300x.png
			// - 96x96
			int index = resourceName.LastIndexOf('.');
			if (index < 0)
				return Size.Empty;

			string[] dpi = resourceName.Substring(index + 1).Split('x');
			if (dpi.Length != 2)
				return Size.Empty;

			try
			{
				return new Size(Convert.ToInt32(dpi[0]), Convert.ToInt32(dpi[1]));
			}
			catch (FormatException)
			{
				// no dpi postfix, only an x in the name
				return Size.Empty;
			}
		}

		/// <summary>
		/// The last dot part is cut only when it parses as a DPI: open.96x96 gives open, while
		/// open.png and names without dots come back unchanged.
		/// </summary>
		private static string GetImageName(string resourceName)
		{
			// image name should not contain dpi
			int index = resourceName.LastIndexOf('.');
			if (index < 0 || GetImageDpi(resourceName).IsEmpty)
				return resourceName;

			return resourceName.Substring(0, index);
		}

		private static int GetSizeLength(Size size)
		{
			return (int)Math.Sqrt((double)(size.Width * size.Width + size.Height * size.Height));
		}

		private static Size GetSizeSubstract(Size size1, Size size2)
		{
			return new Size(size1.Width - size2.Width, size1.Height - size2.Height);
		}

		#endregion

		#region [ XML read/write methods ]

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Does nothing after Dispose. Reads nodes up to the first end tag. For each Image element
		/// with a Name, Type FromResources makes a Default mapping and anything else a Content one,
		/// and Dpi is w,h with 96,96 as the default. With no Source, the element text is saved as a
		/// file that becomes a Content mapping.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			if (m_imageMappings == null)
				return;

			String folder = null;

			while (reader.Read() && reader.NodeType != XmlNodeType.EndElement)
			{
				if (reader.NodeType == XmlNodeType.Element && reader.Name == "Image")
				{
					string imageName = reader["Name"];
					string imagePath = reader["Source"];

					if (!string.IsNullOrEmpty(imageName))
					{
						Size imageDpi = new Size(96, 96);
						ImageManagerMappingType type = ImageManagerMappingType.Content;

						string strType = reader["Type"];
						if (!string.IsNullOrEmpty(strType) && strType == "FromResources")
							type = ImageManagerMappingType.Default;

						string strSize = reader["Dpi"];
						if (!string.IsNullOrEmpty(strSize))
						{
							string[] sizes = strSize.Split(',');
							imageDpi = new Size(int.Parse(sizes[0]), int.Parse(sizes[1]));
						}

						if (!string.IsNullOrEmpty(imagePath))
							AddImage(imageName, imageDpi, imagePath, type);
						else
						{
							if (reader != null)
							{
								// The Theme folder beside the executing assembly is worked out and
								// created once per call, on the first image that needs it.
								if (folder == null)
								{
									// create temp folder
									folder = Path.GetDirectoryName(new Uri(Assembly.GetExecutingAssembly().GetName().CodeBase).LocalPath);
									if(folder != null)
									{
										folder = Path.Combine(folder, "Theme");
										if (!File.Exists(folder))
											Directory.CreateDirectory(folder);
									}
									else
										folder = "";
								}

								imagePath = SaveBase64ImageData(folder, imageName, reader, imageDpi);
								if (imagePath != null)
									AddImage(imageName, imageDpi, imagePath, ImageManagerMappingType.Content);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Names with separators or a colon are refused: their content is skipped and null is
		/// returned, so no file lands outside the folder. Otherwise the file is name.WxH.png, e.g.
		/// open.96x96.png; an existing file is reused and its content skipped.
		/// </summary>
		private string SaveBase64ImageData(string folder, string name, XmlReader reader, Size dpi)
		{
			// the image name becomes a file name inside the folder
			if (name.IndexOfAny(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar, ':' }) >= 0)
			{
				if (!reader.IsEmptyElement)
				{
					// skip
					while (reader.Read() && reader.NodeType != XmlNodeType.EndElement) { }
				}
				return null;
			}

			string fileName = Path.Combine(folder, string.Format("{0}.{1}x{2}.png", name, dpi.Width.ToString(), dpi.Height.ToString()));

			if (!File.Exists(fileName))
			{
				using (FileStream fs = File.Open(fileName, FileMode.Create))
				{
					byte[] bytes = null;
					try
					{
						// ReadString leaves the reader on the element's end, where ReadXml goes on; ReadBase64 doesn't stop there on every reader
						bytes = Convert.FromBase64String(reader.ReadString());
						fs.Write(bytes, 0, bytes.Length);
					}
					catch
					{
						// no image: keep no empty file to map
						fs.Close();
						File.Delete(fileName);
						return null;
					}
					finally
					{
						bytes = null;
					}

					fs.Close();
				}
			}
			else if (!reader.IsEmptyElement)
			{
				// skip
				while (reader.Read() && reader.NodeType != XmlNodeType.EndElement) { }
			}

			return fileName;
		}

		/// <summary>
		/// Writes one Image element per mapping inside an ImageManager element, carrying the
		/// attributes ReadXml expects; Type is written only for Default mappings, so a missing Type
		/// reads back as Content.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			if (m_imageMappings == null)
				return;

			writer.WriteStartElement("ImageManager");

			foreach (KeyValuePair<string, ImageManagerMapping> row in m_imageMappings)
			{
				ImageManagerMapping data = row.Value;

				writer.WriteStartElement("Image");
				
				writer.WriteAttributeString("Name", row.Key);
				writer.WriteAttributeString("Source", data.ImagePath);

				if (data.Type == ImageManagerMappingType.Default)
				{
					writer.WriteAttributeString("Type", "FromResources");
				}

				writer.WriteAttributeString("Dpi",
					string.Format("{0},{1}", data.Dpi.Width, data.Dpi.Height));

				writer.WriteEndElement();
			}

			writer.WriteEndElement();
		}

		#endregion
	}
}
