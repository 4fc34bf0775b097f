/*
 * Runs the IODirectory walks (Find, Value, Delete, Copy, Move and Shredder) over a small tree and
 * checks both the files on disk and the events raised. Recorder receives the callbacks through the
 * IOSystemMessage it wraps, logs each one as a tag plus the current item's Name, and collects
 * errors. Through OnEvent, a test can react by setting Break, BreakSubSystem or BreakWorking on
 * that same message. The tree is root/a.txt with 5000 bytes, plus root/sub holding b.txt and c.txt
 * with 2 and 3 bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IOSystem;
using Xunit;

/// <summary>
/// Records what a walk tells it, as "tag:name"; OnEvent may raise break flags.
/// </summary>
sealed class Recorder : IIOSystemMessage
{
    public readonly List<string> Events = new List<string>();
    public readonly List<IOSystemError> Errors = new List<IOSystemError>();
    public readonly IOSystemMessage Message;
    /// <summary>
    /// Starts as a no-op so Add can call it without a null check.
    /// </summary>
    public Action<string> OnEvent = e => { };

    /// <summary>
    /// The message is built around this receiver, so the walk calls back into the methods below.
    /// </summary>
    public Recorder() { Message = new IOSystemMessage(this); }

    void Add(string Tag)
    {
        // Message.Name is read at the moment of the callback, giving the item being handled right
        // then.
        string Event = Tag + ":" + Message.Name;
        Events.Add(Event);
        OnEvent(Event);
    }

    /// <summary>
    /// Returns -1 for an event that never occurred.
    /// </summary>
    public int Index(string Event) { return Events.IndexOf(Event); }

    public void IOMessageDirectoryBefore() { Add("DB"); }
    public void IOMessageDirectoryAfter() { Add("DA"); }
    public void IOMessageDirectoryError(IOSystemError Error) { Errors.Add(Error); Add("DE"); }
    public void IOMessageFileBefore() { Add("FB"); }
    public void IOMessageFileWorking(IOSystemWorking Type) { Add("FW-" + Type); }
    public void IOMessageFileAfter() { Add("FA"); }
    public void IOMessageFileError(IOSystemError Error) { Errors.Add(Error); Add("FE"); }
}

public class WalkTests
{
    static TestFolder Tree()
    {
        TestFolder Folder = new TestFolder();
        Folder.File(Path.Combine("root", "a.txt"), new string('a', 5000));
        Folder.File(Path.Combine("root", "sub", "b.txt"), "bb");
        Folder.File(Path.Combine("root", "sub", "c.txt"), "ccc");
        return Folder;
    }

    static string[] Files(string Root)
    {
        // Paths are cut to the part below Root and sorted ordinally so two trees compare element
        // by element.
        return Directory.GetFileSystemEntries(Root, "*", SearchOption.AllDirectories).Select(p => p.Substring(Root.Length)).OrderBy(p => p, StringComparer.Ordinal).ToArray();
    }

    [Fact]
    public void FindReportsEveryItemBeforeAndAfter()
    {
        using (TestFolder Folder = Tree())
        {
            Recorder Receiver = new Recorder();
            Assert.True(IODirectory.Find(Folder.Combine("root"), Receiver.Message));
            // Three files and the sub folder each give a before and an after event, 8 in total;
            // root itself raises none.
            Assert.Equal(8, Receiver.Events.Count);
            Assert.True(Receiver.Index("FB:a.txt") < Receiver.Index("FA:a.txt"));
            Assert.True(Receiver.Index("DB:sub") < Receiver.Index("FB:b.txt"));
            Assert.True(Receiver.Index("FB:b.txt") < Receiver.Index("FA:b.txt"));
            // A folder's before and after events bracket the events of the files inside it.
            Assert.True(Receiver.Index("FA:c.txt") < Receiver.Index("DA:sub"));
        }
    }

    [Fact]
    public void ValueCountsFilesBytesAndClusters()
    {
        using (TestFolder Folder = Tree())
        {
            Recorder Receiver = new Recorder();
            // 4096 is the cluster size that each file is rounded up to.
            Assert.True(IODirectory.Value(Folder.Combine("root"), 4096, Receiver.Message));
            // Only sub counts as a directory, not the root being walked.
            Assert.Equal(1, Receiver.Message.ValueDirectoryCount);
            Assert.Equal(3, Receiver.Message.ValueFileCount);
            Assert.Equal(5005, Receiver.Message.ValueFileSize);
            // a.txt's 5000 bytes need two clusters, 8192, while b.txt and c.txt need one each.
            Assert.Equal(8192 + 4096 + 4096, Receiver.Message.ValueClusterSize);
        }
    }

    [Fact]
    public void DeleteRemovesTheTree()
    {
        using (TestFolder Folder = Tree())
        {
            Recorder Receiver = new Recorder();
            Assert.True(IODirectory.Delete(Folder.Combine("root"), Receiver.Message));
            Assert.False(Directory.Exists(Folder.Combine("root")));
            Assert.Empty(Receiver.Errors);
        }
    }

    [Fact]
    public void CopyMakesAnEqualTreeAndReportsItsWork()
    {
        using (TestFolder Folder = Tree())
        {
            Recorder Receiver = new Recorder();
            Assert.True(IODirectory.Copy(Folder.Combine("root"), Folder.Combine("copy"), Receiver.Message));
            Assert.Equal(Files(Folder.Combine("root")), Files(Folder.Combine("copy")));
            Assert.Equal(new string('a', 5000), File.ReadAllText(Folder.Combine("copy", "a.txt")));
            Assert.Equal("ccc", File.ReadAllText(Folder.Combine("copy", "sub", "c.txt")));
            // Each file is read before it is written.
            Assert.True(Receiver.Index("FW-Read:a.txt") < Receiver.Index("FW-Write:a.txt"));
            // WorkSize sums the bytes copied: 5000 + 2 + 3.
            Assert.Equal(5005, Receiver.Message.WorkSize);
            Assert.Empty(Receiver.Errors);
        }
    }

    [Fact]
    public void MoveLeavesTheTreeOnlyAtTheDestination()
    {
        using (TestFolder Folder = Tree())
        {
            string[] Before = Files(Folder.Combine("root"));
            Recorder Receiver = new Recorder();
            Assert.True(IODirectory.Move(Folder.Combine("root"), Folder.Combine("moved"), Receiver.Message));
            Assert.False(Directory.Exists(Folder.Combine("root")));
            Assert.Equal(Before, Files(Folder.Combine("moved")));
            Assert.Equal("bb", File.ReadAllText(Folder.Combine("moved", "sub", "b.txt")));
        }
    }

    [Fact]
    public void ShredderKeepsSizesAndChangesEveryByte()
    {
        using (TestFolder Folder = Tree())
        {
            byte[] Before = File.ReadAllBytes(Folder.Combine("root", "a.txt"));
            Recorder Receiver = new Recorder();
            Assert.True(IODirectory.Shredder(Folder.Combine("root"), Receiver.Message));
            byte[] After = File.ReadAllBytes(Folder.Combine("root", "a.txt"));
            Assert.Equal(Before.Length, After.Length);
            // Every single byte must change, not just the content as a whole.
            Assert.All(Enumerable.Range(0, After.Length), i => Assert.NotEqual(Before[i], After[i]));
            Assert.NotEqual("ccc", File.ReadAllText(Folder.Combine("root", "sub", "c.txt")));
            // c.txt keeps its 3-byte length while its text changes.
            Assert.Equal(3, new FileInfo(Folder.Combine("root", "sub", "c.txt")).Length);
            Assert.Contains("FW-Write:a.txt", Receiver.Events);
        }
    }

    [Fact]
    public void BreakEndsTheWalk()
    {
        using (TestFolder Folder = Tree())
        {
            Recorder Receiver = new Recorder();
            // Break is set on the first file-before event, whichever file the walk reaches first.
            Receiver.OnEvent = e => { if (e.StartsWith("FB:")) Receiver.Message.Break = true; };
            // A broken walk returns false, no file gets its after event, and all three files
            // remain.
            Assert.False(IODirectory.Delete(Folder.Combine("root"), Receiver.Message));
            Assert.Single(Receiver.Events, e => e.StartsWith("FB:"));
            Assert.DoesNotContain(Receiver.Events, e => e.StartsWith("FA:"));
            Assert.Equal(3, Directory.GetFiles(Folder.Combine("root"), "*", SearchOption.AllDirectories).Length);
        }
    }

    [Fact]
    public void BreakSubSystemSkipsTheRestOfAFolder()
    {
        using (TestFolder Folder = Tree())
        {
            Recorder Receiver = new Recorder();
            // Whichever of b.txt and c.txt comes first stops the rest of sub, so the test does not
            // depend on the order inside sub.
            Receiver.OnEvent = e => { if (e == "FB:b.txt" || e == "FB:c.txt") Receiver.Message.BreakSubSystem = true; };
            Assert.True(IODirectory.Find(Folder.Combine("root"), Receiver.Message));
            Assert.Single(Receiver.Events, e => e == "FB:b.txt" || e == "FB:c.txt");
            // The folder still gets its after event, a.txt is still handled, and Find still
            // returns true.
            Assert.Contains("DA:sub", Receiver.Events);
            Assert.Contains("FA:a.txt", Receiver.Events);
        }
    }

    [Fact]
    public void BreakWorkingSkipsOneItem()
    {
        using (TestFolder Folder = Tree())
        {
            Recorder Receiver = new Recorder();
            // BreakWorking skips only a.txt: it gets no copy and no after event, while sub's files
            // are still copied and Copy returns true.
            Receiver.OnEvent = e => { if (e == "FB:a.txt") Receiver.Message.BreakWorking = true; };
            Assert.True(IODirectory.Copy(Folder.Combine("root"), Folder.Combine("copy"), Receiver.Message));
            Assert.False(File.Exists(Folder.Combine("copy", "a.txt")));
            Assert.True(File.Exists(Folder.Combine("copy", "sub", "b.txt")));
            Assert.DoesNotContain("FA:a.txt", Receiver.Events);
        }
    }

    [Fact]
    public void ExistingDestinationIsKeptWithoutOverride()
    {
        using (TestFolder Folder = Tree())
        {
            Folder.File(Path.Combine("copy", "a.txt"), "old");
            Recorder Receiver = new Recorder();
            Assert.True(IODirectory.Copy(Folder.Combine("root"), Folder.Combine("copy"), Receiver.Message));
            // The existing file yields one NoOverride error for a file during Copy, yet the walk
            // still returns true and the old text stays.
            IOSystemError Error = Assert.Single(Receiver.Errors);
            Assert.Equal(IOSystemErrorType.NoOverride, Error.Type);
            Assert.Equal(IOSystemAction.Copy, Error.Action);
            Assert.False(Error.IsDirectory);
            Assert.Equal("old", File.ReadAllText(Folder.Combine("copy", "a.txt")));

            Receiver = new Recorder();
            // With OverrideFile set, moving onto the same destination replaces a.txt, as well as
            // the files that Copy already placed in sub, without errors.
            Receiver.Message.OverrideFile = true;
            Assert.True(IODirectory.Move(Folder.Combine("root"), Folder.Combine("copy"), Receiver.Message));
            Assert.Empty(Receiver.Errors);
            Assert.Equal(5000, new FileInfo(Folder.Combine("copy", "a.txt")).Length);
        }
    }

    [Fact]
    public void FolderThatCannotBeListedIsADirectoryError()
    {
        using (TestFolder Folder = new TestFolder())
        {
            Recorder Receiver = new Recorder();
            // A missing root cannot be opened, so Find returns false and reports one directory
            // error carrying that path as its source.
            Assert.False(IODirectory.Find(Folder.Combine("missing"), Receiver.Message));
            IOSystemError Error = Assert.Single(Receiver.Errors);
            Assert.True(Error.IsDirectory);
            Assert.Equal(IOSystemErrorType.NoOpen, Error.Type);
            Assert.Equal(Folder.Combine("missing"), Error.Source);
            // An empty path and a null message are both refused.
            Assert.False(IODirectory.Find(string.Empty, Receiver.Message));
            Assert.False(IODirectory.Find(Folder.Path, null));
        }
    }
}
