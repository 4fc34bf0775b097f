/*
 * Wraps a Win32 file handle. The two Create overloads open a file by its extended path through
 * CreateFileW, and one of them also sizes the file by moving the pointer to Size and calling
 * SetEndOfFile. SetPosition, FlushBuffer, Close and Delete then act on that stored handle. Any
 * call to Create marks the instance so that Dispose deletes the file at MyPath instead of only
 * closing it. MySize holds the size requested at creation and returns to zero whenever the handle
 * is closed.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
namespace IOSystem
{
	public partial class IOBinaryFile : IDisposable
	{
		/// <summary>
		/// Null while no file is open; a failed CreateFileW result is never stored here, so HasOpen
		/// is true only after a successful open.
		/// </summary>
		internal unsafe void* MyHandle;

		internal string MyPath;

		internal long MySize;

		internal bool MyUseCreate;

		public unsafe bool HasOpen
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return (nint)MyHandle != 0;
			}
		}

		public long Size
		{
			get
			{
				return MySize;
			}
		}

		public string Path
		{
			get
			{
				return MyPath;
			}
		}

		public IOBinaryFile()
		{
		}

		private void DisposeManaged()
		{
			ReleaseFile();
		}

		private unsafe void ReleaseFile()
		{
			// Once either Create has run, releasing deletes the file; Delete returns false without
			// deleting when Close has already cleared the handle.
			if (MyUseCreate)
			{
				Delete();
				return;
			}
			if (MyHandle != null)
			{
				NativeMethods.CloseHandle(MyHandle);
				MyHandle = null;
				MySize = 0L;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Create(string FilePath, long Size)
		{
			if (MyHandle != null)
			{
				NativeMethods.CloseHandle(MyHandle);
				MyHandle = null;
				MySize = 0L;
			}
			MyUseCreate = true;
			// Clearing the path first means a null or empty FilePath leaves no earlier path for a
			// later Delete to use.
			MyPath = string.Empty;
			if (FilePath != null && FilePath != string.Empty)
			{
				string extendedPath = IODirectory.GetExtendedPath(FilePath);
				MyPath = extendedPath;
				IntPtr FieldPtr = Marshal.StringToHGlobalUni(extendedPath);
				void* Handle = NativeMethods.CreateFileW((char*)FieldPtr.ToPointer(), 3221225472u, 3u, null, 2u, 128u, null);
				// The unmanaged copy of the path is needed only for the CreateFileW call, so it is
				// freed right after.
				Marshal.FreeHGlobal(FieldPtr);
				if ((nint)Handle == -1)
				{
					return false;
				}
				MyHandle = Handle;
				MySize = Size;
				// Moving the pointer to Size and then calling SetEndOfFile sets the file length;
				// for example, Size 4096 gives a 4096-byte file with the pointer left at offset
				// 4096.
				if (!SetPosition(Size))
				{
					return false;
				}
				if (NativeMethods.SetEndOfFile(Handle) == 0)
				{
					Delete();
					return false;
				}
				return true;
			}
			else
			{
				return false;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Create(string FilePath)
		{
			if (MyHandle != null)
			{
				NativeMethods.CloseHandle(MyHandle);
				MyHandle = null;
				MySize = 0L;
			}
			MyUseCreate = true;
			MyPath = string.Empty;
			if (FilePath != null && FilePath != string.Empty)
			{
				string extendedPath = IODirectory.GetExtendedPath(FilePath);
				MyPath = extendedPath;
				IntPtr FieldPtr = Marshal.StringToHGlobalUni(extendedPath);
				void* Handle = NativeMethods.CreateFileW((char*)FieldPtr.ToPointer(), 3221225472u, 3u, null, 2u, 128u, null);
				Marshal.FreeHGlobal(FieldPtr);
				if ((nint)Handle == -1)
				{
					return false;
				}
				MyHandle = Handle;
				// Without a size, the file keeps the length CreateFileW gave it, and MySize stays
				// 0.
				MySize = 0L;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Moves the file pointer to Position bytes from the start of the file.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetPosition(long Position)
		{
			return MyHandle != null && NativeMethods.SetFilePointerEx(MyHandle, Position, null, 0u) != 0;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool FlushBuffer()
		{
			return MyHandle != null && NativeMethods.FlushFileBuffers(MyHandle) != 0;
		}

		public unsafe void Close()
		{
			if (MyHandle != null)
			{
				NativeMethods.CloseHandle(MyHandle);
				MyHandle = null;
				MySize = 0L;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Delete()
		{
			if (MyHandle == null)
			{
				return false;
			}
			else
			{
				NativeMethods.CloseHandle(MyHandle);
				MyHandle = null;
				MySize = 0L;
				// The handle is closed before DeleteFileW is called, and the path buffer is freed
				// on both the success and failure branches.
				IntPtr FieldPtr = Marshal.StringToHGlobalUni(MyPath);
				if (NativeMethods.DeleteFileW((char*)FieldPtr.ToPointer()) != 0)
				{
					Marshal.FreeHGlobal(FieldPtr);
					return true;
				}
				else
				{
					Marshal.FreeHGlobal(FieldPtr);
					return false;
				}
			}
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			// Both branches release the file in the same way, so a created file is deleted whether
			// or not disposing is true.
			if (disposing)
			{
				ReleaseFile();
				return;
			}
			ReleaseFile();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
