/*
 * Creates a uniquely named folder in the temp directory for one test. It lets the test add text
 * files at relative paths and build paths beneath it, and deletes the whole tree afterwards.
 */
using System;
using System.IO;

/// <summary>
/// A fresh folder under the temp path, removed with its content on Dispose.
/// </summary>
public sealed class TestFolder : IDisposable
{
    public readonly string Path;

    public TestFolder()
    {
        Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "iosystem-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Path);
    }

    public string File(string Name, string Text)
    {
        string FilePath = System.IO.Path.Combine(Path, Name);
        // Parent folders are created first so Name may contain subfolders, as the walk tests use.
        Directory.CreateDirectory(System.IO.Path.GetDirectoryName(FilePath));
        System.IO.File.WriteAllText(FilePath, Text);
        return FilePath;
    }

    public string Combine(params string[] Names)
    {
        string Value = Path;
        foreach (string Name in Names) Value = System.IO.Path.Combine(Value, Name);
        return Value;
    }

    public void Dispose()
    {
        // Returns early when the folder is already gone, as after a second Dispose.
        if (!Directory.Exists(Path)) return;
        // Attributes are reset because Directory.Delete fails on read-only entries.
        foreach (string Item in Directory.GetFileSystemEntries(Path, "*", SearchOption.AllDirectories))
            System.IO.File.SetAttributes(Item, FileAttributes.Normal);
        Directory.Delete(Path, true);
    }
}
