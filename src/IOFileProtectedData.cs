/*
 * Holds a moveable global memory block laid out as a 4-byte count followed by data. The block
 * stays locked while it is filled and is exposed through Handle as a GlobalMemory drag medium. The
 * constructor allocates and locks the 4-byte header, and CreateMemory grows the block and relocks
 * it. Unlocked unlocks the block but keeps it allocated, while Release unlocks it and frees it.
 */
using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	public class IOFileProtectedData : IIODragHandle
	{
		private unsafe void* MyMemory;

		private uint MyMemorySize;

		private unsafe uint* pCount;

		private unsafe byte* pMemory;

		private object MyTag;

		public virtual unsafe IntPtr Handle
		{
			get
			{
				return new IntPtr(MyMemory);
			}
		}

		public virtual IODragMediumType HandleType
		{
			get
			{
				return IODragMediumType.GlobalMemory;
			}
		}

		public virtual object Tag
		{
			get
			{
				return MyTag;
			}
			set
			{
				MyTag = value;
			}
		}

		public unsafe IOFileProtectedData()
		{
			// 2 is GMEM_MOVEABLE, so the block must be locked to get an address, and its 4 bytes
			// hold only the count. If allocation fails, every pointer stays null.
			MyMemory = NativeMethods.GlobalAlloc(2u, 4u);
			if (MyMemory != null)
			{
				byte* pBlock = (byte*)NativeMethods.GlobalLock(MyMemory);
				pCount = (uint*)pBlock;
				pMemory = pBlock + 4;
				*pCount = 0;
				MyMemorySize = 4u;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool CreateMemory(uint Size)
		{
			if (pCount == null)
			{
				return false;
			}
			NativeMethods.GlobalUnlock(MyMemory);
			// Example: with 4 bytes held, CreateMemory(10) reallocates the block to 14 bytes,
			// relocks it, and points pMemory at offset 4, the start of the 10 new bytes.
			void* NewMemory = NativeMethods.GlobalReAlloc(MyMemory, MyMemorySize + Size, 0u);
			// If the realloc fails, the old block stays in MyMemory, so Release still frees it,
			// and pCount still points at it.
			if (NewMemory == null)
			{
				return false;
			}
			MyMemory = NewMemory;
			byte* pBlock = (byte*)NativeMethods.GlobalLock(NewMemory);
			pCount = (uint*)pBlock;
			pMemory = pBlock + MyMemorySize;
			MyMemorySize += Size;
			return true;
		}

		public virtual unsafe void Release()
		{
			if (pCount != null)
			{
				NativeMethods.GlobalUnlock(MyMemory);
				pCount = null;
				pMemory = null;
			}
			if (MyMemory != null)
			{
				NativeMethods.GlobalFree(MyMemory);
				MyMemory = null;
			}
		}

		/// <summary>
		/// After this call the pointers are null, so CreateMemory returns false, while Handle still
		/// returns the block.
		/// </summary>
		public unsafe void Unlocked()
		{
			if (pCount != null)
			{
				NativeMethods.GlobalUnlock(MyMemory);
				pCount = null;
				pMemory = null;
			}
		}
	}
}
