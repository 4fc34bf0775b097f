using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// A malloc'd buffer where MySize is the write end and MyIndex the read cursor; reads stop at
	/// MySize, writes at MyMemorySize.
	/// </summary>
	public class IOFileProtectedMemory : IDisposable
	{
		private unsafe byte* pMemory;

		private uint MyIndex;

		private uint MySize;

		private uint MyMemorySize;

		private IOFileProtectedError MyError;

		public unsafe bool HasMemory
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				int result;
				if (pMemory != null)
				{
					result = 1;
				}
				else
				{
					int num = 0;
					result = num;
				}
				return result != 0;
			}
		}

		public unsafe IntPtr Memory
		{
			get
			{
				IntPtr result = new IntPtr(pMemory);
				return result;
			}
		}

		public uint MemorySize
		{
			get
			{
				return MyMemorySize;
			}
		}

		public uint Index
		{
			get
			{
				return MyIndex;
			}
		}

		public uint Size
		{
			get
			{
				return MySize;
			}
			set
			{
				// Index and size both move to the clamped value, so the data can be read back from
				// the end of the valid data.
				uint myMemorySize = MyMemorySize;
				uint num = value;
				if (num > myMemorySize)
				{
					num = myMemorySize;
				}
				MyIndex = num;
				MySize = num;
			}
		}

		public IOFileProtectedError Error
		{
			get
			{
				return MyError;
			}
		}

		public unsafe IOFileProtectedMemory(uint Size, uint MemorySize)
		{
			// A zero capacity fails early with MemoryNoAllocate and leaves the buffer null, so
			// every later Set or Get must check HasMemory.
			if (MemorySize == 0)
			{
				MyError = IOFileProtectedError.MemoryNoAllocate;
				return;
			}
			byte* ptr = (byte*)NativeMethods.malloc(MemorySize);
			pMemory = ptr;
			if (ptr == null)
			{
				MyError = IOFileProtectedError.MemoryNoAllocate;
				return;
			}
			MyMemorySize = MemorySize;
			// Size is clamped to the capacity; for example, Size 50 with a capacity of 32 leaves
			// both Index and Size at 32.
			uint num = Size;
			if (Size > MemorySize)
			{
				num = MemorySize;
			}
			MyIndex = num;
			MySize = num;
		}

		public unsafe void Release()
		{
			if (pMemory != null)
			{
				NativeMethods.free(pMemory);
				pMemory = null;
			}
			MyIndex = 0u;
			MySize = 0u;
			MyMemorySize = 0u;
			MyError = IOFileProtectedError.Nothing;
		}

		public void Reset(uint Index, uint Size)
		{
			uint myMemorySize = MyMemorySize;
			uint num = Index;
			// Both are clamped to the capacity and Index then to Size, so GetByte reaches its
			// equality stop.
			if (num > myMemorySize)
			{
				num = myMemorySize;
			}
			uint num2 = Size;
			if (num2 > myMemorySize)
			{
				num2 = myMemorySize;
			}
			if (num > num2)
			{
				num = num2;
			}
			MyIndex = num;
			MySize = num2;
			MyError = IOFileProtectedError.Nothing;
		}

		public void Reset()
		{
			MyIndex = 0u;
			MySize = 0u;
			MyError = IOFileProtectedError.Nothing;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetByte(byte Value)
		{
			uint mySize = MySize;
			// The equality check works only because MySize never passes MyMemorySize.
			if (mySize == MyMemorySize)
			{
				MyError = IOFileProtectedError.MemorySize;
				return false;
			}
			pMemory[mySize] = Value;
			MySize += 1;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetSByte(sbyte Value)
		{
			uint mySize = MySize;
			if (mySize == MyMemorySize)
			{
				MyError = IOFileProtectedError.MemorySize;
				return false;
			}
			pMemory[mySize] = (byte)Value;
			MySize += 1;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetStringChar(string Value)
		{
			if (Value != null && !(Value == string.Empty))
			{
				// One byte per char; each char keeps only its low 8 bits, so text longer than a
				// byte per char is cut down.
				if ((uint)(Value.Length + (int)MySize) > MyMemorySize)
				{
					MyError = IOFileProtectedError.MemorySize;
					return false;
				}
				int num = 0;
				if (0 < Value.Length)
				{
					do
					{
						*(sbyte*)(pMemory + MySize) = unchecked((sbyte)Value[num]);
						MySize += 1;
						num++;
					}
					while (num < Value.Length);
				}
				return true;
			}
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetStringUnicode(string Value)
		{
			if (Value != null && !(Value == string.Empty))
			{
				uint mySize = MySize;
				// Two bytes per UTF-16 char; for example, 5 chars need 10 free bytes.
				if ((uint)(Value.Length * 2 + (int)mySize) > MyMemorySize)
				{
					MyError = IOFileProtectedError.MemorySize;
					return false;
				}
				IntPtr destination = new IntPtr(pMemory + mySize);
				Marshal.Copy(Value.ToCharArray(0, Value.Length), 0, destination, Value.Length);
				MySize = (uint)(Value.Length * 2) + MySize;
				return true;
			}
			return true;
		}

		public unsafe byte GetByte()
		{
			uint myIndex = MyIndex;
			// Reaching the end returns 0 and sets the error, so a 0 data byte is told apart only
			// through Error.
			if (myIndex == MySize)
			{
				MyError = IOFileProtectedError.MemoryIndex;
				return 0;
			}
			byte result = pMemory[myIndex];
			MyIndex = myIndex + 1;
			return result;
		}

		public unsafe sbyte GetSByte()
		{
			uint myIndex = MyIndex;
			if (myIndex == MySize)
			{
				MyError = IOFileProtectedError.MemoryIndex;
				return 0;
			}
			sbyte result = unchecked((sbyte)pMemory[myIndex]);
			MyIndex = myIndex + 1;
			return result;
		}

		public unsafe string GetStringChar(uint Length)
		{
			if (Length == 0)
			{
				return string.Empty;
			}
			// Length is counted in bytes; if it overruns, the result is null, while a zero length
			// gives an empty string.
			if (MyIndex + Length > MySize)
			{
				MyError = IOFileProtectedError.MemorySize;
				return null;
			}
			string result = new string((sbyte*)(pMemory + MyIndex), 0, (int)Length);
			MyIndex += Length;
			return result;
		}

		public unsafe string GetStringUnicode(uint Length)
		{
			if (Length == 0)
			{
				return string.Empty;
			}
			if (MyIndex + Length > MySize)
			{
				MyError = IOFileProtectedError.MemorySize;
				return null;
			}
			// Length is in bytes, so 10 bytes decode to 5 chars and an odd final byte is skipped
			// while still being consumed.
			string result = new string((char*)(pMemory + MyIndex), 0, (int)(Length >> 1));
			MyIndex += Length;
			return result;
		}

		public static uint GetStringLength(string Value, ref bool UseChar)
		{
			if (Value != null && !(Value == string.Empty))
			{
				int length = Value.Length;
				for (int num = 0; num < length; num++)
				{
					// Any char above 0xFF forces Unicode, which makes the length twice the char
					// count; "abc" gives 3 with UseChar set, and "aé€" gives 6.
					if (Value[num] > 'ÿ')
					{
						UseChar = false;
						return (uint)(length * 2);
					}
				}
				UseChar = true;
				return (uint)length;
			}
			UseChar = true;
			return 0u;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
		{
			if (t)
			{
				Release();
				return;
			}
			Release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
