/*
 * Exercises several pieces: shared memory shared by name between two instances, the handle of
 * protected data, file time conversion, a millisecond tick counter, the free physical memory
 * figure, and the OS version identity. The shared memory tests write values in sequence with Set
 * methods, which advance MemoryIndex. They read the values back in the same order with Get methods
 * that take a lower bound, an upper bound and a default.
 */
using System;
using System.Threading;
using IOSystem;
using Xunit;

public class SharedMemoryTests
{
    /// <summary>
    /// A fresh GUID per call keeps tests from colliding on a name that is still open.
    /// </summary>
    static string NewName() { return "iosystem-test-" + Guid.NewGuid().ToString("N"); }

    [Fact]
    public void SecondInstanceReadsWhatTheFirstWrote()
    {
        string Name = NewName();
        using (IOSharedMemory Writer = new IOSharedMemory())
        using (IOSharedMemory Reader = new IOSharedMemory())
        {
            Assert.True(Writer.Create(true, Name, 64));
            Assert.True(Writer.SetString("héllo"));
            Assert.True(Writer.SetBoolean(true));
            Assert.True(Writer.SetSByte(-7));
            Assert.True(Writer.SetSInt16(-300));
            Assert.True(Writer.SetSInt32(-70000));
            Assert.True(Writer.SetSInt64(-5000000000));
            Assert.True(Writer.SetByte(250));
            Assert.True(Writer.SetUInt16(65000));
            Assert.True(Writer.SetUInt32(4000000000));
            Assert.True(Writer.SetUInt64(10000000000000000000));
            // The nine numeric and flag values take 31 bytes, so the string accounts for the other
            // 14.
            Assert.Equal(45u, Writer.MemoryIndex);

            // The reader starts at index 0 and reads in the same order the writer wrote.
            Assert.True(Reader.Open(true, Name, 64));
            Assert.Equal("héllo", Reader.GetString(null));
            Assert.True(Reader.GetBoolean(false));
            Assert.Equal(-7, Reader.GetSByte(sbyte.MinValue, sbyte.MaxValue, 0));
            Assert.Equal(-300, Reader.GetSInt16(short.MinValue, short.MaxValue, 0));
            Assert.Equal(-70000, Reader.GetSInt32(int.MinValue, int.MaxValue, 0));
            Assert.Equal(-5000000000, Reader.GetSInt64(long.MinValue, long.MaxValue, 0));
            Assert.Equal(250, Reader.GetByte(0, byte.MaxValue, 0));
            Assert.Equal(65000, Reader.GetUInt16(0, ushort.MaxValue, 0));
            Assert.Equal(4000000000, Reader.GetUInt32(0, uint.MaxValue, 0));
            Assert.Equal(10000000000000000000, Reader.GetUInt64(0, ulong.MaxValue, 0));
        }
    }

    [Fact]
    public void TakenNameIsRefusedAndGoesWithItsCreator()
    {
        string Name = NewName();
        IOSharedMemory First = new IOSharedMemory(), Second = new IOSharedMemory();
        Assert.False(IOSharedMemory.Exists(Name));
        Assert.True(First.Create(true, Name, 16));
        Assert.True(IOSharedMemory.Exists(Name));
        // Creating a name that already exists fails and leaves the second instance without a
        // handle.
        Assert.False(Second.Create(true, Name, 16));
        Assert.False(Second.HasHandle);
        // An instance that already holds a mapping refuses a second Create, even under a new name.
        Assert.False(First.Create(true, NewName(), 16));
        Assert.True(First.Close());
        // Closing the only creator removes the name, so a later Open fails and a second Close
        // returns false.
        Assert.False(IOSharedMemory.Exists(Name));
        Assert.False(Second.Open(true, Name, 16));
        Assert.False(First.Close());
    }

