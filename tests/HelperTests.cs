/*
 * Checks the IOSystem helpers that work on strings, enums and raw memory rather than on the disk.
 * They cover path and volume splitting, hot-key and show-command text, decoding of device-change
 * blocks, version-resource keys, and error text. The path facts build their inputs from the
 * library's own separators, so the expectations hold whatever the platform uses. The device facts
 * allocate native blocks with Block and free them in finally, because the decoders read straight
 * from that memory.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using IOSystem;
using Xunit;

public class PathHelperTests
{
    /// <summary>
    /// The separator is taken from the library rather than from Path, so the expected strings use
    /// the same separator the helpers split on.
    /// </summary>
    static readonly string S = IODirectory.DirectorySeparator;

    [Fact]
    public void DirectoryHelpersSplitOnTheSeparator()
    {
        // The extended-path prefix is added once; a path that already carries it comes back
        // unchanged.
        Assert.Equal(@"\\?\x", IODirectory.GetExtendedPath("x"));
        Assert.Equal(@"\\?\x", IODirectory.GetExtendedPath(@"\\?\x"));
        Assert.Equal("b", IODirectory.GetName("a" + S + "b" + S));
        Assert.Equal("a", IODirectory.GetName("a"));
        Assert.Equal("a" + S, IODirectory.GetPathWithSeparator("a"));
        Assert.Equal("a" + S, IODirectory.GetPathWithSeparator("a" + S));
        Assert.Equal("a" + S + "b", IODirectory.GetDirectoryName("a" + S + "b" + S + "c"));
        Assert.Equal("a" + S, IODirectory.GetDirectoryNameWithSeparator("a" + S + "b"));
        // A path with only a leading separator has no parent name, and a null path gives an empty
        // string instead of an exception.
        Assert.Equal(string.Empty, IODirectory.GetDirectoryName(S + "a"));
        Assert.Equal(string.Empty, IODirectory.GetName(null));
    }

    [Fact]
    public void VolumeRootsEndAtTheFirstVolumeSeparator()
    {
        string V = IOVolume.VolumeSeparator, D = IOVolume.DirectorySeparator;
        // A bare letter gets the volume separator appended, and a longer path is cut after its
        // first volume separator, so both give D followed by the separator.
        Assert.Equal("D" + V, IOVolume.GetPathRoot("D"));
        Assert.Equal("D" + V, IOVolume.GetPathRoot("D" + V + "data"));
        Assert.Equal("D" + V + D, IOVolume.GetPathRootWithSeparator("D"));
        Assert.Equal(string.Empty, IOVolume.GetPathRoot(null));
        Assert.Equal(IOSystemVolumeType.Unknown, IOVolume.GetTypeFrom(string.Empty));
        Assert.False(IOVolume.SetName("C", string.Empty));
    }
}

public class LinkTextTests
{
    [Fact]
    public void HotKeyTextNeedsAKeyAndIsRebuiltInOrder()
    {
        // Empty text counts as valid, meaning no hot key; any other text must hold a non-modifier
        // key and only known names.
        Assert.True(IOLink.IsHotKey(string.Empty));
        Assert.True(IOLink.IsHotKey("Control+Shift+A"));
        Assert.False(IOLink.IsHotKey("Control+Alt"));
        Assert.False(IOLink.IsHotKey("Control+Bogus"));
        // MakeHotKey rebuilds the text with Control before Shift, Alt before Extended and the key
        // last, dropping empty parts such as the double plus; any unknown name makes the result
        // empty.
        Assert.Equal("Control+Shift+A", IOLink.MakeHotKey("Shift+A+Control"));
        Assert.Equal("Alt+Extended+F5", IOLink.MakeHotKey("Extended++Alt+F5"));
        Assert.Equal(string.Empty, IOLink.MakeHotKey("Shift+Bogus"));

        IOLink Link = new IOLink();
        Link.HotKeyFlags = IOLinkHotKey.Control;
        Assert.Equal(Keys.None, Link.HotKeyEnum);
    }

    [Fact]
    public void ShowCommandTextMapsToTheEnum()
    {
        Assert.True(IOLink.IsShowCmd("Maximized"));
        Assert.False(IOLink.IsShowCmd("Hidden"));
        Assert.Equal("NoActive", IOLink.MakeShowCmd("NoActive"));
        Assert.Equal(string.Empty, IOLink.MakeShowCmd("Nothing"));

        IOLink Link = new IOLink();
        // Setting ShowCmdString sets ShowCmd; after an unknown string, ShowCmdString reads back as
        // empty.
        Link.ShowCmdString = "Normal";
        Assert.Equal(IOLinkShowCmd.Normal, Link.ShowCmd);
        Link.ShowCmdString = "bogus";
        Assert.Equal(string.Empty, Link.ShowCmdString);
        Link.IconString = "x";
        Assert.Equal(0, Link.IconIndex);
    }
}

public class DeviceDecoderTests
{
    // A volume block holds its 32-bit unit mask at offset 12; a handle block (DEV_BROADCAST_HANDLE)
    // holds its pointer-sized handle at 12 in a 32-bit process and at 16 in a 64-bit one.
    internal static IntPtr Block(uint Type, long Value)
    {
        // The block is zeroed first, so every field this method does not write reads as zero.
        IntPtr Memory = Marshal.AllocHGlobal(64);
        Marshal.Copy(new byte[64], 0, Memory, 64);
        Marshal.WriteInt32(Memory, 0, 64);
        Marshal.WriteInt32(Memory, 4, (int)Type);
        // Type 6 is the handle block, whose pointer-sized field is placed by process bitness; any
        // other type gets a 32-bit value at 12.
        if (Type == 6)
        {
            Marshal.WriteIntPtr(Memory, IntPtr.Size == 8 ? 16 : 12, new IntPtr(Value));
        }
        else
        {
            Marshal.WriteInt32(Memory, 12, (int)Value);
        }
        return Memory;
    }

    [Fact]
    public void VolumeAndHandleBlocksDecode()
    {
        IntPtr Volume = Block(2, 0x4), Handle = Block(6, 1234);
        try
        {
            IODeviceChangeArgs Args = new IODeviceChangeArgs(new IntPtr(0x8000), Volume);
            Assert.Equal(IODeviceChangeType.DeviceArrival, Args.Type);
            Assert.Equal(IODeviceType.Volume, Args.DeviceType);
            Assert.Equal(0x4u, Args.GetVolumeMask());
            Assert.Equal(IntPtr.Zero, Args.GetHandle());

            Args = new IODeviceChangeArgs(new IntPtr(0x8004), Handle);
            Assert.Equal(new IntPtr(1234), Args.GetHandle());
            Assert.Equal(0u, Args.GetVolumeMask());
            // GetResult gives 1 until DenyRemove is set, and then a different fixed value.
            Assert.Equal(new IntPtr(1), Args.GetResult());
            Args.DenyRemove = true;
            Assert.Equal(new IntPtr(1112363332), Args.GetResult());

            // The static decoders give the same results as IODeviceChangeArgs without building
            // one; 0x8004 decodes as DeviceRemoveComplete and 0x8000 as DeviceArrival.
            Assert.Equal(IODeviceChangeType.DeviceRemoveComplete, IODeviceNotification.GetChangeType(new IntPtr(0x8004)));
            Assert.Equal(IODeviceType.Handle, IODeviceNotification.GetNotifyType(Handle));
            Assert.Equal(0x4u, IODeviceNotification.GetVolumeMask(Volume));
            Assert.Equal(0u, IODeviceNotification.GetVolumeMask(Handle));
            Assert.Equal(new IntPtr(1234), IODeviceNotification.GetHandle(Handle));
            Assert.Equal(IntPtr.Zero, IODeviceNotification.GetHandle(Volume));
        }
        finally
        {
            Marshal.FreeHGlobal(Volume);
            Marshal.FreeHGlobal(Handle);
        }
    }

    [Fact]
    public void MissingBlockDecodesAsNothing()
    {
        Assert.Equal(IODeviceType.Nothing, new IODeviceChangeArgs(new IntPtr(7), IntPtr.Zero).DeviceType);
        Assert.Equal(IODeviceType.Nothing, IODeviceNotification.GetNotifyType(IntPtr.Zero));
        Assert.Equal(0u, IODeviceNotification.GetVolumeMask(IntPtr.Zero));
    }
}

public class ResourceKeyTests
{
    [Fact]
    public void LanguageKeysCarryTheLocaleAndCodePage1200()
    {
        // 1033 is 0409 in hex, so the key is the four-digit hex LCID followed by 04b0, which is
        // 1200 in hex.
        IOResourceVersionLanguage Language = new IOResourceVersionLanguage(1033);
        Assert.Equal("040904b0", Language.Key);
        Assert.Equal(1033, Language.LCID);
        Assert.Equal("en", Language.TwoLetter);
        // 70000 does not fit in four hex digits, and the key then shows ffff. Setting a culture
        // name replaces the LCID: de-DE gives 0407, and an unknown name gives 0000.
        Language.LCID = 70000;
        Assert.Equal("ffff04b0", Language.Key);
        Language.TwoLetter = "de-DE";
        Assert.Equal("040704b0", Language.Key);
        Language.ThreeLetter = "no-such-culture";
        Assert.Equal("000004b0", Language.Key);
        Assert.Equal("000004b0", new IOResourceVersionLanguage().Key);
        Assert.Equal(0, IOResourceVersion.GetLCID("no-such-culture"));
    }

    [Fact]
    public void StringKeysParseWithoutCase()
    {
        IOResourceVersionString Item = new IOResourceVersionString(IOResourceVersionStringKey.CompanyName, null);
        Assert.Equal("CompanyName", Item.Key);
        Assert.Equal(string.Empty, Item.Value);
        // Sizes are UTF-16 bytes including a terminator: CompanyName has 11 characters, so (11 +
        // 1) × 2 gives 24, and the empty value needs 2.
        Assert.Equal(24u, Item.KeySize);
        Assert.Equal(2u, Item.ValueSize);
        Assert.Equal(9, new IOResourceVersionString(IOResourceVersionStringKey.CompanyName, "Acme Ltd").ValueLength);

        IOResourceVersion Version = new IOResourceVersion();
        IOResourceVersionLanguage Language = Version.InstallLanguage(1031);
        Language.AddItem(IOResourceVersionStringKey.ProductName, "x");
        Assert.Same(Language, Version.InstallLanguage("de-DE"));
        // Each language is stored as one value, with the code page 0x04B0 in the high word and the
        // LCID 0x0407, which is 1031, in the low word.
        Assert.Equal(new uint[] { 0x04B00407 }, Version.VersionVarLanguageList[0].ItemList);
        Assert.Null(Version.InstallLanguage(-1));
    }
}

public class SystemErrorTests
{
    [Fact]
    public void ToStringLeavesOutMissingParts()
    {
        // ToString joins the parts with a comma and a space and skips null ones, so the first case
        // drops the second path and the second case drops the name.
        Assert.Equal("True, NoDelete, Delete, a, /x/a",
            new IOSystemError(true, IOSystemErrorType.NoDelete, IOSystemAction.Delete, "a", "/x/a", null).ToString());
        Assert.Equal("False, NoOverride, Copy, /x/a, /y/a",
            new IOSystemError(false, IOSystemErrorType.NoOverride, IOSystemAction.Copy, null, "/x/a", "/y/a").ToString());
    }
}
