/*
 * IOMemoryPointer is a view over native memory it never allocates or frees: a start address, an
 * offset and a byte size, left all zero when its arguments are rejected. GetStream copies the view
 * into a managed MemoryStream. IOMemory reads the available physical memory once, when the type is
 * first used.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.IO;

namespace IOSystem
{
	public struct IOMemoryPointer
	{
		internal unsafe Byte* pMem;
		internal long MyOffset;
		internal long MyByteSize;

		public unsafe bool HasMemory
		{
			get { return pMem != null; }
		}

		public unsafe IntPtr Memory
		{
			get { return ((IntPtr)pMem); }
		}

		public long Offset
		{
			get	{ return this.MyOffset; }
		}
		public long ByteSize
		{
			get { return this.MyByteSize; }
		}

		public unsafe IOMemoryPointer(IntPtr Memory, Int64 Offset, Int64 ByteSize)
			: this()
		{
			if (Offset >= 0 && ByteSize > 0)
			{
				Byte* p = ((Byte*)Memory.ToPointer());

				if (p != null)
				{
					this.pMem = (Byte*)(Offset + p);
					this.MyOffset = Offset;
					this.MyByteSize = ByteSize;
				}
			}
		}

		public unsafe IOMemoryPointer(IntPtr Memory, Int64 ByteSize)
			: this()
		{
			if (ByteSize > 0)
			{
				Byte* p = ((Byte*)Memory.ToPointer());

				if (p != null)
				{
					this.pMem = p;
					this.MyByteSize = ByteSize;
				}
			}
		}

		/// <summary>
		/// Offset is added to this view's own address, which already includes its offset, while the
		/// new view's Offset records only the step from this view: a view at base+100 with
		/// GetSubPointer(20, 8) points at base+120 with Offset 20.
		/// </summary>
		public unsafe IOMemoryPointer GetSubPointer(Int64 Offset, Int64 ByteSize)
		{
			IOMemoryPointer p = new IOMemoryPointer();

			byte* lpMyMem = ((Byte*)Memory.ToPointer());

			if (Offset >= 0 && ByteSize > 0)
			{
				if (lpMyMem != null)
				{
					p.pMem = (Byte*)(Offset + lpMyMem);
					p.MyOffset = Offset;
					p.MyByteSize = ByteSize;
				}
			}

			return p;
		}

		public unsafe IOMemoryPointer GetSubPointer(Int32 Offset, Int32 ByteSize)
		{
			IOMemoryPointer p = new IOMemoryPointer();

			byte* lpMyMem = ((Byte*)Memory.ToPointer());

			Int64 ByteSize64 = ByteSize;
			Int64 Offset64 = Offset;
			if (Offset64 >= 0 && ByteSize64 > 0)
			{
				if (lpMyMem != null)
				{
					p.pMem = (Byte*)(Offset64 + lpMyMem);
					p.MyOffset = Offset64;
					p.MyByteSize = ByteSize64;
				}
			}
			return p;
		}

		public unsafe void SetEmpty()
		{
			this.pMem = null;
			this.MyByteSize = 0;
			this.MyOffset = 0;
		}

		public unsafe MemoryStream GetStream()
		{
			Byte* p = pMem;
			if (p == null)
				return null;

			// The copied array is independent of the native memory, so the returned stream stays
			// usable after the block is freed.
			Byte[] data = new Byte[MyByteSize];

			Marshal.Copy(new IntPtr(p), data, 0, (int)MyByteSize);

			return new MemoryStream(data);
		}

	};

	public class IOMemory
	{
		static private UInt64 MyUnusedPhyscialMemory;
		static private UInt64 MyVariationPhyscialMemory;

		static unsafe IOMemory()
		{
			_MEMORYSTATUSEX Status = default(_MEMORYSTATUSEX);
			// GlobalMemoryStatusEx requires dwLength set to the struct size before the call; if
			// the call fails the value stays 0.
			Status.dwLength = (UInt32)sizeof(_MEMORYSTATUSEX);
			if (NativeMethods.GlobalMemoryStatusEx(&Status) != 0)
			{
				MyUnusedPhyscialMemory = Status.ullAvailPhys;
			}
		}

		static public Int64 UnusedPhyscialMemory { get { return (Int64)MyUnusedPhyscialMemory; } }

	};
}
