using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// Overwrites a file in place, chunk by chunk. Each pass runs over the whole file from its
	/// start and gives every byte a value other than the one it held.
	/// </summary>
	public class IOShredder
	{
		private unsafe void* MyHandle;
		private unsafe byte* pBuffer;
		private uint MyBufferSize;
		private long MySize;
		private long MyPosition;
		private int MyPassCount;
		private int MyPass;
		private Random MyRandom = new Random();

		public long Size { get { return MySize; } }

		/// <summary>
		/// Bytes of the current pass written so far.
		/// </summary>
		public long Position { get { return MyPosition; } }

		public bool HasNext { get { return MyPass < MyPassCount && MySize > 0; } }

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool OpenFile(string FilePath)
		{
			Release();
			if (FilePath == null || FilePath == string.Empty)
			{
				return false;
			}
			IntPtr FieldPtr = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(FilePath));
			// GENERIC_READ | GENERIC_WRITE, no sharing, OPEN_EXISTING.
			void* Handle = NativeMethods.CreateFileW((char*)FieldPtr.ToPointer(), 0xC0000000, 0, null, 3, 128, null);
			Marshal.FreeHGlobal(FieldPtr);
			if ((nint)Handle == -1)
			{
				return false;
			}
			MyHandle = Handle;
			long FileSize;
			if (NativeMethods.GetFileSizeEx(Handle, &FileSize) == 0)
			{
				Release();
				return false;
			}
			MySize = FileSize;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Install(int PassCount, int BufferSize)
		{
			if (pBuffer != null)
			{
				NativeMethods.free(pBuffer);
				pBuffer = null;
			}
			if (BufferSize < 1)
			{
				return false;
			}
			pBuffer = (byte*)NativeMethods.malloc((nuint)BufferSize);
			if (pBuffer == null)
			{
				return false;
			}
			MyBufferSize = (uint)BufferSize;
			MyPassCount = PassCount;
			MyPass = 0;
			MyPosition = 0;
			return true;
		}

		/// <summary>
		/// Writes the next chunk of at most the buffer size; a pass that has reached the end of the
		/// file starts again at 0.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool RunNext()
		{
			if (MyHandle == null || pBuffer == null || !HasNext)
			{
				return false;
			}
			if (MyPosition == MySize)
			{
				MyPosition = 0;
			}
			uint Count = MyBufferSize;
			if (MySize - MyPosition < Count)
			{
				Count = (uint)(MySize - MyPosition);
			}
			uint Done;
			if (NativeMethods.SetFilePointerEx(MyHandle, MyPosition, null, 0) == 0 || NativeMethods.ReadFile(MyHandle, pBuffer, Count, &Done, null) == 0 || Done != Count)
			{
				return false;
			}
			for (uint i = 0; i < Count; i++)
			{
				byte Value = (byte)MyRandom.Next(256);
				pBuffer[i] = Value == pBuffer[i] ? (byte)~Value : Value;
			}
			if (NativeMethods.SetFilePointerEx(MyHandle, MyPosition, null, 0) == 0 || NativeMethods.WriteFile(MyHandle, pBuffer, Count, &Done, null) == 0 || Done != Count)
			{
				return false;
			}
			MyPosition += Count;
			if (MyPosition == MySize)
			{
				MyPass += 1;
			}
			return true;
		}

		/// <summary>
		/// Flushes and closes the file and frees the buffer; true when both the flush and the close
		/// succeed.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Close()
		{
			if (MyHandle == null)
			{
				Release();
				return false;
			}
			bool Value = NativeMethods.FlushFileBuffers(MyHandle) != 0;
			Value = NativeMethods.CloseHandle(MyHandle) != 0 && Value;
			MyHandle = null;
			Release();
			return Value;
		}

		public unsafe void Release()
		{
			if (MyHandle != null)
			{
				NativeMethods.CloseHandle(MyHandle);
				MyHandle = null;
			}
			if (pBuffer != null)
			{
				NativeMethods.free(pBuffer);
				pBuffer = null;
			}
			MySize = 0;
			MyPosition = 0;
			MyPassCount = 0;
			MyPass = 0;
		}
	}
}
