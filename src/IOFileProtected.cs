using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// A file opened for reading whose bytes are handed out in order, for drag-and-drop requests.
	/// </summary>
	public class IOFileProtected : IOFileProtectedHandle
	{
		private object MyLock = new object();

		public unsafe IOFileProtected(string FilePath) : base(FilePath)
		{
			if (FilePath == null || FilePath == string.Empty)
			{
				MyError = IOFileProtectedError.FileNoOpen;
				return;
			}
			IntPtr FieldPtr = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(FilePath));
			// GENERIC_READ, FILE_SHARE_READ, OPEN_EXISTING.
			void* Handle = NativeMethods.CreateFileW((char*)FieldPtr.ToPointer(), 0x80000000, 1, null, 3, 128, null);
			Marshal.FreeHGlobal(FieldPtr);
			long FileSize;
			if ((nint)Handle == -1)
			{
				MyError = IOFileProtectedError.FileNoOpen;
				return;
			}
			if (NativeMethods.GetFileSizeEx(Handle, &FileSize) == 0)
			{
				NativeMethods.CloseHandle(Handle);
				MyError = IOFileProtectedError.FileNoOpen;
				return;
			}
			MyHandle = Handle;
			MySize = (ulong)FileSize;
		}

		/// <summary>
		/// Reads the next Count bytes into Memory + MemoryOffset: OK when all came, Nothing for a
		/// Count of 0, otherwise the error, which Error also keeps.
		/// </summary>
		public unsafe IOFileProtectedError LoadMemory(IntPtr Memory, uint Count, ulong MemoryOffset)
		{
			if (Count == 0)
			{
				return IOFileProtectedError.Nothing;
			}
			if (MyHandle == null)
			{
				MyError = IOFileProtectedError.FileNoOpen;
				return MyError;
			}
			uint Done = 0;
			int Ret = NativeMethods.ReadFile(MyHandle, (byte*)Memory.ToPointer() + MemoryOffset, Count, &Done, null);
			MyPosition += Done;
			if (Ret == 0 || Done != Count)
			{
				MyError = IOFileProtectedError.FileNoRead;
				return MyError;
			}
			MyError = IOFileProtectedError.OK;
			return MyError;
		}

		/// <summary>
		/// LoadMemory for calls from several threads.
		/// </summary>
		public IOFileProtectedError LoadMemoryThreadSave(IntPtr Memory, uint Count, ulong MemoryOffset)
		{
			lock (MyLock)
			{
				return LoadMemory(Memory, Count, MemoryOffset);
			}
		}
	}
}