    [Fact]
    public void GetsDefaultPastTheSizeAndClampsToTheRange()
    {
        string Name = NewName();
        using (IOSharedMemory Memory = new IOSharedMemory())
        using (IOSharedMemory ReadOnly = new IOSharedMemory())
        {
            Assert.True(Memory.Create(true, Name, 10));
            Assert.True(Memory.SetSInt32(500));
            Assert.True(Memory.SetSInt32(-500));
            // With 10 bytes, two Int32 values fill 8 and a third would need 12, so it is refused
            // without moving the index; the UInt16 then fits exactly at bytes 8 to 10.
            Assert.False(Memory.SetSInt32(1));
            Assert.True(Memory.SetUInt16(9));
            Assert.False(Memory.SetByte(1));

            Memory.ResetIndex();
            // 500 is clamped to the upper bound 100, and -500 to the lower bound 0.
            Assert.Equal(100, Memory.GetSInt32(0, 100, 7));
            Assert.Equal(0, Memory.GetSInt32(0, 100, 7));
            Assert.Equal(9, Memory.GetUInt16(0, 10, 3));
            // The index now stands at 10, so reads past the size return the given default.
            Assert.Equal(3, Memory.GetUInt16(0, 10, 3));
            Assert.Equal("x", Memory.GetString("x"));

            // The value written first reads back unclamped because the full Int32 range is
            // allowed.
            Assert.True(ReadOnly.Open(false, Name, 10));
            Assert.Equal(500, ReadOnly.GetSInt32(int.MinValue, int.MaxValue, 0));
            Assert.Equal(10u, ReadOnly.UMemorySize);
        }
    }

    [Fact]
    public void ProtectedDataAllocatesGlobalMemory()
    {
        IOFileProtectedData Data = new IOFileProtectedData();
        Assert.NotEqual(IntPtr.Zero, Data.Handle);
        Assert.Equal(IODragMediumType.GlobalMemory, Data.HandleType);
        // After Release the handle reads zero.
        Data.Release();
        Assert.Equal(IntPtr.Zero, Data.Handle);
    }
}

public class ClockAndVersionTests
{
    [Fact]
    public void FileTimesConvertAroundTheYear1601()
    {
        ulong Known = 125911584000000000;
        // The file time is passed as its high and low 32-bit halves.
        Assert.Equal(new DateTime(2000, 1, 1), IOTime.FileToDateTime(Known >> 32, (uint)Known));
        Assert.Equal(Known, IOTime.DateToFileTime(new DateTime(2000, 1, 1)));
        // A date before FileDateTimeMin converts to 0.
        Assert.Equal(0ul, IOTime.DateToFileTime(new DateTime(1500, 1, 1)));
        // A high half of 0x40000000 lies beyond the DateTime range and yields MaxValue.
        Assert.Equal(DateTime.MaxValue, IOTime.FileToDateTime(0x40000000, 0));
        Assert.Equal(new DateTime(1601, 1, 1), IOTime.FileDateTimeMin);

        long Start = IOTime.MilliTicks;
        Thread.Sleep(30);
        // The 20 ms bound leaves slack for timer resolution below the 30 ms sleep.
        Assert.True(IOTime.MilliTicks - Start >= 20);
    }

    [Fact]
    public void MemoryFigureIsRead()
    {
        Assert.True(IOMemory.UnusedPhyscialMemory > 0);
    }

    [Fact]
    public void VersionIsNamedFromTheIdentity()
    {
        // The expected numbers describe one Windows 10 workstation build, so this test passes only
        // on a machine that reports them.
        Assert.True(IOVersionInfo.HasVersion);
        Assert.Equal(10u, IOVersionInfo.MajorVersion);
        Assert.Equal(19045u, IOVersionInfo.BuildNumber);
        Assert.Equal(IOVersionProduct.Workstation, IOVersionInfo.ProductType);
        Assert.Equal(IOVersionWindow.Win10, IOVersionInfo.WindowVersion);
        Assert.True(IOVersionInfo.Has64BitWindows);
        Assert.True(IOVersionInfo.IsEqual(IOVersionWindow.Win7, 3));
        Assert.True(IOVersionInfo.IsEqual(IOVersionWindow.Win10, 0));
        Assert.False(IOVersionInfo.IsEqual(IOVersionWindow.Win10, 1));
        Assert.False(IOVersionInfo.IsEqual(IOVersionWindow.WinServer2016, 0));
    }
}
