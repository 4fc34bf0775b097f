/*
 * Holds a native file handle together with its path, a position, a size and an error state. The
 * fields are internal and are set outside this class. Close closes the handle and resets the
 * position, size and error. Delete closes the handle and then deletes the file, and Dispose closes
 * the handle.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
	public class IOFileProtectedHandle : IDisposable
	{
		internal unsafe void* MyHandle;

		internal ulong MyPosition;

		internal ulong MySize;

		internal string MyFilePath;

		internal IOFileProtectedError MyError;

		public unsafe bool HasHandle
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyHandle != null;
			}
		}

		public unsafe IntPtr Handle
		{
			get
			{
				return new IntPtr(MyHandle);
			}
		}

		public string FilePath
		{
			get
			{
				return MyFilePath;
			}
		}

		public ulong Position
		{
			get
			{
				return MyPosition;
			}
		}

		public ulong Size
		{
			get
			{
				return MySize;
			}
		}

		public IOFileProtectedError Error
		{
			get
			{
				return MyError;
			}
		}

		public IOFileProtectedHandle(string FilePath)
		{
			MyFilePath = FilePath;
		}

		/// <summary>
		/// Returns false when no handle is open. The result of CloseHandle is ignored, and the
		/// state is reset either way.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Close()
		{
			if (MyHandle == null)
			{
				return false;
			}
			NativeMethods.CloseHandle(MyHandle);
			MyHandle = null;
			MyPosition = 0uL;
			MySize = 0uL;
			MyError = IOFileProtectedError.Nothing;
			return true;
		}

		/// <summary>
		/// The file is deleted only when Close found an open handle. With no handle open, the file
		/// is left alone and false is returned.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Delete()
		{
			if (!Close())
			{
				return false;
			}
			return IOFile.Delete(MyFilePath);
		}

		/// <summary>
		/// Returns false when there is no handle; otherwise returns true when FlushFileBuffers
		/// succeeds.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool FlushBuffer()
		{
			if (MyHandle == null)
			{
				return false;
			}
			return NativeMethods.FlushFileBuffers(MyHandle) != 0;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				Close();
				return;
			}
			Close();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
