using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// Member order maps to the native vtable and must be kept. GetImageInfo fills an ImageInfo,
	/// whose field layout has to match the native structure.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		ComVisible(true),
		Guid("327ABDA9-072B-11D3-9D7B-0000F81EF32E")]
	// The Image objects define the interfaces that are used by applications for
	// rendering single images, and have basic rendering operations. Renderable
	// images are extended from this original definition.
	internal interface IImage
	{
		// Returns the physical dimension of the images stored in an Image object 
		// measured in GpUnits.
		int GetPhysicalDimension();
		
		// Gets information about the in-memory image pointed to by the Image object
		// (such as height, width, and flags), and then initializes an ImageInfo
		// structure with that information.
		int GetImageInfo(out ImageInfo imageInfo);

		// Sets the flags in the in-memory image pointer to by an Image object.
		int SetImageFlags(uint flags);

		// Draws an image at a specified location.
		int Draw(IntPtr hdc, ref RECT dstRect, IntPtr srcRect);

		// Passes the data associated with this Image object to an ImageSink object.
		int PushIntoSink(IntPtr sink);

		// Gets a thumbnail representation (image) from the Image object.
		int GetThumbnail(uint thumbWidth, uint thumbHeight, out IImage thumbImage);
	}
}
