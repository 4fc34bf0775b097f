/*
 * A fixed-capacity byte buffer from malloc, with a write end and a read cursor. MySize counts the
 * bytes written and grows with each Set call. MyIndex is the read position: it moves forward with
 * each Get call and stops at MySize. MyMemorySize is the capacity and stays the same until
 * Release. Failed calls return false, 0 or null and set Error, which stays set until Reset or
 * Release clears it, so callers should check Error after a run of calls.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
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
				return pMemory != null;
			}
		}

		public unsafe IntPtr Memory
		{
			get
			{
				return new IntPtr(pMemory);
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
			// Setting Size also moves the read cursor to the same point, so the content up to
			// there counts as already read. Values above the capacity are clamped.
			set
			{
				if (value > MyMemorySize)
				{
					value = MyMemorySize;
				}
				MyIndex = value;
				MySize = value;
			}
		}

		public IOFileProtectedError Error
		{
			get
			{
				return MyError;
			}
		}

		/// <summary>
		/// Size is the length already counted as written; it is clamped to MemorySize, and the read
		/// cursor starts at that end. Example: Size 20 and MemorySize 16 give a 16-byte buffer with
		/// MySize and MyIndex both at 16. A zero MemorySize or a failed malloc leaves pMemory null
		/// and sets Error to MemoryNoAllocate.
		/// </summary>
		public unsafe IOFileProtectedMemory(uint Size, uint MemorySize)
		{
			if (MemorySize == 0)
			{
				MyError = IOFileProtectedError.MemoryNoAllocate;
				return;
			}
			pMemory = (byte*)NativeMethods.malloc(MemorySize);
			if (pMemory == null)
			{
				MyError = IOFileProtectedError.MemoryNoAllocate;
				return;
			}
			MyMemorySize = MemorySize;
			if (Size > MemorySize)
			{
				Size = MemorySize;
			}
			MyIndex = Size;
			MySize = Size;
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
			// Both are clamped to the capacity and Index then to Size, so GetByte reaches its
			// equality stop.
			if (Index > MyMemorySize)
			{
				Index = MyMemorySize;
			}
			if (Size > MyMemorySize)
			{
				Size = MyMemorySize;
			}
			if (Index > Size)
			{
				Index = Size;
			}
			MyIndex = Index;
			MySize = Size;
			MyError = IOFileProtectedError.Nothing;
		}

		/// <summary>
		/// Empties the buffer for reuse without freeing its memory.
		/// </summary>
		public void Reset()
		{
			MyIndex = 0u;
			MySize = 0u;
			MyError = IOFileProtectedError.Nothing;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetByte(byte Value)
		{
			// The buffer is full when MySize equals the capacity, and nothing is written then.
			if (MySize == MyMemorySize)
			{
				MyError = IOFileProtectedError.MemorySize;
				return false;
			}
			pMemory[MySize] = Value;
			MySize += 1;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetSByte(sbyte Value)
		{
			if (MySize == MyMemorySize)
			{
				MyError = IOFileProtectedError.MemorySize;
				return false;
			}
			pMemory[MySize] = (byte)Value;
			MySize += 1;
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetStringChar(string Value)
		{
			// Each char keeps only its low byte, so one byte is written per char. Room for the
			// whole string is checked before any byte is written, so a failure writes nothing. A
			// null or empty string writes nothing and returns true.
			if (Value != null && Value != string.Empty)
			{
				if ((uint)(Value.Length + (int)MySize) > MyMemorySize)
				{
					MyError = IOFileProtectedError.MemorySize;
					return false;
				}
				for (int i = 0; i < Value.Length; i++)
				{
					pMemory[MySize] = (byte)Value[i];
					MySize += 1;
				}
				return true;
			}
			return true;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool SetStringUnicode(string Value)
		{
			if (Value != null && Value != string.Empty)
			{
				// Writes two bytes per char, copied as UTF-16. Example: "ab" with MySize 4 needs 4
				// more bytes, so any capacity under 8 fails.
				if ((uint)(Value.Length * 2 + (int)MySize) > MyMemorySize)
				{
					MyError = IOFileProtectedError.MemorySize;
					return false;
				}
				Marshal.Copy(Value.ToCharArray(), 0, new IntPtr(pMemory + MySize), Value.Length);
				MySize += (uint)(Value.Length * 2);
				return true;
			}
			return true;
		}

		public unsafe byte GetByte()
		{
			// A result of 0 here cannot be told apart from a stored zero byte; check Error for
			// MemoryIndex.
			if (MyIndex == MySize)
			{
				MyError = IOFileProtectedError.MemoryIndex;
				return 0;
			}
			return pMemory[MyIndex++];
		}

		public unsafe sbyte GetSByte()
		{
			if (MyIndex == MySize)
			{
				MyError = IOFileProtectedError.MemoryIndex;
				return 0;
			}
			return (sbyte)pMemory[MyIndex++];
		}

		public unsafe string GetStringChar(uint Length)
		{
			if (Length == 0)
			{
				return string.Empty;
			}
			// Length counts bytes, and the read must end at or before MySize.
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
			// Length is in bytes, and one char is read for every two bytes. An odd Length such as
			// 5 gives 2 chars but moves the cursor by 5.
			if (MyIndex + Length > MySize)
			{
				MyError = IOFileProtectedError.MemorySize;
				return null;
			}
			string result = new string((char*)(pMemory + MyIndex), 0, (int)(Length >> 1));
			MyIndex += Length;
			return result;
		}

		/// <summary>
		/// Returns the byte count a string needs and whether one byte per char is enough. Any char
		/// above 0xFF switches the result to two bytes per char. Example: "abc" gives 3 with
		/// UseChar true, and "aΩ" gives 4 with UseChar false. A null or empty string gives 0 and
		/// true.
		/// </summary>
		public static uint GetStringLength(string Value, ref bool UseChar)
		{
			if (Value != null && Value != string.Empty)
			{
				for (int i = 0; i < Value.Length; i++)
				{
					if (Value[i] > 0xFF)
					{
						UseChar = false;
						return (uint)(Value.Length * 2);
					}
				}
				UseChar = true;
				return (uint)Value.Length;
			}
			UseChar = true;
			return 0u;
		}

		/// <summary>
		/// With disposing true or false, the same Release frees the buffer.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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
