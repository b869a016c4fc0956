/*
 * Tests ImageManager loading images from a content folder, from embedded resources and a
 * .resources file in a generated assembly, from single file mappings, and from XML themes. Image
 * names may carry a suffix of the form name.<dpi>x<dpi>, built here from the current DPI so that
 * expected sizes hold on any display. The manager picks the variant nearest the current DPI and
 * scales it to that DPI, so an image made for twice the DPI comes back at half size. Each test
 * instance works in its own temporary folder, created in the constructor and deleted with its
 * contents in Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using System.Resources;
using System.Text;
using System.Xml;
using Renvaren.Drawing;
using Renvaren.ImageManager;
using Xunit;

namespace Renvaren.Tests
{
	public class ImageManagerTests : IDisposable
	{
		/// <summary>
		/// A new GUID per instance keeps test instances from sharing files.
		/// </summary>
		readonly string m_folder = Path.Combine(Path.GetTempPath(), "renvaren-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// This horizontal DPI is used in every DPI suffix below.
		/// </summary>
		readonly int m_dpi = GraphicsEx.CurrentDpi.Width;

		public ImageManagerTests()
		{
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			Directory.Delete(m_folder, true);
		}

		static byte[] Png(int width, int height, Color color)
		{
			using (Bitmap bmp = Pixels.Canvas(width, height, color))
			using (MemoryStream stream = new MemoryStream())
			{
				bmp.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// Writes a solid-colour PNG under the test folder, creating any subfolder named in the
		/// path, and returns the full path.
		/// </summary>
		string File(string name, int width, int height, Color color)
		{
			string path = Path.Combine(m_folder, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			System.IO.File.WriteAllBytes(path, Png(width, height, color));
			return path;
		}

		// an assembly saved to the folder with the PNG images embedded, and a .resources file holding them as bytes
		Assembly ResourceAssembly()
		{
			// Writes a uniquely named assembly into the test folder and loads it back from that
			// file.
			string name = "Images" + Guid.NewGuid().ToString("N");
			AssemblyBuilder assembly = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Save, m_folder);
			ModuleBuilder module = assembly.DefineDynamicModule(name, name + ".dll");
			// There are two DPI variants of arrow under Theme.Icons. Other.stop sits outside that
			// prefix, and box has no DPI suffix.
			module.DefineManifestResource("Theme.Icons.arrow." + m_dpi + "x" + m_dpi + ".png", new MemoryStream(Png(5, 5, Color.Red)), ResourceAttributes.Public);
			module.DefineManifestResource("Theme.Icons.arrow." + 2 * m_dpi + "x" + 2 * m_dpi + ".png", new MemoryStream(Png(10, 10, Color.Blue)), ResourceAttributes.Public);
			module.DefineManifestResource("Other.stop." + m_dpi + "x" + m_dpi + ".png", new MemoryStream(Png(5, 5, Color.Red)), ResourceAttributes.Public);
			module.DefineManifestResource("Theme.Icons.box.png", new MemoryStream(Png(3, 3, Color.Red)), ResourceAttributes.Public);
			// The .resources file holds raw PNG bytes keyed by name. badge exists only at twice
			// the DPI.
			IResourceWriter resources = module.DefineResource("Theme.Strings.resources", "images");
			resources.AddResource("logo", Png(6, 4, Color.Green));
			resources.AddResource("badge." + 2 * m_dpi + "x" + 2 * m_dpi, Png(8, 8, Color.Green));
			assembly.Save(name + ".dll");
			return Assembly.LoadFile(Path.Combine(m_folder, name + ".dll"));
		}

		[Fact]
		public void AContentFolder_GivesEachImageNearestTheCurrentDpiScaledToIt()
		{
			File(Path.Combine("content", "icon." + m_dpi + "x" + m_dpi + ".png"), 10, 10, Color.Red);
			File(Path.Combine("content", "icon." + 3 * m_dpi + "x" + 3 * m_dpi + ".png"), 30, 30, Color.Blue);
			File(Path.Combine("content", "large." + 2 * m_dpi + "x" + 2 * m_dpi + ".png"), 20, 8, Color.Blue);
			File(Path.Combine("content", "small." + m_dpi / 2 + "x" + m_dpi / 2 + ".png"), 5, 2, Color.Blue);
			File(Path.Combine("content", "plain.png"), 7, 3, Color.Green);
			File(Path.Combine("content", "tool.box.png"), 3, 3, Color.Green);
			File(Path.Combine("content", "sub", "arrow." + m_dpi + "x" + m_dpi + ".png"), 4, 4, Color.Red);

			using (ImageManager.ImageManager images = new ImageManager.ImageManager(GetType(), ImageManagerType.Content, Path.Combine(m_folder, "content")))
			{
				Bitmap icon = images.GetImage("icon");
				// The variant at the current DPI wins over the one at three times the DPI and
				// keeps its 10 by 10 size.
				Assert.Equal(new Size(10, 10), icon.Size);
				Assert.Equal(Color.Red.ToArgb(), icon.GetPixel(5, 5).ToArgb());
				// The 20 by 8 image at twice the DPI halves to 10 by 4. The 5 by 2 image at half
				// the DPI doubles to 10 by 4.
				Assert.Equal(new Size(10, 4), images.GetImage("large").Size);
				Bitmap small = images.GetImage("small");
				Assert.Equal(new Size(10, 4), small.Size);
				Assert.Equal(Color.Blue.ToArgb(), small.GetPixel(0, 0).ToArgb());
				Assert.Equal(new Size(7, 3), images.GetImage("plain").Size);
				// A dot that is not part of a DPI suffix stays in the name.
				Assert.Equal(new Size(3, 3), images.GetImage("tool.box").Size);
				// A file in a subfolder is named by the subfolder, a dot and the file name, never
				// by the bare file name.
				Assert.Equal(new Size(4, 4), images.GetImage("sub.arrow").Size);
				Assert.True(images.ContainsImage("sub.arrow"));
				Assert.False(images.ContainsImage("arrow"));
				Assert.Null(images.GetImage("unknown"));
			}
		}

		[Fact]
		public void EmbeddedResourcesAndAResourcesFile_GiveTheirImages()
		{
			Assembly assembly = ResourceAssembly();

			// Only resources under the Theme.Icons prefix belong to this manager, so Other.stop is
			// absent.
			using (ImageManager.ImageManager embedded = new ImageManager.ImageManager("Theme.Icons", assembly, ImageManagerType.Embedded))
			{
				Assert.Equal(Color.Red.ToArgb(), embedded.GetImage("arrow").GetPixel(2, 2).ToArgb());
				// Of arrow's two variants, the red 5 by 5 one at the current DPI is picked and
				// kept at its size.
				Assert.Equal(new Size(5, 5), embedded.GetImage("arrow").Size);
				Assert.False(embedded.ContainsImage("stop"));
				Assert.Equal(new Size(3, 3), embedded.GetImage("box").Size);
			}
			// The two-argument constructor reads images from the Theme.Strings .resources file.
			using (ImageManager.ImageManager resx = new ImageManager.ImageManager("Theme.Strings", assembly))
			{
				Assert.Equal(new Size(6, 4), resx.GetImage("logo").Size);
				Assert.Equal(Color.Green.ToArgb(), resx.GetImage("logo").GetPixel(1, 1).ToArgb());
				// badge exists only as 8 by 8 at twice the DPI, so it comes back halved to 4 by 4.
				Assert.Equal(new Size(4, 4), resx.GetImage("badge").Size);
			}
			// A .resources name that is not in the assembly throws at construction.
			Assert.Throws<MissingManifestResourceException>(() => new ImageManager.ImageManager("Theme.Missing", assembly));
		}

		[Fact]
		public void GetImage_CachesTheImage_AndLoadsAgainOneThatWasDisposedOrCollected()
		{
			using (ImageManager.ImageManager images = new ImageManager.ImageManager())
			{
				// A 6 by 6 file mapped at the current DPI keeps its size.
				images.AddImageFileMapping("icon", new Size(m_dpi, m_dpi), File("icon.png", 6, 6, Color.Red));

				Bitmap icon = images.GetImage("icon");
				// A second GetImage returns the same cached Bitmap.
				Assert.Same(icon, images.GetImage("icon"));
				icon.Dispose();
				// After the caller disposes the cached Bitmap, GetImage loads a new one.
				Bitmap reloaded = images.GetImage("icon");
				Assert.NotSame(icon, reloaded);
				Assert.Equal(new Size(6, 6), reloaded.Size);
				// After Collect(false), the next GetImage gives a different Bitmap.
				images.Collect(false);
				Assert.NotSame(reloaded, images.GetImage("icon"));
				// Mapping a file that does not exist throws FileNotFoundException and leaves no
				// mapping behind.
				Assert.Throws<FileNotFoundException>(() => images.AddImageFileMapping("missing", new Size(m_dpi, m_dpi), Path.Combine(m_folder, "missing.png")));
				Assert.False(images.ContainsImage("missing"));
			}
		}

		[Fact]
		public void WriteXml_ThenReadXmlIntoANewManager_GivesTheSameNamesAndImages()
		{
			StringBuilder xml = new StringBuilder();
			using (ImageManager.ImageManager images = new ImageManager.ImageManager())
			{
				images.AddImageFileMapping("red", new Size(m_dpi, m_dpi), File("red.png", 3, 3, Color.Red));
				// blue is mapped at twice the DPI. Its 8 by 6 file still comes back as 4 by 3
				// after the XML round trip, which shows the DPI is written and read too.
				images.AddImageFileMapping("blue", new Size(2 * m_dpi, 2 * m_dpi), File("blue.png", 8, 6, Color.Blue));
				using (XmlWriter writer = XmlWriter.Create(xml))
					images.WriteXml(writer);
			}

			using (ImageManager.ImageManager images = new ImageManager.ImageManager())
			{
				using (XmlReader reader = XmlReader.Create(new StringReader(xml.ToString())))
					images.ReadXml(reader);

				Assert.Equal(new Size(3, 3), images.GetImage("red").Size);
				Assert.Equal(Color.Blue.ToArgb(), images.GetImage("blue").GetPixel(1, 1).ToArgb());
				Assert.Equal(new Size(4, 3), images.GetImage("blue").Size);
			}
		}

		[Fact]
		public void ReadXml_OfAThemeWithBase64Pngs_StoresEachInItsOwnFileAndMapsItAndTheImagesAfterThem()
		{
			// Unique names are used because inline images are stored as files next to the library,
			// outside this test's folder, and those files remain after Dispose.
			string[] names = { "inline" + Guid.NewGuid().ToString("N"), "inline" + Guid.NewGuid().ToString("N") };
			// Closes the Name attribute, adds Dpi as "<dpi>,<dpi>" and ends the start tag. The
			// Base64 text follows as the element's content.
			string dpi = "\" Dpi=\"" + m_dpi + "," + m_dpi + "\">";
			string xml = "<Theme><Image Name=\"" + names[0] + dpi + Convert.ToBase64String(Png(5, 2, Color.Green)) + "</Image>" +
				"<Image Name=\"" + names[1] + dpi + Convert.ToBase64String(Png(3, 4, Color.Blue)) + "</Image>" +
				"<Image Name=\"file\" Source=\"" + File("file.png", 2, 2, Color.Red) + "\"/></Theme>";

			using (ImageManager.ImageManager images = new ImageManager.ImageManager())
			{
				// An image given as Base64 text is written to a file and mapped. The one with a
				// Source attribute maps its existing file.
				images.ReadXml(XmlReader.Create(new StringReader(xml)));

				Assert.True(images.ContainsImage(names[0]));
				Assert.Equal(new Size(5, 2), images.GetImage(names[0]).Size);
				Assert.Equal(Color.Green.ToArgb(), images.GetImage(names[0]).GetPixel(4, 1).ToArgb());
				Assert.Equal(new Size(3, 4), images.GetImage(names[1]).Size);
				Assert.Equal(Color.Blue.ToArgb(), images.GetImage(names[1]).GetPixel(2, 3).ToArgb());
				Assert.Equal(Color.Red.ToArgb(), images.GetImage("file").GetPixel(1, 1).ToArgb());
			}
			foreach (string name in names)
			{
				// Each inline image is expected in a Theme folder beside the Renvaren assembly,
				// named with its DPI suffix. The test deletes it afterwards because Dispose only
				// removes the temporary folder.
				string stored = Path.Combine(Path.GetDirectoryName(typeof(GraphicsEx).Assembly.Location), "Theme", name + "." + m_dpi + "x" + m_dpi + ".png");
				Assert.True(System.IO.File.Exists(stored));
				System.IO.File.Delete(stored);
			}
		}
	}
}
