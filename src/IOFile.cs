using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// Static file helpers; every path goes to Windows in its \\?\ form.
	/// </summary>
	public class IOFile
	{
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool Delete(string FilePath)
		{
			if (FilePath == null || FilePath == string.Empty)
			{
				return false;
			}
			IntPtr FieldPtr = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(FilePath));
			int Ret = NativeMethods.DeleteFileW((char*)FieldPtr.ToPointer());
			Marshal.FreeHGlobal(FieldPtr);
			return Ret != 0;
		}

		/// <summary>
		/// True only for an existing file; a folder gives false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool Exists(string FilePath)
		{
			if (FilePath == null || FilePath == string.Empty)
			{
				return false;
			}
			IntPtr FieldPtr = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(FilePath));
			uint Attribute = NativeMethods.GetFileAttributesW((char*)FieldPtr.ToPointer());
			Marshal.FreeHGlobal(FieldPtr);
			// 0x10 is FILE_ATTRIBUTE_DIRECTORY.
			return Attribute != uint.MaxValue && (Attribute & 0x10) == 0;
		}

		/// <summary>
		/// Moves or renames a file; fails when the destination exists.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe bool Move(string SourceFilePath, string DestFilePath)
		{
			if (SourceFilePath == null || SourceFilePath == string.Empty || DestFilePath == null || DestFilePath == string.Empty)
			{
				return false;
			}
			IntPtr FieldPtr1 = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(SourceFilePath));
			IntPtr FieldPtr2 = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(DestFilePath));
			int Ret = NativeMethods.MoveFileW((char*)FieldPtr1.ToPointer(), (char*)FieldPtr2.ToPointer());
			Marshal.FreeHGlobal(FieldPtr1);
			Marshal.FreeHGlobal(FieldPtr2);
			return Ret != 0;
		}
	}
}
