/*
 * Exercises ImageCollectionProxy as a list of images over three kinds of component. Over an
 * ImageListEx the same Bitmap objects that were added come back. Over a Windows Forms ImageList
 * images are checked by count and pixel colour rather than identity. Over any other component the
 * proxy stays empty and ignores additions. Calls go through the proxy's own members as well as its
 * IList and ICollection interfaces.
 */
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Renvaren.Controls;
using Xunit;

namespace Renvaren.Tests
{
	public class ImageCollectionProxyTests
	{
		static Bitmap Image(Color color)
		{
			return Pixels.Canvas(16, 16, color);
		}

		[Fact]
		public void OverAnImageListEx_EveryListOperationReachesItsImages()
		{
			ImageListEx list = new ImageListEx();
			ImageCollectionProxy proxy = new ImageCollectionProxy(list);
			IList asList = proxy;
			// Red is half transparent, so the later alpha check shows that the ImageListEx keeps
			// the alpha channel.
			Bitmap red = Image(Color.FromArgb(128, Color.Red)), green = Image(Color.Green), blue = Image(Color.Blue);

			proxy.Add(red);
			// IList.Add returns the new index, and blue lands at 1 after red. Inserting green at 1
			// then gives red, green, blue.
			Assert.Equal(1, asList.Add(blue));
			proxy.Insert(1, green);
			Assert.Equal(new[] { red, green, blue }, list.Images);
			Assert.Same(red, proxy[0]);
			Assert.Same(green, asList[1]);
			Assert.Equal(2, proxy.IndexOf(blue));
			Assert.True(asList.Contains(green));
			Assert.False(proxy.IsReadOnly || asList.IsFixedSize);

			Bitmap other = Image(Color.Black);
			asList[2] = other;
			Assert.Same(other, list.Images[2]);
			proxy.Remove(green);
			asList.RemoveAt(0);
			Assert.Equal(new[] { other }, list.Images);
			Assert.Single((ICollection)proxy);

			asList.Insert(0, red);
			// CopyTo at index 1 fills slots 1 and 2 and leaves slot 0 null.
			Image[] copy = new Image[3];
			((ICollection)proxy).CopyTo(copy, 1);
			Assert.Equal(new Image[] { null, red, other }, copy);
			int enumerated = 0;
			foreach (Image image in proxy)
				enumerated++;
			Assert.Equal(2, enumerated);
			Assert.Equal(128, ((Bitmap)proxy[0]).GetPixel(1, 1).A);
			Assert.NotNull(((ICollection)proxy).SyncRoot);
			proxy.Clear();
			Assert.Empty(list.Images);
		}

		[Fact]
		public void OverAWindowsFormsImageList_TheListOperationsReachItsImages()
		{
			ImageList list = new ImageList();
			ImageCollectionProxy proxy = new ImageCollectionProxy(list);
			IList asList = proxy;

			proxy.Add(Image(Color.Red));
			asList.Add(Image(Color.Blue));
			Assert.Equal(2, proxy.Count);
			Assert.Equal(2, list.Images.Count);
			// Only pixel colours are compared here, not references, so the test does not depend on
			// whether ImageList returns the Bitmap that was added.
			Assert.Equal(Color.Blue.ToArgb(), ((Bitmap)proxy[1]).GetPixel(8, 8).ToArgb());

			proxy[0] = Image(Color.Green);
			Assert.Equal(Color.Green.ToArgb(), ((Bitmap)list.Images[0]).GetPixel(8, 8).ToArgb());
			int enumerated = 0;
			foreach (Image image in proxy)
				enumerated++;
			Assert.Equal(2, enumerated);
			Image[] copy = new Image[2];
			((ICollection)proxy).CopyTo(copy, 0);
			Assert.NotNull(copy[1]);

			asList.RemoveAt(0);
			Assert.Single(list.Images);
			proxy.Clear();
			Assert.Empty((ICollection)proxy);
		}

		[Fact]
		public void OverAnyOtherComponent_TheProxyIsEmpty()
		{
			ImageCollectionProxy proxy = new ImageCollectionProxy(new Component());
			Bitmap image = Image(Color.Red);

			// Adding over a plain Component raises no error and changes nothing.
			proxy.Add(image);

			Assert.Equal(0, proxy.Count);
			Assert.Equal(-1, proxy.IndexOf(image));
			Assert.False(proxy.Contains(image));
			// Indexing an empty proxy gives null instead of throwing.
			Assert.Null(proxy[0]);
		}
	}
}
