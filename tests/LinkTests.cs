/*
 * Builds shortcut files byte by byte with LinkFile and checks that IOLink loads them, lists them
 * from the desktop and finds them by target. The static constructor points IOSYSTEM_PROFILE at a
 * fresh temporary folder before any fact runs, so the desktop and special-folder paths resolve
 * under it. The folder is deleted with its contents when the process exits.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using IOSystem;
using Xunit;

public class LinkTests
{
    static readonly string Profile;

    static LinkTests()
    {
        Profile = Path.Combine(Path.GetTempPath(), "iosystem-profile-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("IOSYSTEM_PROFILE", Profile);
        Directory.CreateDirectory(Path.Combine(Profile, "Desktop"));
        // The folder is removed at process exit rather than per fact, because the desktop files
        // live in it.
        AppDomain.CurrentDomain.ProcessExit += (Sender, Args) => Directory.Delete(Profile, true);
    }

    /// <summary>
    /// A .lnk in the MS-SHLLINK layout: header, LinkInfo with the target path, Unicode StringData.
    /// </summary>
    static byte[] LinkFile(string Target, string Description, string WorkingDirectory, string Arguments, string IconLocation, int IconIndex, int ShowCommand, ushort HotKey)
    {
        MemoryStream Stream = new MemoryStream();
        BinaryWriter Writer = new BinaryWriter(Stream);
        // The header holds its size 0x4C, the class identifier, and link flags declaring LinkInfo
        // plus Unicode name, working directory, arguments and icon strings, followed by the file
        // attributes.
        Writer.Write(0x4C);
        Writer.Write(new Guid("00021401-0000-0000-C000-000000000046").ToByteArray());
        Writer.Write(0x2 | 0x4 | 0x10 | 0x20 | 0x40 | 0x80);
        Writer.Write(0x20);
        // The 28 zero bytes cover three 8-byte times and the 4-byte file size; IconIndex,
        // ShowCommand and HotKey follow, then 10 reserved bytes.
        Writer.Write(new byte[28]);
        Writer.Write(IconIndex);
        Writer.Write(ShowCommand);
        Writer.Write(HotKey);
        Writer.Write(new byte[10]);

        // In the first fact the 17-character target plus its terminator is 18 bytes, so BaseOffset
        // is 45, SuffixOffset is 63 and the LinkInfo size is 64.
        byte[] BasePath = Encoding.ASCII.GetBytes(Target + "\0");
        int VolumeIdSize = 17;
        int BaseOffset = 28 + VolumeIdSize;
        int SuffixOffset = BaseOffset + BasePath.Length;
        Writer.Write(SuffixOffset + 1);
        Writer.Write(0x1C);
        Writer.Write(1);
        Writer.Write(28);
        Writer.Write(BaseOffset);
        Writer.Write(0);
        Writer.Write(SuffixOffset);
        // The 17-byte volume ID is four 32-bit fields plus a one-byte empty label at offset 16
        // within it.
        Writer.Write(VolumeIdSize);
        Writer.Write(3);
        Writer.Write(0x1234);
        Writer.Write(16);
        Writer.Write((byte)0);
        Writer.Write(BasePath);
        Writer.Write((byte)0);

        foreach (string Text in new[] { Description, WorkingDirectory, Arguments, IconLocation })
        {
            // Each string is a 16-bit character count followed by UTF-16 text without a
            // terminator.
            Writer.Write((ushort)Text.Length);
            Writer.Write(Encoding.Unicode.GetBytes(Text));
        }
        return Stream.ToArray();
    }

    [Fact]
    public void LoadFillsEveryProperty()
    {
        using (TestFolder Folder = new TestFolder())
        {
            string LinkPath = Path.Combine(Folder.Path, "Tool.lnk");
            // ShowCommand 3 and HotKey 0x0241 are stored raw; Load is expected to give Maximized
            // and only the low byte, 0x41.
            File.WriteAllBytes(LinkPath, LinkFile(@"C:\Tools\tool.exe", "A tool", @"C:\Tools", "-v", @"C:\Tools\tool.ico", 2, 3, 0x0241));
            IOLink Link = new IOLink();

            Assert.True(Link.Load(LinkPath));
            Assert.Equal("Tool", Link.Name);
            Assert.Equal(LinkPath, Link.LinkPath);
            Assert.Equal(@"C:\Tools\tool.exe", Link.Path);
            Assert.Equal("A tool", Link.Description);
            Assert.Equal(@"C:\Tools", Link.WorkingDirectory);
            Assert.Equal("-v", Link.Arguments);
            Assert.Equal(@"C:\Tools\tool.ico", Link.IconLocation);
            Assert.Equal(2, Link.IconIndex);
            Assert.Equal(IOLinkShowCmd.Maximized, Link.ShowCmd);
            Assert.Equal(0x41, Link.HotKey);
        }
    }

    [Fact]
    public void DesktopLinksAreListedAndFoundByTarget()
    {
        string Desktop = Path.Combine(Profile, "Desktop");
        Assert.Equal(Desktop, IOSpecialFolderInfo.Desktop);
        File.WriteAllBytes(Path.Combine(Desktop, "One.lnk"), LinkFile(@"C:\One\one.exe", "one", "", "", "", 0, 1, 0));
        File.WriteAllBytes(Path.Combine(Desktop, "Two.lnk"), LinkFile(@"C:\Two	wo.exe", "two", "", "", "", 0, 7, 0));
        File.WriteAllBytes(Path.Combine(Desktop, "Broken.lnk"), new byte[] { 0x4C, 0, 0, 0, 1, 2, 3 });
        File.WriteAllText(Path.Combine(Desktop, "notes.txt"), "not a link");

        // Only One and Two appear, so a broken .lnk and a text file are both skipped; the names
        // are sorted because the listing order is not checked.
        IOLink[] Links = IOLink.GetDesktopLinks(false);
        Assert.Equal(new[] { "One", "Two" }, Array.ConvertAll(Links, l => l.Name).OrderBy(n => n));
        Assert.Equal("Two", IOLink.GetDesktopLink(false, @"C:\Two	wo.exe").Name);
        Assert.Null(IOLink.GetDesktopLink(false, @"C:\Three	hree.exe"));
        Assert.False(new IOLink().Load(Path.Combine(Desktop, "Broken.lnk")));
        Assert.False(new IOLink().Load(Path.Combine(Desktop, "Missing.lnk")));
    }

    [Fact]
    public void SpecialFoldersLieUnderTheProfile()
    {
        Assert.Equal(Path.Combine(Profile, "Start Menu"), IOSpecialFolderInfo.StartMenu);
        Assert.Equal(Path.Combine(Profile, "Start Menu", "Programs"), IOSpecialFolderInfo.StartMenuPrograms);
        Assert.Equal(Path.Combine(Profile, "Start Menu", "Programs", "Startup"), IOSpecialFolderInfo.Startup);
        Assert.EndsWith(Path.Combine("Users", "Public", "Desktop"), IOSpecialFolderInfo.CommonDesktop);
        Assert.EndsWith("Program Files", IOSpecialFolderInfo.ProgramFilesX64);
    }
}
