/*
 * Tests the IOSystem types that read, write and address native memory. NativeBlock lays out values
 * with a UTF-16 BinaryWriter, copies them into unmanaged memory and wraps that memory in an
 * IOBinaryReaderMemory, so each fact reads back in the order it wrote. The reader facts fix one
 * rule: a read that does not fit sets HasError, returns a default and puts the position at 0. The
 * remaining facts check bounds, errors, growth and queue limits of the other memory types.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using IOSystem;
using Xunit;

/// <summary>
/// Native memory that a BinaryWriter filled; freed on Dispose.
/// </summary>
sealed class NativeBlock : IDisposable
{
    public readonly IntPtr Memory;
    public readonly int Size;

    public NativeBlock(Action<BinaryWriter> Write)
    {
        MemoryStream Stream = new MemoryStream();
        // Unicode encoding makes char and char-array writes emit two bytes per character, which
        // the reader's wide reads expect.
        Write(new BinaryWriter(Stream, System.Text.Encoding.Unicode));
        byte[] Bytes = Stream.ToArray();
        Size = Bytes.Length;
        // At least one byte is allocated, so an empty layout still gets a pointer that can be
        // freed.
        Memory = Marshal.AllocHGlobal(Math.Max(Size, 1));
        Marshal.Copy(Bytes, 0, Memory, Size);
    }

    public IOBinaryReaderMemory Reader() { return new IOBinaryReaderMemory(Memory, Size); }

    public void Dispose() { Marshal.FreeHGlobal(Memory); }
}

public class BinaryReaderMemoryTests
{
    static void WriteString(BinaryWriter Writer, string Value)
    {
        // This is the counted string that GetString and GetFont read: a 32-bit character count,
        // then the characters.
        Writer.Write(Value.Length);
        Writer.Write(Value.ToCharArray());
    }

    [Fact]
    public void ReadsEachTypedValueInOrder()
    {
        using (NativeBlock Block = new NativeBlock(w =>
        {
            w.Write((byte)200); w.Write((ushort)60000); w.Write(4000000000u); w.Write(ulong.MaxValue - 1);
            w.Write((sbyte)-5); w.Write((short)-300); w.Write(-70000); w.Write(long.MinValue + 1);
            w.Write(true); w.Write((ushort)'Ж'); w.Write(1.5f); w.Write(-2.25d);
            // After the string come a count of -1, read back as null, and a count of 0, read back
            // as empty; the four ints after them form the rectangle as x, y, width, height.
            WriteString(w, "héllo"); w.Write(-1); w.Write(0);
            w.Write(4); w.Write(5); w.Write(6); w.Write(7);
        }))
        {
            IOBinaryReaderMemory Reader = Block.Reader();
            Assert.Equal(200, Reader.GetUInt8());
            Assert.Equal(60000, Reader.GetUInt16());
            Assert.Equal(4000000000u, Reader.GetUInt32());
            Assert.Equal(ulong.MaxValue - 1, Reader.GetUInt64());
            Assert.Equal(-5, Reader.GetInt8());
            Assert.Equal(-300, Reader.GetInt16());
            Assert.Equal(-70000, Reader.GetInt32());
            Assert.Equal(long.MinValue + 1, Reader.GetInt64());
            Assert.True(Reader.GetBoolean());
            Assert.Equal('Ж', Reader.GetWChar());
            Assert.Equal(1.5f, Reader.GetSingle());
            Assert.Equal(-2.25d, Reader.GetDouble());
            Assert.Equal("héllo", Reader.GetString());
            Assert.Null(Reader.GetString());
            Assert.Equal(string.Empty, Reader.GetString());
            Assert.Equal(new Rectangle(4, 5, 6, 7), Reader.GetRectangle());
            Assert.True(Reader.HasEndOfFile);
            Assert.False(Reader.HasError);
        }
    }

    [Fact]
    public void GetStringFormatReadsEveryForm()
    {
        using (NativeBlock Block = new NativeBlock(w =>
        {
            // Each string starts with one header byte. Bit 7 picks UTF-16 over single bytes. Bits
            // 5 and 6 say whether the length sits in the low five bits or follows as a byte,
            // ushort or int. A header of 0 reads as null and 128 as empty.
            w.Write((byte)0);
            w.Write((byte)128);
            w.Write((byte)3); w.Write(new byte[] { (byte)'a', (byte)'b', (byte)'c' });
            // A header of 32 with a following byte of 2 gives two single-byte characters; 64 and
            // 96 do the same with a ushort length and an int length.
            w.Write((byte)32); w.Write((byte)2); w.Write(new byte[] { (byte)'d', (byte)'e' });
            w.Write((byte)64); w.Write((ushort)1); w.Write((byte)'f');
            w.Write((byte)96); w.Write(1); w.Write((byte)'g');
            w.Write((byte)(128 | 2)); w.Write("жз".ToCharArray());
            // Headers 160, 192 and 224 repeat the three length forms for UTF-16 text.
            w.Write((byte)160); w.Write((byte)1); w.Write('и');
            w.Write((byte)192); w.Write((ushort)1); w.Write('й');
            w.Write((byte)224); w.Write(1); w.Write('к');
            w.Write((byte)32); w.Write((byte)0);
        }))
        {
            IOBinaryReaderMemory Reader = Block.Reader();
            Assert.Null(Reader.GetStringFormat());
            Assert.Equal(string.Empty, Reader.GetStringFormat());
            Assert.Equal("abc", Reader.GetStringFormat());
            Assert.Equal("de", Reader.GetStringFormat());
            Assert.Equal("f", Reader.GetStringFormat());
            Assert.Equal("g", Reader.GetStringFormat());
            Assert.Equal("жз", Reader.GetStringFormat());
            Assert.Equal("и", Reader.GetStringFormat());
            Assert.Equal("й", Reader.GetStringFormat());
            Assert.Equal("к", Reader.GetStringFormat());
            Assert.False(Reader.HasError);
            // A sized form with a length of 0 is malformed.
            Assert.Equal(string.Empty, Reader.GetStringFormat());
            Assert.True(Reader.HasError);
            // The failed read puts the position at 0 instead of leaving it after the header.
            Assert.Equal(0, Reader.Position);
        }
    }

    [Fact]
    public void ArraysReadNullEmptyAndCountedForms()
    {
        using (NativeBlock Block = new NativeBlock(w =>
        {
            // Each array is a 32-bit count followed by its elements: -1 gives null, 0 gives an
            // empty array, and the final -2 gives an error.
            w.Write(-1);
            w.Write(0);
            w.Write(3); w.Write(1); w.Write(-2); w.Write(3);
            w.Write(2); w.Write(0.5d); w.Write(-1.5d);
            w.Write(2); w.Write((ushort)7); w.Write((ushort)65535);
            w.Write(-2);
        }))
        {
            IOBinaryReaderMemory Reader = Block.Reader();
            Assert.Null(Reader.GetInt32Array());
            Assert.Empty(Reader.GetInt32Array());
            Assert.Equal(new[] { 1, -2, 3 }, Reader.GetInt32Array());
            Assert.Equal(new[] { 0.5d, -1.5d }, Reader.GetDoubleArray());
            Assert.Equal(new ushort[] { 7, 65535 }, Reader.GetUInt16Array());
            Assert.Empty(Reader.GetByteArray());
            Assert.True(Reader.HasError);
        }
    }

    [Fact]
    public void ArrayLongerThanTheBlockIsAnError()
    {
        // The count claims three longs but only two follow, so the whole read fails.
        using (NativeBlock Block = new NativeBlock(w => { w.Write(3); w.Write(1L); w.Write(2L); }))
        {
            IOBinaryReaderMemory Reader = Block.Reader();
            Assert.Empty(Reader.GetInt64Array());
            Assert.True(Reader.HasError);
            Assert.Equal(0, Reader.Position);
        }
    }

    [Fact]
    public void GetFontBuildsTheFontRecord()
    {
        using (NativeBlock Block = new NativeBlock(w =>
        {
            // A font record is the counted name, a float size, then style and unit as one byte
            // each; the trailing 0 is an empty name.
            WriteString(w, "DejaVu Sans"); w.Write(11.5f); w.Write((byte)FontStyle.Italic); w.Write((byte)GraphicsUnit.Point);
            w.Write(0);
        }))
        {
            IOBinaryReaderMemory Reader = Block.Reader();
            Font Value = Reader.GetFont();
            Assert.Equal(11.5f, Value.Size);
            Assert.Equal(FontStyle.Italic, Value.Style);
            Assert.Equal(GraphicsUnit.Point, Value.Unit);
            // An empty name gives no font and no error.
            Assert.Null(Reader.GetFont());
            Assert.False(Reader.HasError);
        }
    }

    [Fact]
    public void GetMemoryCopiesToTheOffsetAndAdvances()
    {
        using (NativeBlock Block = new NativeBlock(w => w.Write(new byte[] { 1, 2, 3, 4, 5 })))
        {
            IOBinaryReaderMemory Reader = Block.Reader();
            Reader.GetUInt8();
            IntPtr Target = Marshal.AllocHGlobal(8);
            Marshal.Copy(new byte[8], 0, Target, 8);
            // GetMemory copies the count from the reader's position into the target at the given
            // offset and advances by the count: starting at 1, bytes 2, 3 and 4 land at offsets 2
            // to 4, and the position becomes 4.
            Assert.True(Reader.GetMemory(Target, 2, 3));
            byte[] Copied = new byte[8];
            Marshal.Copy(Target, Copied, 0, 8);
            Marshal.FreeHGlobal(Target);
            Assert.Equal(new byte[] { 0, 0, 2, 3, 4, 0, 0, 0 }, Copied);
            Assert.Equal(4, Reader.Position);
            // Only one byte is left, so a request for two fails and sets HasError.
            Assert.False(Reader.GetMemory(Target, 0, 2));
            Assert.True(Reader.HasError);
        }
    }

    [Fact]
    public void ReadPastTheEndSetsErrorAndRewinds()
    {
        using (NativeBlock Block = new NativeBlock(w => { w.Write((short)7); w.Write((byte)1); }))
        {
            IOBinaryReaderMemory Reader = Block.Reader();
            Assert.Equal(7, Reader.GetInt16());
            // The int needs four bytes where one remains, so the read returns 0 and puts the
            // position at 0.
            Assert.Equal(0, Reader.GetInt32());
            Assert.True(Reader.HasError);
            Assert.Equal(0, Reader.Position);
            // Every later read gives its default until the memory is installed again.
            Assert.Equal(0, Reader.GetInt16());
            // While HasError is set, SetPosition fails too; InstallMemory clears the error.
            Assert.False(Reader.SetPosition(0));
            Assert.True(Reader.InstallMemory(4));
            Assert.False(Reader.HasError);
            Reader.Release();
        }
    }
}

public class MemoryBlockTests
{
    [Fact]
    public void ProtectedMemoryRoundTripsAndReportsItsLimits()
    {
        // With index 0 and size 8, the writes fill exactly eight bytes: one, one, four for two
        // UTF-16 characters, and two for two single-byte characters.
        using (IOFileProtectedMemory Memory = new IOFileProtectedMemory(0, 8))
        {
            Assert.True(Memory.SetByte(0x41));
            Assert.True(Memory.SetSByte(-2));
            Assert.True(Memory.SetStringUnicode("жz"));
            Assert.True(Memory.SetStringChar("xy"));
            // A write past the size fails, and the object keeps MemorySize as its error.
            Assert.False(Memory.SetByte(1));
            Assert.Equal(IOFileProtectedError.MemorySize, Memory.Error);

            Memory.Reset(0, 8);
            Assert.Equal(0x41, Memory.GetByte());
            Assert.Equal(-2, Memory.GetSByte());
            Assert.Equal("жz", Memory.GetStringUnicode(4));
            // Asking for 3 bytes where 2 remain gives null with MemorySize and does not advance,
            // so the next call still reads xy.
            Assert.Null(Memory.GetStringChar(3));
            Assert.Equal(IOFileProtectedError.MemorySize, Memory.Error);
            Assert.Equal("xy", Memory.GetStringChar(2));
            // A read at the end gives 0 with MemoryIndex, a different error from an oversized
            // request.
            Assert.Equal(0, Memory.GetByte());
            Assert.Equal(IOFileProtectedError.MemoryIndex, Memory.Error);

            // An index past the size stops at the size.
            Memory.Reset(6, 2);
            Assert.Equal(0, Memory.GetByte());
            Assert.Equal(IOFileProtectedError.MemoryIndex, Memory.Error);
        }
        Assert.Equal(IOFileProtectedError.MemoryNoAllocate, new IOFileProtectedMemory(0, 0).Error);
    }

    [Fact]
    public void FileMemoryAndPointersAddress()
    {
        using (IOFileMemory Memory = new IOFileMemory(16L))
        {
            Assert.True(Memory.HasMemory);
            // GetMemory returns the base address plus the offset for offsets below the size, and
            // zero from the size on.
            Assert.Equal(16u, Memory.USize);
            Marshal.Copy(new byte[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15 }, 0, Memory.Memory, 16);
            Assert.Equal(Memory.Memory + 15, Memory.GetMemory(15));
            Assert.Equal(IntPtr.Zero, Memory.GetMemory(16));

            // The pointer starts at offset 4 and holds 8 bytes; the sub-pointer starts 2 bytes
            // into it, at 6, and holds 3, so its stream yields 6, 7 and 8.
            IOMemoryPointer Pointer = new IOMemoryPointer(Memory.Memory, 4, 8);
            IOMemoryPointer Sub = Pointer.GetSubPointer(2L, 3L);
            Assert.Equal(Memory.Memory + 6, Sub.Memory);
            Assert.Equal(new byte[] { 6, 7, 8 }, Sub.GetStream().ToArray());
            Assert.False(new IOMemoryPointer(Memory.Memory, -1, 8).HasMemory);
        }
        // A size of 0x100000000, one more than uint.MaxValue, gets no memory.
        Assert.False(new IOFileMemory(0x100000000L).HasMemory);
    }

    [Fact]
    public void FileStreamGrowsKeepingItsBytes()
    {
        IntPtr Given = Marshal.AllocHGlobal(4);
        Marshal.Copy(new byte[] { 1, 2, 3, 4 }, 0, Given, 4);
        using (IOFileStream Stream = new IOFileStream(Given, 4))
        {
            Assert.Equal(2, Stream.Seek(2, SeekOrigin.Begin));
            // Writing 4 bytes at position 2 needs 6 bytes, more than the 4 handed in, so the
            // stream moves to memory of its own.
            Stream.Write(new byte[] { 9, 9, 9, 9 }, 0, 4);
            Assert.Equal(6, Stream.Length);
            Assert.Equal(6, Stream.Position);
            Assert.NotEqual(Given, (IntPtr)Stream.Memory);
            // A small write past the end takes room the last growth reserved.
            IntPtr Grown = (IntPtr)Stream.Memory;
            Stream.Write(new byte[] { 7 }, 0, 1);
            Assert.Equal(7, Stream.Length);
            Assert.Equal(Grown, (IntPtr)Stream.Memory);

            // Seek keeps the position in 0..Length and returns it.
            Assert.Equal(0, Stream.Seek(-3, SeekOrigin.Begin));
            byte[] Buffer = new byte[8];
            // Reads stop at Length: 8 bytes are asked for and 7 come back, leaving the last buffer
            // byte 0.
            Assert.Equal(7, Stream.Read(Buffer, 0, 8));
            Assert.Equal(new byte[] { 1, 2, 9, 9, 9, 9, 7, 0 }, Buffer);
            Assert.Equal(7, Stream.Seek(0, SeekOrigin.End));
            // Seeking from Current past the end stops at Length, and a read there returns 0.
            Assert.Equal(7, Stream.Seek(5, SeekOrigin.Current));
            Assert.Equal(0, Stream.Read(Buffer, 0, 8));

            // Shrinking the length below the position pulls the position back to the new length.
            Stream.SetLength(3);
            Assert.Equal(3, Stream.Position);
            Stream.Position = 0;
            Assert.Equal(3, Stream.Read(Buffer, 0, 6));
        }
        // The memory handed in is the caller's and stays untouched.
        byte[] Original = new byte[4];
        Marshal.Copy(Given, Original, 0, 4);
        Marshal.FreeHGlobal(Given);
        Assert.Equal(new byte[] { 1, 2, 3, 4 }, Original);
    }

    [Fact]
    public void CopyMemoryQueuesJobsUpToItsCount()
    {
        // The second argument limits the queue to two jobs: the third AddSource is refused, and
        // CanRead turns false once the queue is full.
        using (IOCopyMemory Copy = new IOCopyMemory(1000, 2))
        {
            Assert.True(Copy.CanRead);
            Assert.True(Copy.AddSource("a", "/s/a", "/d/a"));
            Assert.True(Copy.AddSource("b", "/s/b", "/d/b"));
            Assert.False(Copy.AddSource("c", "/s/c", "/d/c"));
            Assert.False(Copy.CanRead);
            Assert.True(Copy.CanWrite);

            // WriteNext takes jobs in the order they were added and exposes each job's name, paths
            // and offset; with none left it returns false, and Count is 0.
            Assert.True(Copy.WriteNext());
            Assert.Equal("a", Copy.Name);
            Assert.Equal("/d/a", Copy.Destination);
            Assert.Equal(0, Copy.Offset);
            Assert.True(Copy.WriteNext());
            Assert.Equal("/s/b", Copy.Source);
            Assert.False(Copy.WriteNext());
            Assert.Equal(0, Copy.Count);
        }
    }
}
