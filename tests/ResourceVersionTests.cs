/*
 * Builds a version resource block in memory with two languages, reads it back through Load, and
 * checks the result. It checks the round trip, the byte layout of the header, fixed info and
 * translation entry, a block reordered so that it ends without padding, and the refusal of broken
 * input. Sample fills the version parts and strings and then calls CreateMemory. Bytes copies
 * MemorySize bytes out of Memory. LoadBytes hands a byte array to Load through unmanaged memory
 * that is freed right after the call.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using IOSystem;
using Xunit;

public class ResourceVersionTests
{
    static IOResourceVersion Sample()
    {
        IOResourceVersion Version = new IOResourceVersion();
        Version.FileVersionMajor = 1; Version.FileVersionMinor = 2; Version.FileVersionBuild = 3; Version.FileVersionPrivate = 4;
        // 70000 does not fit a 16-bit part; the round-trip test expects it to come back as 65535.
        Version.ProductVersionMajor = 5; Version.ProductVersionMinor = 6; Version.ProductVersionBuild = 7; Version.ProductVersionPrivate = 70000;
        IOResourceVersionLanguage English = Version.InstallLanguage("en-US");
        English.AddItem(IOResourceVersionStringKey.CompanyName, "Acme");
        English.AddItem(IOResourceVersionStringKey.ProductName, "Tool");
        // 1031 is 0x0407, so this language's key becomes 040704b0 beside 040904b0 for en-US.
        IOResourceVersionLanguage German = Version.InstallLanguage(1031);
        German.AddItem(IOResourceVersionStringKey.FileDescription, "Werkzeug");
        // An empty value is kept so the block holds a string entry with no value text.
        German.AddItem(IOResourceVersionStringKey.Comments, string.Empty);
        Assert.True(Version.CreateMemory());
        return Version;
    }

    static byte[] Bytes(IOResourceVersion Version)
    {
        byte[] Value = new byte[Version.MemorySize];
        Marshal.Copy(Version.Memory, Value, 0, Value.Length);
        return Value;
    }

    /// <summary>
    /// The buffer is freed as soon as Load returns, so a test that reads the result afterwards also
    /// shows the loaded object does not rely on that buffer.
    /// </summary>
    static IOResourceVersion LoadBytes(byte[] Block, out bool Loaded)
    {
        IntPtr Memory = Marshal.AllocHGlobal(Block.Length);
        Marshal.Copy(Block, 0, Memory, Block.Length);
        IOResourceVersion Version = new IOResourceVersion();
        Loaded = Version.Load(Memory, Block.Length);
        Marshal.FreeHGlobal(Memory);
        return Version;
    }

    [Fact]
    public void BlockRoundTripsThroughCreateMemoryAndLoad()
    {
        using (IOResourceVersion Source = Sample())
        {
            bool Loaded;
            IOResourceVersion Copy = LoadBytes(Bytes(Source), out Loaded);
            Assert.True(Loaded);
            // Copy still reports memory even though the buffer it was loaded from is already
            // freed.
            Assert.True(Copy.HasMemory);
            Assert.Equal(new[] { 1, 2, 3, 4 }, new[] { Copy.FileVersionMajor, Copy.FileVersionMinor, Copy.FileVersionBuild, Copy.FileVersionPrivate });
            // The private product part was set to 70000 and is expected back at the 16-bit
            // maximum.
            Assert.Equal(new[] { 5, 6, 7, 65535 }, new[] { Copy.ProductVersionMajor, Copy.ProductVersionMinor, Copy.ProductVersionBuild, Copy.ProductVersionPrivate });
            Assert.Equal(new[] { "040904b0", "040704b0" }, Copy.VersionLanguageList.Select(l => l.Key));
            Assert.Equal(new[] { "CompanyName=Acme", "ProductName=Tool" }, Copy.VersionLanguageList[0].StringList.Select(s => s.Key + "=" + s.Value));
            Assert.Equal(new[] { "FileDescription=Werkzeug", "Comments=" }, Copy.VersionLanguageList[1].StringList.Select(s => s.Key + "=" + s.Value));
            Assert.Equal(IOResourceVersionStringKey.FileDescription, Copy.VersionLanguageList[1].StringList[0].KeyEnum);
            // Each translation entry holds the language in its low word and the code page 0x04B0
            // in its high word, in the order the languages were installed.
            Assert.Equal(new uint[] { 0x04B00409, 0x04B00407 }, Assert.Single(Copy.VersionVarLanguageList).ItemList);
            // Rebuilding from the loaded values must give exactly the source bytes.
            Assert.Equal(Bytes(Source), Bytes(Copy));
            Copy.Dispose();
        }
    }

    [Fact]
    public void BlockStartsWithItsHeaderAndFixedInfo()
    {
        // Freed blocks full of 0xFF lie ready for the new object's fixed block.
        foreach (IntPtr Dirty in Enumerable.Range(0, 64).Select(i => Marshal.AllocHGlobal(52)).ToArray())
        {
            Marshal.Copy(Enumerable.Repeat((byte)0xFF, 52).ToArray(), 0, Dirty, 52);
            Marshal.FreeHGlobal(Dirty);
        }
        using (IOResourceVersion Version = Sample())
        {
            byte[] Block = Bytes(Version);
            // Offset 0 holds the whole block length, offset 2 the 52-byte size of the fixed info,
            // and offset 4 a zero type for a binary value.
            Assert.Equal(Block.Length, BitConverter.ToUInt16(Block, 0));
            Assert.Equal(52, BitConverter.ToUInt16(Block, 2));
            Assert.Equal(0, BitConverter.ToUInt16(Block, 4));
            // The key is 16 UTF-16 characters with its terminator, 32 bytes from offset 6 to 38,
            // padded to 40 where the fixed info begins.
            Assert.Equal("VS_VERSION_INFO\0", Encoding.Unicode.GetString(Block, 6, 32));
            Assert.Equal(0xFEEF04BDu, BitConverter.ToUInt32(Block, 40));
            Assert.Equal(0xFEEF04BDu, Version.Signature);
            // Offset 48 holds major 1 in the high half and minor 2 in the low half.
            Assert.Equal(0x00010002u, BitConverter.ToUInt32(Block, 48));
            // The field 36 bytes into the fixed info must read zero although the freed memory
            // beneath was filled with 0xFF.
            Assert.Equal(0u, BitConverter.ToUInt32(Block, 40 + 36));
            // The fixed info ends at 40 + 52 = 92, where the StringFileInfo child starts with its
            // own 6-byte header.
            Assert.Equal("StringFileInfo\0", Encoding.Unicode.GetString(Block, 92 + 6, 30));
            // Because + binds tighter than &, the end of StringFileInfo is rounded up to a
            // multiple of 4, which gives VarFileInfo. Its 6-byte header plus a 24-byte key, padded
            // to 32, leads to the Translation entry.
            int Translation = (92 + BitConverter.ToUInt16(Block, 92) + 3 & ~3) + 32;
            Assert.Equal("Translation\0", Encoding.Unicode.GetString(Block, Translation + 6, 24));
            // Two 4-byte translation entries give a value length of 8.
            Assert.Equal(8, BitConverter.ToUInt16(Block, Translation + 2));
        }
    }

    [Fact]
    public void BlockEndingUnpaddedLoads()
    {
        using (IOResourceVersion Source = Sample())
        {
            // VarFileInfo first and StringFileInfo last, so the block ends on the unpadded empty
            // Comments value.
            byte[] Block = Bytes(Source);
            int Strings = BitConverter.ToUInt16(Block, 92);
            // Keeps the first 92 bytes, then appends everything from the padded end of
            // StringFileInfo onward, then the unpadded StringFileInfo itself.
            byte[] Moved = Block.Take(92).Concat(Block.Skip(92 + Strings + 3 & ~3)).Concat(Block.Skip(92).Take(Strings)).ToArray();
            // The header length is rewritten because the padding after StringFileInfo was dropped.
            BitConverter.GetBytes((ushort)Moved.Length).CopyTo(Moved, 0);
            // A length of 2 modulo 4 shows the block really ends off a 4-byte boundary.
            Assert.Equal(2, Moved.Length % 4);
            bool Loaded;
            IOResourceVersion Copy = LoadBytes(Moved, out Loaded);
            Assert.True(Loaded);
            Assert.Equal(new[] { "FileDescription=Werkzeug", "Comments=" }, Copy.VersionLanguageList[1].StringList.Select(s => s.Key + "=" + s.Value));
            Assert.Equal(new uint[] { 0x04B00409, 0x04B00407 }, Assert.Single(Copy.VersionVarLanguageList).ItemList);
            Copy.Dispose();
        }
    }

    [Fact]
    public void BadBlocksAreRefused()
    {
        using (IOResourceVersion Version = Sample())
        {
            byte[] Block = Bytes(Version);
            bool Loaded;
            // Dropping the last 4 bytes leaves the header length larger than the buffer given.
            IOResourceVersion Short = LoadBytes(Block.Take(Block.Length - 4).ToArray(), out Loaded);
            Assert.False(Loaded);
            // A refused load leaves no memory, no size and no languages behind.
            Assert.False(Short.HasMemory);
            Assert.Equal(0, Short.MemorySize);
            Assert.Empty(Short.VersionLanguageList);
            Assert.Equal(1, Short.FileVersionMajor);

            // Flipping the low byte of the signature at offset 40 must make Load fail; it is
            // flipped back before the next case.
            Block[40] ^= 0xFF;
            LoadBytes(Block, out Loaded);
            Assert.False(Loaded);
            Block[40] ^= 0xFF;
            // A Translation whose value length counts one of its two entries.
            Block[(92 + BitConverter.ToUInt16(Block, 92) + 3 & ~3) + 34] = 4;
            LoadBytes(Block, out Loaded);
            Assert.False(Loaded);
            // A null pointer is refused even with a nonzero size.
            Assert.False(new IOResourceVersion().Load(IntPtr.Zero, 10));
        }
    }
}
