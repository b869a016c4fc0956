using System;
using System.Runtime.InteropServices;

namespace Renvaren.Drawing.Imaging
{
	/// <summary>
	/// Slot order follows the native vtable. Keep the entries declared without parameters so that
	/// the later methods stay on their own slots.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown),
		Guid("327ABDAC-072B-11D3-9D7B-0000F81EF32E")]
	//Defines the basic methods that are used to configure an encoder object and generate 
	//(encode) a new image stream based on a supplied ImageSink.
	internal interface IImageEncoder
	{
		// Initializes the ImageEncoder object.
		int InitEncoder();

		// Terminates the ImageEncoder object.
		int TerminateEncoder();

		// Gets a pointer to an ImageSink object.
		int GetEncodeSink(ref System.IntPtr sink);

		// Sets the frame dimensions for an ImageEncoder object.
		int SetFrameDimension();

		// Gets a UINT representing the size (in bytes) of the encoder parameter list.
		int GetEncoderParameterListSize();

		// Gets an image encoder parameter list supported by an ImageEncoder object.
		int GetEncoderParameterList();

		// Sets the image encoder parameters for an ImageEncoder object.
		int SetEncoderParameters();
	}
}
