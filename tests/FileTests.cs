/*
 * Tests IOSystem's file, directory and volume helpers against the real file system, pairing each
 * library result with what System.IO sees on disk. Most facts run inside a TestFolder and build
 * their paths from it. The font facts write with IOFileWriter and dispose it before IOFileReader
 * opens the same path. The disk-full fact writes to /dev/full, and the volume fact maps drive T to
 * /dev/shm through an environment variable, so both expect a Linux host.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using IOSystem;
using Xunit;

public class BinaryFileTests
{
    [Fact]
    public void CreateWithASizeMakesAFileOfThatSizeThatDisposeDeletes()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string FilePath = Folder.Combine("sized.bin");
            IOBinaryFile File = new IOBinaryFile();
            // Create with a size of 5000 opens the file and also extends it, so FileInfo reports
            // 5000 bytes before anything is written.
            Assert.True(File.Create(FilePath, 5000));
            Assert.True(File.HasOpen);
            Assert.Equal(5000, new FileInfo(FilePath).Length);
            // Dispose is expected to remove the file, not just close it; the exists check that
            // follows fails if the file is left behind.
            File.Dispose();
            Assert.False(System.IO.File.Exists(FilePath));
        }
    }

    [Fact]
    public void DeleteNeedsAnOpenFileAndEmptyPathsAreRefused()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string FilePath = Folder.Combine("made.bin");
            IOBinaryFile File = new IOBinaryFile();
            // An empty path is refused, and the same object can still make the next Create call.
            Assert.False(File.Create(string.Empty));
            Assert.True(File.Create(FilePath));
            Assert.True(File.FlushBuffer());
            // Delete acts on the file this object has open; once that file is gone, the second
            // Delete has nothing to act on and returns false.
            Assert.True(File.Delete());
            Assert.False(System.IO.File.Exists(FilePath));
            Assert.False(File.Delete());
            // A path inside a missing folder makes Create fail instead of making the folder.
            Assert.False(File.Create(Folder.Combine("missing", "x.bin"), 10));
        }
    }
}

public class FileHelperTests
{
    [Fact]
    public void ExistsMoveAndDelete()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string Source = Folder.File("a.txt", "a"), Dest = Folder.Combine("b.txt");
            // Exists is true only for files: the test folder, which is a directory, gives false.
            Assert.True(IOFile.Exists(Source));
            Assert.False(IOFile.Exists(Folder.Path));
            Assert.False(IOFile.Exists(Dest));
            Assert.True(IOFile.Move(Source, Dest));
            Assert.False(File.Exists(Source));
            Assert.Equal("a", File.ReadAllText(Dest));

            string Other = Folder.File("c.txt", "c");
            // Move refuses a destination that already exists, and the next line shows the
            // destination keeps its old content.
            Assert.False(IOFile.Move(Other, Dest));
            Assert.Equal("a", File.ReadAllText(Dest));
            Assert.True(IOFile.Delete(Dest));
            Assert.False(IOFile.Delete(Dest));
        }
    }
}

public class FileReaderWriterTests
{
    [Fact]
    public void FontRoundTrips()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string FilePath = Folder.Combine("font.bin");
            using (IOFileWriter Writer = new IOFileWriter())
            {
                Assert.True(Writer.CreateFileAlways(FilePath));
                Assert.True(Writer.WriteFont("DejaVu Sans", 9.5f, FontStyle.Bold | FontStyle.Underline, GraphicsUnit.Pixel));
                Assert.True(Writer.WriteFont(new Font("DejaVu Serif", 14f, FontStyle.Italic, GraphicsUnit.Point)));
                // An empty family name makes WriteFont return false, so the reader meets only the
                // two records written before it.
                Assert.False(Writer.WriteFont(string.Empty, 9f, FontStyle.Regular, GraphicsUnit.Point));
            }
            using (IOFileReader Reader = new IOFileReader())
            {
                Assert.True(Reader.OpenFile(FilePath));
                Font First = Reader.ReadFont(), Second = Reader.ReadFont();
                Assert.Equal(9.5f, First.Size);
                Assert.Equal(FontStyle.Bold | FontStyle.Underline, First.Style);
                Assert.Equal(GraphicsUnit.Pixel, First.Unit);
                Assert.Equal(14f, Second.Size);
                Assert.Equal(FontStyle.Italic, Second.Style);
                // After two records the reader is at the end with no error; only the extra
                // ReadFont call below returns null and sets HasError.
                Assert.True(Reader.EndOfFile);
                Assert.False(Reader.HasError);
                Assert.Null(Reader.ReadFont());
                Assert.True(Reader.HasError);
            }
        }
    }

    [Fact]
    public void ShortRecordSetsTheError()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string FilePath = Folder.Combine("short.bin");
            // The six bytes open with 3,0,0,0 and carry just two more, too few for the record
            // ReadFont expects.
            File.WriteAllBytes(FilePath, new byte[] { 3, 0, 0, 0, (byte)'a', 0 });
            using (IOFileReader Reader = new IOFileReader())
            {
                Assert.True(Reader.OpenFile(FilePath));
                Assert.Equal(6, Reader.Size);
                Assert.Null(Reader.ReadFont());
                Assert.True(Reader.HasError);
                Assert.False(Reader.OpenFile(Folder.Combine("missing.bin")));
            }
        }
    }

    [Fact]
    public void FullDiskIsReported()
    {
        using (IOFileWriter Writer = new IOFileWriter())
        {
            // Opening /dev/full succeeds but every write to it fails with a disk-full error, so
            // the first WriteFont returns false.
            Assert.True(Writer.CreateFileAlways("/dev/full"));
            Assert.False(Writer.WriteFont("DejaVu Sans", 9f, FontStyle.Regular, GraphicsUnit.Point));
            Assert.True(IOFileWriter.IsLastErrorDiskFull);
            Assert.True(IOSystemError.IsFullDisk);
            Assert.True(Writer.HasError);
        }
    }
}

public class DirectoryTests
{
    [Fact]
    public void CreateExistsAndSystemType()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string Sub = Folder.Combine("sub");
            // Create returns true only when it makes the folder; it returns false both for an
            // existing folder and for a path whose parent is missing.
            Assert.True(IODirectory.Create(Sub));
            Assert.False(IODirectory.Create(Sub));
            Assert.False(IODirectory.Create(Folder.Combine("no", "such")));
            Assert.True(IODirectory.Exists(Sub));
            Assert.Equal(IOSystemType.Directory, IODirectory.GetSystemType(Sub));
            Assert.Equal(IOSystemType.File, IODirectory.GetSystemType(Folder.File("f.txt", "x")));
            Assert.Equal(IOSystemType.Nothing, IODirectory.GetSystemType(Folder.Combine("missing")));
        }
    }

    [Fact]
    public void ReadOnlyAttributeIsSetAndRead()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string Sub = Folder.Combine("sub");
            Directory.CreateDirectory(Sub);
            Assert.True(IODirectory.SetAttribute(Sub, IOSystemAttribute.ReadOnly));
            IOSystemAttribute Flags = IOSystemAttribute.Nothing;
            Assert.True(IODirectory.Attribute(Sub, ref Flags));
            // The folder reports the Directory flag beside the ReadOnly flag set above, so the
            // expected value holds both.
            Assert.Equal(IOSystemAttribute.ReadOnly | IOSystemAttribute.Directory, Flags);
            Assert.Equal(Flags, IODirectory.GetAttribute(Sub));
            // Remove clears the attribute before removing.
            Assert.True(IODirectory.Remove(Sub));
            // On a removed path Attribute returns false and sets the ref argument to Nothing
            // instead of keeping the earlier flags.
            Assert.False(IODirectory.Attribute(Sub, ref Flags));
            Assert.Equal(IOSystemAttribute.Nothing, Flags);
        }
    }

    [Fact]
    public void MoveAndRemoveTrees()
    {
        using (TestFolder Folder = new TestFolder())
        {
            Folder.File(Path.Combine("a", "x", "y", "deep.txt"), "1");
            Folder.File(Path.Combine("a", "top.txt"), "2");
            Assert.True(IODirectory.Move(Folder.Combine("a"), Folder.Combine("b")));
            Assert.True(File.Exists(Folder.Combine("b", "x", "y", "deep.txt")));

            // Remove with its default second argument fails on this non-empty tree, while passing
            // false removes the tree with its contents.
            Assert.False(IODirectory.Remove(Folder.Combine("b")));
            Assert.True(IODirectory.Remove(Folder.Combine("b"), false));
            Assert.False(Directory.Exists(Folder.Combine("b")));
        }
    }

    [Fact]
    public void FindEntryListsSubfolderContentFirst()
    {
        using (TestFolder Folder = new TestFolder())
        {
            Folder.File("a.txt", "12345");
            Folder.File(Path.Combine("sub", "b.txt"), "1");
            string S = IODirectory.DirectorySeparator;

            IOSystemEntry[] Entries = IODirectory.FindEntry(true, true, true, true, Folder.Path);
            string[] Paths = Entries.Select(e => e.Path).ToArray();
            Assert.Equal(new[] { Folder.Combine("a.txt"), Folder.Combine("sub"), Folder.Combine("sub", "b.txt") }, Paths.OrderBy(p => p, StringComparer.Ordinal));
            // A folder's contents come before the folder itself: b.txt inside sub precedes sub in
            // the returned array.
            Assert.True(Array.IndexOf(Paths, Folder.Combine("sub", "b.txt")) < Array.IndexOf(Paths, Folder.Combine("sub")));
            IOSystemEntry File = Entries.First(e => e.Name == "a.txt");
            Assert.Equal(5, File.Size);
            // Directory holds the parent path with a trailing separator, not the entry's own path.
            Assert.Equal(Folder.Path + S, File.Directory);
            // The time is compared with DateTime.UtcNow, so it is expected in UTC; the five-minute
            // window allows for slow runs.
            Assert.True(Math.Abs((File.LastWriteTime - DateTime.UtcNow).TotalMinutes) < 5);
            Assert.True(Entries.First(e => e.Name == "sub").IsDirectory);

            // With only the first flag true, the call lists only the subfolder and leaves its
            // LastWriteTime at the default.
            IOSystemEntry[] Folders = IODirectory.FindEntry(true, false, false, false, Folder.Path);
            Assert.Equal("sub", Assert.Single(Folders).Name);
            Assert.Equal(default(DateTime), Folders[0].LastWriteTime);
            Assert.Null(IODirectory.FindEntry(true, true, false, false, Folder.Combine("missing")));
        }
    }
}

public class VolumeTests
{
    /// <summary>
    /// The static constructor runs before any fact in the class, so drive T already maps to
    /// /dev/shm when the facts run.
    /// </summary>
    static VolumeTests()
    {
        Environment.SetEnvironmentVariable("IOSYSTEM_DRIVE_T", "/dev/shm");
    }

    // Under Mono the volume separator is '/', so a root is given with its colon.
    [Fact]
    public void DrivesFollowTheirFolders()
    {
        Assert.True(IOVolume.IsReady("C:"));
        Assert.True(IOVolume.IsReady("T:"));
        Assert.False(IOVolume.IsReady("Q:"));
        Assert.Equal(IOSystemVolumeType.Ram, IOVolume.GetTypeFrom("T:"));
        Assert.Equal(IOSystemVolumeType.NoRootDirectory, IOVolume.GetTypeFrom("Q:"));
        // Bit n stands for drive letter A plus n, so C is bit 2, T is bit 19 and Q is bit 16; the
        // mask keeps those three bits and expects C and T set and Q clear.
        Assert.Equal((1u << 2) | (1u << 19), IOVolume.GetLogicalValue() & ((1u << 2) | (1u << 19) | (1u << 16)));
        Assert.True(IOVolume.SetName("T:", "DATA"));
        Assert.False(IOVolume.SetName("Q:", "DATA"));
    }
}
