/*
 * Owns one native byte block from NativeMethods.malloc and reports its address and byte count in
 * signed and unsigned 32- and 64-bit forms. A block exists only when the constructor's size is
 * above zero, fits in 32 bits and the allocation returns non-null; otherwise the pointer and size
 * stay zero and HasMemory is false. Release and both Dispose paths free the block and zero the
 * pointer and size, so repeating a release does nothing.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
		public class IOFileMemory : IDisposable
		{
				private unsafe Byte* pMem;
				private UInt64 MySize;

				public unsafe bool HasMemory
				{
						get { return pMem != null; }
				}

				public bool HasSLargeSize
				{
						get { return MySize > 2147483647; }
				}

				public bool HasULargeSize
				{
						get { return MySize > 4294967295; }
				}

				public unsafe IntPtr Memory
				{
						get { return ((IntPtr)pMem); }
				}

				public UInt32 USize { get { return (UInt32)MySize; } }

				public Int32 SSize { get { return (Int32)MySize; } }

				public UInt64 ULargeSize { get { return MySize; } }

				public Int64 SLargeSize { get { return (Int64)MySize; } }

				/// <summary>
				/// Example: Size 4294967296 narrows to 0 in size32, the round-trip comparison
				/// fails, and no allocation is made.
				/// </summary>
				public unsafe IOFileMemory(Int64 Size)
				{
						if (Size > 0)
						{
								UInt32 size32 = (UInt32)Size;
								if ((Int64)size32 == Size)
								{
										this.pMem = (Byte*)NativeMethods.malloc(size32);
										if (this.pMem != null)
										{
												this.MySize = (UInt64)Size;
										}
								}
						}
				}

				public unsafe IOFileMemory(UInt64 Size)
				{
						if (Size != 0)
						{
								UInt32 size32 = (UInt32)Size;
								if (size32 == Size)
								{
										this.pMem = (Byte*)NativeMethods.malloc(size32);
										if (this.pMem != null)
										{
												this.MySize = Size;
										}
								}
						}
				}

				private unsafe void ReleaseOnDestroy()
				{
						Byte* p = pMem;
						if (p != null)
						{
								NativeMethods.free(p);
								pMem = null;
								MySize = 0;
						}
				}

				private unsafe void ReleaseOnFinalize()
				{
						Byte* p = pMem;
						if (p != null)
						{
								NativeMethods.free(p);
								pMem = null;
								MySize = 0;
						}
				}

				private String GetExtendedPath(String FilePath)
				{
						if (FilePath.StartsWith("\\\\?\\"))
								return FilePath;

						return "\\\\?\\" + FilePath;
				}

				public unsafe void Release()
				{
						Byte* p = pMem;
						if (p != null)
						{
								NativeMethods.free(p);
								pMem = null;
								MySize = 0;
						}
				}

				/// <summary>
				/// Returns the address Index bytes into the block, or IntPtr.Zero when Index is at
				/// or past the end; with size 16, Index 15 is valid and 16 is not. With no block
				/// MySize is 0, so every index gives IntPtr.Zero.
				/// </summary>
				public unsafe IntPtr GetMemory(UInt64 Index)
				{
						if (MySize <= Index)
								return IntPtr.Zero;

						return new IntPtr(pMem + Index);
				}

				[HandleProcessCorruptedStateExceptions]
				protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
				{
						if (disposing)
						{
								Byte* p = pMem;
								if (p != null)
								{
										NativeMethods.free(p);
										pMem = null;
										MySize = 0;
								}
						}
						else
						{
								ReleaseOnFinalize();
						}
				}

				public void Dispose()
				{
						Dispose(true);
						GC.SuppressFinalize(this);
				}
		};
}
