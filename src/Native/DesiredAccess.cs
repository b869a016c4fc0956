namespace Renvaren.Drawing.Imaging
{
	internal enum DesiredAccess : uint
	{
		// Generic read access. Required to read the contents of a file. When combining this flag with 
		// GENERIC_WRITE, use the bitwise-OR (|) operator to combine the flags.
		GENERIC_READ    = 0x80000000,

		// Generic write access. Required to write to a file. A process can write to a file without having 
		// read access. When combining this flag with GENERIC_READ, use the bitwise-OR (|) operator to 
		// combine the flags.
		GENERIC_WRITE   = 0x40000000,
	}
}
