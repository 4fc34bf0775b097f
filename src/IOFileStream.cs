/*
 * Exposes a native byte block as a seekable, readable and writable Stream, copying with
 * Marshal.Copy between managed arrays and the block at MyPosition. The block is either handed in
 * by the caller, which the stream never frees, or allocated by the stream, which marks it as
 * owned. Write grows the block through SetLength, which moves the data into a new owned block.
 * Release, reached from both Dispose paths, frees only owned memory and zeroes length, capacity
 * and position.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.IO;

namespace IOSystem
{
		public partial class IOFileStream : Stream
		{
				private bool MyOwnerMemory;
				private unsafe Byte* pMemory;
				private Int64 MyLength;
				private Int64 MyCapacity;
				private Int64 MyPosition;

				public unsafe nint Memory
				{
						get
						{
								return ((IntPtr)pMemory);
						}
				}

				public override bool CanRead { get { return true; } }

				public override bool CanSeek { get { return true; } }

				public override bool CanWrite { get { return true; } }

				public override long Length { get { return MyLength; } }

				public override long Position
				{
						get { return this.MyPosition; }
						// Clamps into 0..Length: with Length 100, a value of 150 becomes 100 and
						// -5 becomes 0.
						set
						{
								if (value < 0) value = 0;

								long full_length = MyLength;

								if (value >= full_length)
										value = full_length;

								this.MyPosition = value;
						}
				}
				public unsafe IOFileStream(IntPtr Memory, Int64 Length)
				{
						Boolean fg_success = false;
						try
						{
						this.pMemory = (Byte*)Memory.ToPointer();
								this.MyLength = Length;
								this.MyCapacity = Length;
								fg_success = true;
						}
						finally
						{
								// The base Stream is disposed only when the body did not reach its
								// end, so a partly built object is not left open.
								if (fg_success != true)
								{
										base.Dispose(true);
								}
						}
				}

				public unsafe IOFileStream(Int64 Length)
				{
						Boolean fg_success = false;
						try
						{
						this.MyOwnerMemory = true;
						this.pMemory =(Byte*) NativeMethods.malloc((UInt32)Length);
								this.MyLength = Length;
								this.MyCapacity = Length;
								fg_success = true;
						}
						finally
						{
								if (fg_success != true)
								{
										base.Dispose(true);
								}
						}
				}

				public IOFileStream()
				{
				}

				private void DisposeManaged()
				{
						DisposeNative();
				}
				private void DisposeNative()
				{
						Release();
				}


				/// <summary>
				/// Afterwards Length is 0, so Read returns 0 and the next Write grows a fresh owned
				/// block through SetLength.
				/// </summary>
				public unsafe void Release()
				{
						Byte* p = pMemory;
						if (p != null)
						{
								if (MyOwnerMemory)
								{
										NativeMethods.free(p);
								}

						}

						pMemory = null;

						MyLength = 0;
						MyCapacity = 0;
						MyPosition = 0;
				}

				public override unsafe int Read(byte[] buffer, int offset, int count)
				{
						// Invalid arguments return 0 instead of throwing. The count is cut first
						// to the buffer and then to the bytes left: buffer length 10, offset 4,
						// count 10 gives 6; at position 95 of Length 100 it becomes 5, and the
						// position moves to 100.
						if (buffer == null || offset < 0 || count < 0)
								return 0;

						int i1 = buffer.Length;
						if (offset + count > i1) count = i1 - offset;

						if (count <= 0)	return 0;
						long lpos = MyPosition;
						long llen = MyLength;

						if (count + lpos > llen) count =(int)(llen - lpos);
				
						if (count <=0) return 0;

						IntPtr ptrdata = new IntPtr(((long)lpos) + ((byte*)pMemory));
						Marshal.Copy(ptrdata, buffer, offset, count);

						MyPosition += count;
				
						return count;
				}

				/// <summary>
				/// The new position goes through the setter, so it is clamped into 0..Length, and is
				/// returned.
				/// </summary>
				public override long Seek(long offset, SeekOrigin origin)
				{
						long ir;
						switch (origin)
						{
								case SeekOrigin.Begin:
										ir = offset;
										Position = ir;
										break;
								case SeekOrigin.Current:
										ir = MyPosition + offset;
										Position = ir;
										break;
								case SeekOrigin.End:
										ir = MyLength + offset;
										Position = ir;
										break;
								// An origin outside the three values leaves the position
								// unchanged.
								default:
										ir = MyPosition;
										break;
						}
						return MyPosition;
				}

				public override unsafe void Write(byte[] buffer, int offset, int count)
				{
						if (buffer == null || offset < 0 || count < 0)
								return ;

						int i1 = buffer.Length;
						if (offset + count > i1) count = i1 - offset;

						if (count <= 0)
								return ;

						long ir = MyPosition;
						long iw = ir + count;

						long ic = MyLength;
						// The block grows in steps of about 1,000,000 bytes so that small writes do
						// not each trigger a resize. A single write larger than the step grows it
						// exactly to its end. The stream's length ends at the last byte written.
						if(iw>MyCapacity)
						{
								// 超出预留动态空间
								if (count > 1000000)
								{
										//超过预留动态空间
										SetLength(iw);
								}else
								{
										//切换到另外一块预留动态空间
										SetLength(ic + 1000000);
								}
						}
						// ic was read before any resize, and SetLength sets MyLength to the new
						// capacity, so this line pulls the length back to the write's end.
						// Example: length and capacity 100, position 100, 10 bytes:
						// SetLength(1000100) runs, then MyLength becomes 110 while capacity stays
						// 1000100.
						if (iw > ic) MyLength = iw;
	
						IntPtr ptrdata = new IntPtr(((long)MyPosition) + ((byte*)pMemory));
						Marshal.Copy(buffer, offset, ptrdata, count);
						MyPosition += count;
				}

				/// <summary>
				/// Moves the data into an owned block of the new length, keeping the bytes both
				/// lengths share; memory the caller handed in is left to the caller.
				/// </summary>
				public override unsafe void SetLength(long value)
				{
						if (value < 0) value = 0;

						// A zero length still gets a one-byte block, so p is non-null and the
						// stream keeps a valid pointer. Shrinking also allocates and copies.
						Byte* p = (Byte*)NativeMethods.malloc((nuint)(value == 0 ? 1 : value));
						if (p == null)
								throw new OutOfMemoryException();

						long keep = value < MyLength ? value : MyLength;
						if (pMemory != null && keep > 0)
								Buffer.MemoryCopy(pMemory, p, value, keep);

						if (MyOwnerMemory && pMemory != null)
								NativeMethods.free(pMemory);

						pMemory = p;
						MyOwnerMemory = true;
						MyLength = value;
						MyCapacity = value;

						if (MyPosition > value) MyPosition = value;
				}

				public override void Flush()
				{
				}

				[System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
				protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
				{
						// Both branches end in Release, through DisposeManaged or DisposeNative,
						// and the finally disposes the base Stream even if Release throws.
						if (disposing)
						{
								try
								{
										DisposeManaged();
								}
								finally
								{

										base.Dispose(true);
								}
						}
						else
						{
								try
								{
										DisposeNative();
								}
								finally
								{
										base.Dispose(disposing);
								}
						}

				}


		};	
}
