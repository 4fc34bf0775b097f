/*
 * xUnit tests for device-change registration and notices, shutdown requests, protected
 * drag-and-drop reads, and drag cursor feedback. Each test frees what it creates in using or
 * finally blocks, so a failed assertion does not leak handles, memory or redirected output.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IOSystem;
using Xunit;

public class DeviceNotificationTests
{
    [Fact]
    public void CreateNotifyKeepsBothHandles()
    {
        using (TestFolder Folder = new TestFolder())
        using (Form Window = new Form())
        {
            // The folder must exist and a real window handle is needed; success yields both a
            // notification registration and an open folder handle.
            IODeviceNotification Notify = IODeviceNotification.CreateNotify(Window.Handle, Folder.Path);
            Assert.NotNull(Notify);
            Assert.True(Notify.HasNotifyHandle);
            Assert.True(Notify.HasDirectoryHandle);
            Assert.NotEqual(IntPtr.Zero, Notify.EqualsHandle);
            // Releasing the same thing a second time gives false, for the registration and for the
            // folder handle alike.
            Assert.True(Notify.Unregister());
            Assert.False(Notify.Unregister());
            Assert.False(Notify.HasNotifyHandle);
            Assert.True(Notify.CloseDirectoryHandle());
            Assert.False(Notify.CloseDirectoryHandle());

            Notify = IODeviceNotification.CreateNotify(Window.Handle, Folder.Path);
            // Release drops both handles in one call.
            Notify.Release();
            Assert.False(Notify.HasNotifyHandle);
            Assert.False(Notify.HasDirectoryHandle);

            // A folder that does not exist gives null rather than an object without handles.
            Assert.Null(IODeviceNotification.CreateNotify(Window.Handle, Folder.Combine("missing")));
        }
    }

    [Fact]
    public void NoticeForARegisteredFolderGivesItsHandle()
    {
        using (TestFolder Folder = new TestFolder())
        using (Form Window = new Form())
        {
            IODeviceNotification Notify = IODeviceNotification.CreateNotify(Window.Handle, Folder.Path);
            // Builds a handle-type notice (device type 6) carrying the registered handle, which
            // both lookups must return unchanged.
            IntPtr Notice = DeviceDecoderTests.Block(6, Notify.EqualsHandle.ToInt64());
            try
            {
                Assert.Equal(Notify.EqualsHandle, IODeviceNotification.GetHandle(Notice));
                Assert.Equal(Notify.EqualsHandle, new IODeviceChangeArgs(new IntPtr(0x8001), Notice).GetHandle());
            }
            finally
            {
                Marshal.FreeHGlobal(Notice);
                Notify.Release();
            }
        }
    }
}

public class ShutDownTests
{
    /// <summary>
    /// Standard error is redirected at the descriptor level so the tests can capture output written
    /// there.
    /// </summary>
    [DllImport("libc")] static extern int dup(int fd);
    [DllImport("libc")] static extern int dup2(int fd, int fd2);
    [DllImport("libc")] static extern int open(string path, int flags, int mode);
    [DllImport("libc")] static extern int close(int fd);

    [Fact]
    public void EachRequestIsHandedOnWithItsFlags()
    {
        string Log = Path.GetTempFileName();
        int Saved = dup(2), File = open(Log, 1 | 64 | 512, 420);
        // Descriptor 2 now points at the log file until the finally block puts back the saved
        // copy.
        dup2(File, 2);
        try
        {
            Assert.True(IOShutDown.Run(IOShutDownEnum.LogOff));
            Assert.True(IOShutDown.Run(IOShutDownEnum.Shutdown));
            Assert.True(IOShutDown.Run(IOShutDownEnum.Reboot));
            Assert.True(IOShutDown.Run(IOShutDownEnum.PowerOff));
        }
        finally
        {
            dup2(Saved, 2);
            close(File);
            close(Saved);
        }
        string[] Lines = System.IO.File.ReadAllLines(Log);
        System.IO.File.Delete(Log);
        // The second space-separated field of each line must show the flags in request order:
        // LogOff 0, Shutdown 1, Reboot 2, PowerOff 8.
        Assert.Equal(new[] { "flags=0", "flags=1", "flags=2", "flags=8" }, Array.ConvertAll(Lines, l => l.Split(' ')[1]));
    }
}

public class DragDropTests
{
    [Fact]
    public void LoadMemoryFillsTheBufferAndAdvances()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string FilePath = Folder.File("data.bin", "0123456789");
            IntPtr Buffer = Marshal.AllocHGlobal(10);
            try
            {
                IOFileProtected Protected = new IOFileProtected(FilePath);
                Assert.Equal(10ul, Protected.Size);
                IODragDropProtected.SetItem(Protected);
                ulong Offset = 0;
                // Reads of 4 and 4 move the offset to 4 and then 8. The third read asks for 4
                // while only 2 bytes remain, so the offset stays at 8 and Error becomes
                // FileNoRead.
                Offset = IODragDropProtected.LoadMemory(Buffer, 4, Offset);
                Offset = IODragDropProtected.LoadMemoryThreadSave(Buffer, 4, Offset);
                Assert.Equal(8ul, Offset);
                Assert.Equal(8ul, IODragDropProtected.LoadMemory(Buffer, 4, Offset));
                Assert.Equal(IOFileProtectedError.FileNoRead, Protected.Error);
                Assert.Equal("01234567", Marshal.PtrToStringAnsi(Buffer, 8));

                // After Close, a read leaves the offset unchanged.
                Protected.Close();
                Assert.Equal(8ul, IODragDropProtected.LoadMemoryThreadSave(Buffer, 2, 8));

                // A missing file fails while being opened, so a read from offset 0 returns 0.
                IODragDropProtected.SetItem(new IOFileProtected(Folder.Combine("missing.bin")));
                Assert.Equal(0ul, IODragDropProtected.LoadMemory(Buffer, 2, 0));
                IODragDropProtected.ReleaseItem();
            }
            finally
            {
                Marshal.FreeHGlobal(Buffer);
            }
        }
    }

    [Fact]
    public void FeedbackShowsTheCursorOfTheEffect()
    {
        IODragDropCursor.ReleaseFeedback();
        // With no cursors set, the call returns the nonzero value asserted here instead of 0.
        Assert.Equal(0x00040102, IODragDropCursor.GiveFeedback(1));

        // Mask 3 sends effects 1 and 2 to Hand, while 4 and 0, which share no bit with the mask,
        // get No.
        IODragDropCursor.SetFeedback(3, Cursors.No, Cursors.Hand);
        Assert.Equal(0, IODragDropCursor.GiveFeedback(1));
        Assert.Equal(Cursors.Hand, Cursor.Current);
        Assert.Equal(0, IODragDropCursor.GiveFeedback(4));
        Assert.Equal(Cursors.No, Cursor.Current);
        Assert.Equal(0, IODragDropCursor.GiveFeedback(2));
        Assert.Equal(Cursors.Hand, Cursor.Current);
        Assert.Equal(0, IODragDropCursor.GiveFeedback(0));
        Assert.Equal(Cursors.No, Cursor.Current);
        IODragDropCursor.ReleaseFeedback();
    }
}
