/*
 * Exposes the Images collection of a wrapped Component as one IList of Image, for both a Windows
 * Forms ImageList and an ImageListEx. Each member checks the component's runtime type and forwards
 * the call to that list's Images collection. When the component is neither type, or is null after
 * Dispose, reads return false, -1, 0 or null and writes do nothing. The explicit IList and
 * ICollection members convert object arguments with `as Image`, so a non-Image value becomes null,
 * and then call the typed members.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;

namespace Renvaren.Controls
{
	/// <summary>
	/// Indapter class for access to image lists, which share same caracteristics.
	/// </summary>
	public class ImageCollectionProxy : IList, ICollection, IEnumerable, IDisposable
	{
		/// <summary>
		/// Set by the constructor and cleared by Dispose. While it is null, every member falls
		/// through to its default result.
		/// </summary>
		Component m_imageList;

		public ImageCollectionProxy(Component imageList)
		{
			m_imageList = imageList;
		}

		/// <summary>
		/// The finalizer only clears the reference, and the wrapped component is not disposed here.
		/// </summary>
		~ImageCollectionProxy()
		{
			Dispose();
		}

		/// <summary>
		/// Dropping the reference does not dispose the image list itself, so the component that was
		/// passed in is left as it is.
		/// </summary>
		public void Dispose()
		{
			m_imageList = null;
		}

		public void Add(Image image)
		{
			if (m_imageList is ImageList) (m_imageList as ImageList).Images.Add(image);
			if (m_imageList is ImageListEx) (m_imageList as ImageListEx).Images.Add(image);
		}

		public void Clear()
		{
			if (m_imageList is ImageList) (m_imageList as ImageList).Images.Clear();
			if (m_imageList is ImageListEx) (m_imageList as ImageListEx).Images.Clear();
		}

		public bool Contains(Image image)
		{
			if (m_imageList is ImageList) return ((IList)(m_imageList as ImageList).Images).Contains(image);
			if (m_imageList is ImageListEx) return (m_imageList as ImageListEx).Images.Contains(image);
			return false;
		}

		public int IndexOf(Image image)
		{
			if (m_imageList is ImageList) return ((IList)(m_imageList as ImageList).Images).IndexOf(image);
			if (m_imageList is ImageListEx) return (m_imageList as ImageListEx).Images.IndexOf(image);
			// -1 is the usual IList result for "not found", and it is also returned when the
			// component is of neither supported type.
			return -1;
		}

		public void Insert(int index, Image image)
		{
			if (m_imageList is ImageList) ((IList)(m_imageList as ImageList).Images).Insert(index, image);
			if (m_imageList is ImageListEx) (m_imageList as ImageListEx).Images.Insert(index, image);
		}

		public bool IsReadOnly
		{
			get
			{
				if (m_imageList is ImageList) return (m_imageList as ImageList).Images.IsReadOnly;
				if (m_imageList is ImageListEx) return (m_imageList as ImageListEx).Images.IsReadOnly;
				return false;
			}
		}

		public void Remove(Image image)
		{
			if (m_imageList is ImageList) ((IList)(m_imageList as ImageList).Images).Remove(image);
			if (m_imageList is ImageListEx) (m_imageList as ImageListEx).Images.Remove(image);
		}

		public void RemoveAt(int index)
		{
			if (m_imageList is ImageList) (m_imageList as ImageList).Images.RemoveAt(index);
			if (m_imageList is ImageListEx) (m_imageList as ImageListEx).Images.RemoveAt(index);
		}

		public Image this[int index]
		{
			get
			{
				if (m_imageList is ImageList) return (m_imageList as ImageList).Images[index];
				if (m_imageList is ImageListEx) return (m_imageList as ImageListEx).Images[index];
				return null;
			}
			set
			{
				if (m_imageList is ImageList) (m_imageList as ImageList).Images[index] = value;
				if (m_imageList is ImageListEx) (m_imageList as ImageListEx).Images[index] = value;
			}
		}

		public int Count
		{
			get
			{
				if (m_imageList is ImageList) return (m_imageList as ImageList).Images.Count;
				if (m_imageList is ImageListEx) return (m_imageList as ImageListEx).Images.Count;
				return 0;
			}
		}

		public IEnumerator GetEnumerator()
		{
			if (m_imageList is ImageList) return (m_imageList as ImageList).Images.GetEnumerator();
			if (m_imageList is ImageListEx) return (m_imageList as ImageListEx).Images.GetEnumerator();
			// When the component is of neither type, this returns null rather than an enumerator
			// over no items.
			return null;
		}

		#region IList Members

		/// <summary>
		/// The reported index is Count - 1, the last position after an append. With an unsupported
		/// component nothing is added, and Count is 0, so this returns -1.
		/// </summary>
		int System.Collections.IList.Add(object value)
		{
			Add(value as Image);
			return Count - 1;
		}

		void System.Collections.IList.Clear()
		{
			Clear();
		}

		bool System.Collections.IList.Contains(object value)
		{
			return Contains(value as Image);
		}

		int System.Collections.IList.IndexOf(object value)
		{
			return IndexOf(value as Image);
		}

		void System.Collections.IList.Insert(int index, object value)
		{
			Insert(index, value as Image);
		}

		bool System.Collections.IList.IsFixedSize
		{
			get
			{
				// Fixed-size status is read from each collection's own IList implementation
				// instead of being assumed.
				if (m_imageList is ImageList) return ((IList)(m_imageList as ImageList).Images).IsFixedSize;
				if (m_imageList is ImageListEx) return ((IList)(m_imageList as ImageListEx).Images).IsFixedSize;
				return false;
			}
		}

		bool System.Collections.IList.IsReadOnly
		{
			get { return IsReadOnly; }
		}

		void System.Collections.IList.Remove(object value)
		{
			Remove(value as Image);
		}

		void System.Collections.IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}

		object System.Collections.IList.this[int index]
		{
			get
			{
				return this[index];
			}
			set
			{
				// A value that is not an Image becomes null before it is assigned to the slot.
				this[index] = value as Image;
			}
		}

		#endregion

		#region ICollection Members

		void System.Collections.ICollection.CopyTo(Array array, int index)
		{
			// Items are copied straight from the wrapped collection into array starting at index,
			// and nothing is copied for an unsupported component.
			if (m_imageList is ImageList) ((ICollection)(m_imageList as ImageList).Images).CopyTo(array, index);
			if (m_imageList is ImageListEx) ((ICollection)(m_imageList as ImageListEx).Images).CopyTo(array, index);
		}

		int System.Collections.ICollection.Count
		{
			get { return Count; }
		}

		bool System.Collections.ICollection.IsSynchronized
		{
			get
			{
				if (m_imageList is ImageList) return ((ICollection)(m_imageList as ImageList).Images).IsSynchronized;
				if (m_imageList is ImageListEx) return ((ICollection)(m_imageList as ImageListEx).Images).IsSynchronized;
				return false;
			}
		}

		object System.Collections.ICollection.SyncRoot
		{
			get
			{
				// This returns the wrapped collection's own SyncRoot, so locking on it locks the
				// same object that other users of that collection lock on.
				if (m_imageList is ImageList) return ((ICollection)(m_imageList as ImageList).Images).SyncRoot;
				if (m_imageList is ImageListEx) return ((ICollection)(m_imageList as ImageListEx).Images).SyncRoot;
				return null;
			}
		}

		#endregion

		#region IEnumerable Members

		IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		#endregion
	}
}
