/*
 * Parses and rebuilds a Windows VS_VERSIONINFO block held in native memory. Load copies the
 * caller's bytes and walks them with ReadVersionInfo, which calls ReadHeader for each node and
 * fills the language and translation lists; the fixed 52-byte version block is used in place.
 * CreateMemory works in two passes: the Offset methods compute every node's position and length
 * from the lists, then the Write methods fill a zeroed buffer at those positions. MyOffset is the
 * cursor shared by both passes, and pFixedMemory is what the version and flag properties read and
 * write.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
	public partial class IOResourceVersion : IDisposable
	{
		private static uint KeyLength;

		private static ushort ValueLength;

		private static ushort Type;

		private static uint StringFileInfoKeyLength;

		private static ushort StringFileInfoValueLength;

		private static ushort StringFileInfoType;

		private static uint VarFileInfoKeyLength;

		private static ushort VarFileInfoValueLength;

		private static ushort VarFileInfoType;

		private static uint VarLanguageKeyLength;

		private static ushort VarLanguageValueLength;

		private static ushort VarLanguageType;

		private static uint LanguageKeyLength;

		private static ushort LanguageValueLength;

		private static ushort LanguageType;

		private static ushort StringType;

		private static uint FixedFileInfoSignature;

		private static string KeyString;

		private static string StringFileInfoKeyString;

		private static string VarFileInfoKeyString;

		private static string VarLanguageKeyString;

		/// <summary>
		/// Buffer from NativeMethods.malloc, owned by this object and released only through
		/// NativeMethods.free; it holds either the 52-byte fixed block alone (after Install) or a
		/// whole version block (after Load or CreateMemory).
		/// </summary>
		private unsafe byte* pMemory;

		/// <summary>
		/// Byte cursor shared by the read pass and the layout pass; each Read and Offset method
		/// advances it, usually to the next 4-byte boundary.
		/// </summary>
		private uint MyOffset;

		/// <summary>
		/// Byte size of the version block in pMemory; stays 0 while pMemory holds only the fixed
		/// block from Install.
		/// </summary>
		private uint MySize;

		private ushort MyLength;

		private ushort MyValueLength;

		private ushort MyType;

		private uint MyStringFileInfoOffset;

		private ushort MyStringFileInfoLength;

		private uint MyVarFileInfoOffset;

		private ushort MyVarFileInfoLength;

		/// <summary>
		/// End of the last string laid out, before padding; parents take their Length from it, so
		/// padding after the final child is not counted.
		/// </summary>
		private uint MyStringOffset;

		/// <summary>
		/// Position of the fixed block inside the whole version block, set while reading or laying
		/// out.
		/// </summary>
		private uint MyFixedFileInfoOffset;

		private string MyKey;

		private string MyValueString;

		/// <summary>
		/// Points at pMemory itself after Install and into pMemory after a load or build, so it is
		/// never freed on its own and is nulled together with pMemory.
		/// </summary>
		private unsafe tagVS_FIXEDFILEINFO* pFixedMemory;

		private List<IOResourceVersionLanguage> MyVersionLanguageList;

		private List<IOResourceVersionVarLanguage> MyVersionVarLanguageList;

		/// <summary>
		/// Node being filled while parsing; ReadString adds to MyVersionLanguage and
		/// ReadVarLanguage to MyVersionVarLanguage.
		/// </summary>
		private IOResourceVersionLanguage MyVersionLanguage;

		private IOResourceVersionVarLanguage MyVersionVarLanguage;

		/// <summary>
		/// With false, neither the lists nor any memory exist, so CreateMemory returns false and
		/// the fixed-block properties need a Load first.
		/// </summary>
		internal IOResourceVersion([MarshalAs(UnmanagedType.U1)] bool Install)
		{
			if (Install)
			{
				this.Install();
			}
		}

		public IOResourceVersion()
		{
			this.Install();
		}

		/// <summary>
		/// Both branches free pMemory the same way and clear pFixedMemory with it, since that
		/// pointer points into the same buffer.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				if (this.pMemory != null)
				{
					NativeMethods.free(this.pMemory);
					this.pMemory = null;
					this.pFixedMemory = null;
				}
			}
			else
			{
				this.FinalizeMemory();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private unsafe void DestroyMemory()
		{
			if (this.pMemory != null)
			{
				NativeMethods.free(this.pMemory);
				this.pMemory = null;
				this.pFixedMemory = null;
			}
		}

		private unsafe void FinalizeMemory()
		{
			if (this.pMemory != null)
			{
				NativeMethods.free(this.pMemory);
				this.pMemory = null;
				this.pFixedMemory = null;
			}
		}

		/// <summary>
		/// Starts fresh: empty lists and a 52-byte buffer holding only a default fixed block, so
		/// pMemory and pFixedMemory are equal.
		/// </summary>
		private unsafe void Install()
		{
			this.MyVersionLanguageList = new List<IOResourceVersionLanguage>();
			this.MyVersionVarLanguageList = new List<IOResourceVersionVarLanguage>();
			this.pMemory = (byte*)NativeMethods.malloc(52u);
			if (this.pMemory != null)
			{
				this.pFixedMemory = (tagVS_FIXEDFILEINFO*)this.pMemory;
				this.pFixedMemory->dwSignature = IOResourceVersion.FixedFileInfoSignature;
				// 65536 is 1 in the high half and 0 in the low half, so the structure version
				// reads as 1.0, and the file and product versions below read as 1.0.0.1.
				this.pFixedMemory->dwStrucVersion = 65536;
				this.pFixedMemory->dwFileVersionMS = 65536;
				this.pFixedMemory->dwFileVersionLS = 1;
				this.pFixedMemory->dwProductVersionMS = 65536;
				this.pFixedMemory->dwProductVersionLS = 1;
				// Mask 63 keeps the six low flag bits; FileFlags reports only bits inside this
				// mask.
				this.pFixedMemory->dwFileFlagsMask = 63;
				this.pFixedMemory->dwFileFlags = 0;
				this.pFixedMemory->dwFileOS = 4;
				this.pFixedMemory->dwFileType = 0;
				this.pFixedMemory->dwFileSubtype = 0;
				this.pFixedMemory->dwFileDateMS = 0;
				this.pFixedMemory->dwFileDateLS = 0;
			}
		}

		/// <summary>
		/// Stores the clamped value in the upper 16 bits of the 32-bit field at Offset within the
		/// fixed block; that half sits 2 bytes into the field.
		/// </summary>
		private unsafe void SetHighWord(uint Offset, int value)
		{
			if (value < 0)
			{
				value = 0;
			}
			else if (value > 65535)
			{
				value = 65535;
			}
			*(ushort*)((byte*)this.pFixedMemory + Offset + 2) = (ushort)value;
		}

		/// <summary>
		/// Same clamping, written to the lower 16 bits at Offset itself.
		/// </summary>
		private unsafe void SetLowWord(uint Offset, int value)
		{
			if (value < 0)
			{
				value = 0;
			}
			else if (value > 65535)
			{
				value = 65535;
			}
			*(ushort*)((byte*)this.pFixedMemory + Offset) = (ushort)value;
		}

		private unsafe ushort GetHighWord(uint Offset)
		{
			return *(ushort*)((byte*)this.pFixedMemory + Offset + 2);
		}

		private unsafe ushort GetLowWord(uint Offset)
		{
			return *(ushort*)((byte*)this.pFixedMemory + Offset);
		}

		/// <summary>
		/// Reads a node header at MyOffset: 16-bit Length, ValueLength and Type, then a UTF-16 key
		/// up to its null; on success MyOffset moves past the key to the next 4-byte boundary.
		/// Returns false when the header or the key's terminator would lie beyond MySize.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ReadHeader()
		{
			uint Start = this.MyOffset;
			uint KeyOffset = Start + 6u;
			if (KeyOffset > this.MySize)
			{
				return false;
			}
			this.MyLength = *(ushort*)(this.pMemory + (int)Start);
			this.MyValueLength = *(ushort*)(this.pMemory + (int)Start + 2);
			this.MyType = *(ushort*)(this.pMemory + (int)Start + 4);
			this.MyOffset = KeyOffset;
			// Characters left before MySize; an odd trailing byte is dropped by the shift.
			int CharCount = (int)(this.MySize - KeyOffset) >> 1;
			if (CharCount <= 0)
			{
				return false;
			}
			char* pKey = (char*)(this.pMemory + (int)KeyOffset);
			for (int i = 0; i < CharCount; i++)
			{
				if (pKey[i] == '\0')
				{
					this.MyKey = new string(pKey, 0, i);
					// Key bytes include the null, then round up to 4: "VS_VERSION_INFO" at 0 gives
					// i = 15, so 32 + 6 + 3 = 41, rounded down to a multiple of 4 is 40.
					this.MyOffset = (uint)((i + 1) * 2) + this.MyOffset + 3u >> 2 << 2;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads a null-terminated UTF-16 value at MyOffset into MyValueString and aligns MyOffset
		/// after it the same way ReadHeader does after a key.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ReadValueString()
		{
			int CharCount = (int)(this.MySize - this.MyOffset) >> 1;
			if (CharCount <= 0)
			{
				return false;
			}
			char* pValue = (char*)(this.pMemory + (int)this.MyOffset);
			for (int i = 0; i < CharCount; i++)
			{
				if (pValue[i] == '\0')
				{
					this.MyValueString = new string(pValue, 0, i);
					this.MyOffset = (uint)((i + 1) * 2) + this.MyOffset + 3u >> 2 << 2;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Reads one key/value string into the current table; the header's ValueLength counts
		/// characters with the null, so a 7-character value needs ValueLength 8.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ReadString()
		{
			if (!this.ReadHeader())
			{
				return false;
			}
			else if (this.MyType != IOResourceVersion.StringType)
			{
				return false;
			}
			else if (!this.ReadValueString())
			{
				return false;
			}
			else if (this.MyValueLength != (ushort)(this.MyValueString.Length + 1))
			{
				return false;
			}
			else
			{
				this.MyVersionLanguage.AddItem(this.MyKey, this.MyValueString);
				return true;
			}
		}

		/// <summary>
		/// Reads one string table: its key must be 8 characters, and strings are read until the
		/// cursor reaches the node's padded end; ending anywhere else returns false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private bool ReadStringLanguage()
		{
			uint Start = this.MyOffset;
			if (!this.ReadHeader())
			{
				return false;
			}
			if (this.MyKey.Length == 8 && this.MyType == IOResourceVersion.LanguageType && this.MyValueLength == IOResourceVersion.LanguageValueLength)
			{
				this.MyVersionLanguage = new IOResourceVersionLanguage(this.MyKey);
				// Node end rounded up to 4, e.g. Start 92 and Length 150 give 245, which rounds
				// down to 244.
				uint End = Start + this.MyLength + 3u >> 2 << 2;
				while (this.MyOffset < End)
				{
					if (!this.ReadString())
					{
						return false;
					}
				}
				this.MyVersionLanguageList.Add(this.MyVersionLanguage);
				return this.MyOffset == End;
			}
			return false;
		}

		/// <summary>
		/// Reads a Translation node: ValueLength must equal the bytes left in the node after its
		/// header, and each following 4-byte value becomes one entry.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ReadVarLanguage()
		{
			uint Start = this.MyOffset;
			if (!this.ReadHeader())
			{
				return false;
			}
			if (this.MyKey == IOResourceVersion.VarLanguageKeyString && this.MyType == IOResourceVersion.VarLanguageType && this.MyValueLength == this.MyLength - (this.MyOffset - Start))
			{
				// The padded end is checked against MySize before the raw uint reads below.
				uint End = Start + this.MyLength + 3u >> 2 << 2;
				if (End > this.MySize)
				{
					return false;
				}
				this.MyVersionVarLanguage = new IOResourceVersionVarLanguage();
				uint* pValue = (uint*)(this.pMemory + (int)this.MyOffset);
				while (this.MyOffset < End)
				{
					this.MyVersionVarLanguage.AddItem(*pValue);
					pValue++;
					this.MyOffset += 4u;
				}
				this.MyVersionVarLanguageList.Add(this.MyVersionVarLanguage);
				return this.MyOffset == End;
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ReadVersionInfo()
		{
			if (!this.ReadHeader())
			{
				return false;
			}
			if (this.MyKey != IOResourceVersion.KeyString)
			{
				return false;
			}
			if (this.MyType != IOResourceVersion.Type)
			{
				return false;
			}
			if (this.MyValueLength != IOResourceVersion.ValueLength)
			{
				return false;
			}
			if (!this.ReadFixedFileInfo())
			{
				return false;
			}
			// After the fixed block, children must each be a StringFileInfo or VarFileInfo block;
			// anything else fails the whole read, and the children must end exactly at MySize, or
			// at the padding after it when the last string ends unpadded.
			while (this.MyOffset < this.MySize)
			{
				uint Start = this.MyOffset;
				if (!this.ReadHeader())
				{
					return false;
				}
				if (this.MyKey == IOResourceVersion.StringFileInfoKeyString && this.MyType == IOResourceVersion.StringFileInfoType && this.MyValueLength == IOResourceVersion.StringFileInfoValueLength)
				{
					// A StringFileInfo block holds one string table per language.
					uint End = Start + this.MyLength + 3u >> 2 << 2;
					// Reads tables until the cursor reaches the block's padded end; any table that
					// fails stops the whole read.
					do
					{
						if (!this.ReadStringLanguage())
						{
							return false;
						}
					}
					while (this.MyOffset < End);
				}
				else
				{
					if (this.MyKey != IOResourceVersion.VarFileInfoKeyString || this.MyType != IOResourceVersion.VarFileInfoType || this.MyValueLength != IOResourceVersion.VarFileInfoValueLength)
					{
						return false;
					}
					if (!this.ReadVarLanguage())
					{
						return false;
					}
				}
			}
			return this.MyOffset == (this.MySize + 3u >> 2 << 2);
		}

		/// <summary>
		/// The fixed block at MyOffset: all 52 bytes must be there and carry the signature.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ReadFixedFileInfo()
		{
			uint Start = this.MyOffset;
			if (Start + 52u > this.MySize)
			{
				return false;
			}
			tagVS_FIXEDFILEINFO* pFixed = (tagVS_FIXEDFILEINFO*)(this.pMemory + (int)Start);
			if (pFixed->dwSignature != IOResourceVersion.FixedFileInfoSignature)
			{
				return false;
			}
			// From here the properties edit the loaded bytes in place; the fixed block sits after
			// the root header, so pFixedMemory differs from pMemory and HasMemory becomes true.
			this.pFixedMemory = pFixed;
			this.MyFixedFileInfoOffset = Start;
			// A fixed block at 40 gives 40 + 52 + 3 = 95, rounded down to 92, where the first
			// child begins.
			this.MyOffset = Start + 52u + 3u >> 2 << 2;
			return true;
		}

		/// <summary>
		/// Lays out one string: 6-byte header, key padded to 4, then the value, with KeySize and
		/// ValueSize added as byte counts. Length stops at the value's end, before the padding the
		/// cursor then skips.
		/// </summary>
		private void OffsetString(IOResourceVersionString Item)
		{
			Item.Offset = this.MyOffset;
			this.MyOffset += 6u;
			// From offset 92: 92 + 6 = 98, plus KeySize 20 and 3 is 121, and 121 / 4 * 4 = 120 is
			// the value offset.
			this.MyOffset = (this.MyOffset + Item.KeySize + 3u >> 2) * 4u;
			Item.OffsetValue = this.MyOffset;
			this.MyOffset += Item.ValueSize;
			Item.Length = (ushort)(this.MyOffset - Item.Offset);
			this.MyStringOffset = this.MyOffset;
			this.MyOffset = this.MyOffset + 3u >> 2 << 2;
		}

		/// <summary>
		/// Lays out one table the way OffsetStringFileInfo does for each: 27 is the 6-byte header,
		/// the 18-byte key and 3 for rounding up.
		/// </summary>
		private void OffsetStringLanguage(IOResourceVersionLanguage Item)
		{
			Item.Offset = this.MyOffset;
			this.MyOffset = this.MyOffset + 27u >> 2 << 2;
			foreach (IOResourceVersionString Child in Item.StringList)
			{
				Child.Offset = this.MyOffset;
				this.MyOffset += 6u;
				this.MyOffset = (this.MyOffset + Child.KeySize + 3u >> 2) * 4u;
				Child.OffsetValue = this.MyOffset;
				this.MyOffset += Child.ValueSize;
				Child.Length = (ushort)(this.MyOffset - Child.Offset);
				this.MyStringOffset = this.MyOffset;
				this.MyOffset = this.MyOffset + 3u >> 2 << 2;
			}
			Item.Length = (ushort)(this.MyStringOffset - Item.Offset);
		}

		/// <summary>
		/// Lays out StringFileInfo at MyOffset, then each table and its strings in list order; 39
		/// is the 6-byte header, the 30-byte key and 3 for rounding up. The block's length ends at
		/// the last string's unpadded end.
		/// </summary>
		private void OffsetStringFileInfo()
		{
			this.MyStringFileInfoOffset = this.MyOffset;
			this.MyOffset = this.MyOffset + 39u >> 2 << 2;
			foreach (IOResourceVersionLanguage Language in this.MyVersionLanguageList)
			{
				Language.Offset = this.MyOffset;
				this.MyOffset = this.MyOffset + 27u >> 2 << 2;
				foreach (IOResourceVersionString Item in Language.StringList)
				{
					this.OffsetString(Item);
				}
				Language.Length = (ushort)(this.MyStringOffset - Language.Offset);
			}
			this.MyStringFileInfoLength = (ushort)(this.MyStringOffset - this.MyStringFileInfoOffset);
		}

		/// <summary>
		/// Lays out one Translation node: 33 covers the 6-byte header, the 24-byte key and 3 for
		/// rounding; values are 4 bytes each, so the end needs no padding.
		/// </summary>
		private void OffsetVarLanguage(IOResourceVersionVarLanguage Item)
		{
			Item.Offset = this.MyOffset;
			this.MyOffset = (this.MyOffset + 33u >> 2) * 4u;
			Item.OffsetValue = this.MyOffset;
			this.MyOffset += (uint)(Item.ItemList.Count * 4);
			Item.Length = (ushort)(this.MyOffset - Item.Offset);
		}

		/// <summary>
		/// Lays out VarFileInfo after StringFileInfo, each Translation node directly after the
		/// previous one; 33 again covers header, 24-byte key and rounding.
		/// </summary>
		private void OffsetVarFileInfo()
		{
			this.MyVarFileInfoOffset = this.MyOffset;
			this.MyOffset = this.MyOffset + 33u >> 2 << 2;
			foreach (IOResourceVersionVarLanguage Language in this.MyVersionVarLanguageList)
			{
				Language.Offset = this.MyOffset;
				this.MyOffset = (this.MyOffset + 33u >> 2) * 4u;
				Language.OffsetValue = this.MyOffset;
				this.MyOffset += (uint)(Language.ItemList.Count * 4);
				Language.Length = (ushort)(this.MyOffset - Language.Offset);
			}
			this.MyVarFileInfoLength = (ushort)(this.MyOffset - this.MyVarFileInfoOffset);
		}

		/// <summary>
		/// Layout pass that expects MyOffset 0: the 32-byte root key puts the fixed block at (0 +
		/// 41) / 4 * 4 = 40, and the 52-byte block ends at 92, where StringFileInfo starts. The
		/// final MyOffset is the total size.
		/// </summary>
		private void OffsetVersionInfo()
		{
			this.MyFixedFileInfoOffset = (this.MyOffset + 41u >> 2) * 4u;
			this.MyOffset = this.MyFixedFileInfoOffset + 55u >> 2 << 2;
			this.OffsetStringFileInfo();
			this.OffsetVarFileInfo();
		}

		/// <summary>
		/// Writes a node's Length, ValueLength and Type and the key's characters; the key's null
		/// and any padding come from the buffer already being zeroed.
		/// </summary>
		private unsafe void WriteHeader(byte* pMem, uint Offset, ushort Length, ushort ValueLength, ushort Type, string Key)
		{
			byte* pHeader = pMem + Offset;
			*(ushort*)pHeader = Length;
			*(ushort*)(pHeader + 2) = ValueLength;
			*(ushort*)(pHeader + 4) = Type;
			char* pKey = (char*)(pHeader + 6);
			for (int i = 0; i < Key.Length; i++)
			{
				pKey[i] = Key[i];
			}
		}

		private unsafe void WriteValue(byte* pMem, uint Offset, string Value)
		{
			char* pValue = (char*)(pMem + Offset);
			for (int i = 0; i < Value.Length; i++)
			{
				pValue[i] = Value[i];
			}
		}

		private unsafe void WriteString(byte* pMem, IOResourceVersionString Item)
		{
			// ValueLength counts characters with the null, matching the check in ReadString.
			this.WriteHeader(pMem, Item.Offset, Item.Length, (ushort)(Item.Value.Length + 1), IOResourceVersion.StringType, Item.Key);
			string Value = Item.Value;
			char* pValue = (char*)(pMem + Item.OffsetValue);
			for (int i = 0; i < Value.Length; i++)
			{
				pValue[i] = Value[i];
			}
		}

		private unsafe void WriteStringLanguage(byte* pMem, IOResourceVersionLanguage Item)
		{
			this.WriteHeader(pMem, Item.Offset, Item.Length, IOResourceVersion.LanguageValueLength, IOResourceVersion.LanguageType, Item.Key);
			foreach (IOResourceVersionString Child in Item.StringList)
			{
				this.WriteString(pMem, Child);
			}
		}

		private unsafe void WriteStringFileInfo(byte* pMem)
		{
			this.WriteHeader(pMem, this.MyStringFileInfoOffset, this.MyStringFileInfoLength, IOResourceVersion.StringFileInfoValueLength, IOResourceVersion.StringFileInfoType, IOResourceVersion.StringFileInfoKeyString);
			foreach (IOResourceVersionLanguage Language in this.MyVersionLanguageList)
			{
				this.WriteStringLanguage(pMem, Language);
			}
		}

		private unsafe void WriteVarLanguage(byte* pMem, IOResourceVersionVarLanguage Item)
		{
			// ValueLength is in bytes here: 4 per translation, so two entries give 8.
			this.WriteHeader(pMem, Item.Offset, Item.Length, (ushort)(Item.ItemList.Count * IOResourceVersion.VarLanguageValueLength), IOResourceVersion.VarLanguageType, IOResourceVersion.VarLanguageKeyString);
			uint* pValue = (uint*)(pMem + Item.OffsetValue);
			foreach (uint Translation in Item.ItemList)
			{
				*pValue = Translation;
				pValue++;
			}
		}

		private unsafe void WriteVarFileInfo(byte* pMem)
		{
			this.WriteHeader(pMem, this.MyVarFileInfoOffset, this.MyVarFileInfoLength, IOResourceVersion.VarFileInfoValueLength, IOResourceVersion.VarFileInfoType, IOResourceVersion.VarFileInfoKeyString);
			foreach (IOResourceVersionVarLanguage Language in this.MyVersionVarLanguageList)
			{
				this.WriteVarLanguage(pMem, Language);
			}
		}

		/// <summary>
		/// Frees the buffer and clears both pointers; afterwards HasFixedMemory is false and the
		/// version and flag properties must not be used until Load sets a fixed block again.
		/// </summary>
		public unsafe void Release()
		{
			if (this.pMemory != null)
			{
				NativeMethods.free(this.pMemory);
				this.pMemory = null;
				this.pFixedMemory = null;
			}
		}

		/// <summary>
		/// Reads a VS_VERSIONINFO block from a copy of Memory. A bad block gives false and the
		/// defaults of a new object.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Load(IntPtr Memory, int MemorySize)
		{
			// Any previous buffer and lists are dropped first, so list references taken earlier no
			// longer belong to this object.
			this.Release();
			this.MySize = 0u;
			this.MyVersionLanguageList = new List<IOResourceVersionLanguage>();
			this.MyVersionVarLanguageList = new List<IOResourceVersionVarLanguage>();
			byte* pSource = (byte*)Memory.ToPointer();
			if (pSource != null && MemorySize > 0)
			{
				this.pMemory = (byte*)NativeMethods.malloc((uint)MemorySize);
				if (this.pMemory != null)
				{
					Buffer.MemoryCopy(pSource, this.pMemory, MemorySize, MemorySize);
					this.MySize = (uint)MemorySize;
					this.MyOffset = 0u;
					if (this.ReadVersionInfo())
					{
						return true;
					}
				}
			}
			// Failure, including a null pointer or size 0, frees the partial copy and reinstalls
			// defaults, which also replaces any lists the failed parse filled.
			this.Release();
			this.MySize = 0u;
			this.Install();
			return false;
		}

		/// <summary>
		/// Lays out and writes the whole VS_VERSIONINFO block, which Memory and MemorySize then
		/// give; the fixed block moves inside it.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool CreateMemory()
		{
			// Needs a fixed block to copy, which Release or the false constructor leave missing.
			if (this.pFixedMemory == null)
			{
				return false;
			}
			this.MyOffset = 0u;
			this.OffsetVersionInfo();
			uint Size = this.MyOffset;
			byte* pBlock = (byte*)NativeMethods.malloc(Size);
			if (pBlock == null)
			{
				return false;
			}
			// Zeroing supplies every terminator and padding byte, since the writers copy only
			// characters.
			for (uint i = 0u; i < Size; i++)
			{
				pBlock[i] = 0;
			}
			this.WriteHeader(pBlock, 0u, (ushort)Size, IOResourceVersion.ValueLength, IOResourceVersion.Type, IOResourceVersion.KeyString);
			// Copied before Release because pFixedMemory may point into the old pMemory that
			// Release frees.
			Buffer.MemoryCopy(this.pFixedMemory, pBlock + this.MyFixedFileInfoOffset, 52, 52);
			this.WriteStringFileInfo(pBlock);
			this.WriteVarFileInfo(pBlock);
			this.Release();
			this.pMemory = pBlock;
			// The fixed block now lives inside the new block, so later property edits change these
			// bytes until CreateMemory runs again.
			this.pFixedMemory = (tagVS_FIXEDFILEINFO*)(pBlock + this.MyFixedFileInfoOffset);
			this.MySize = Size;
			return true;
		}

		/// <summary>
		/// Finds or adds the string table for a culture name, keyed by the LCID in four lowercase
		/// hex digits plus "04b0": LCID 1033 gives "040904b0". An existing key returns that table
		/// with no change to the translations; a new one also passes the LCID to AddLCID on the
		/// first Translation node, created if none exists.
		/// </summary>
		public IOResourceVersionLanguage InstallLanguage(string Letter)
		{
			int LCID = IOResourceVersion.GetLCID(Letter);
			string Key = LCID.ToString("x4") + "04b0";
			foreach (IOResourceVersionLanguage current in this.MyVersionLanguageList)
			{
				if (current.Key == Key)
				{
					return current;
				}
			}
			IOResourceVersionLanguage Language = new IOResourceVersionLanguage(Key);
			if (this.MyVersionVarLanguageList.Count == 0)
			{
				this.MyVersionVarLanguageList.Add(new IOResourceVersionVarLanguage());
			}
			this.MyVersionVarLanguageList[0].AddLCID(LCID);
			this.MyVersionLanguageList.Add(Language);
			return Language;
		}

		public IOResourceVersionLanguage InstallLanguage(int LCID)
		{
			// The unsigned cast rejects negatives too: -1 becomes 4294967295 and returns null.
			if ((uint)LCID > 65535u)
			{
				return null;
			}
			string Key = LCID.ToString("x4") + "04b0";
			foreach (IOResourceVersionLanguage current in this.MyVersionLanguageList)
			{
				if (current.Key == Key)
				{
					return current;
				}
			}
			IOResourceVersionLanguage Language = new IOResourceVersionLanguage(Key);
			if (this.MyVersionVarLanguageList.Count == 0)
			{
				this.MyVersionVarLanguageList.Add(new IOResourceVersionVarLanguage());
			}
			this.MyVersionVarLanguageList[0].AddLCID(LCID);
			this.MyVersionLanguageList.Add(Language);
			return Language;
		}

		/// <summary>
		/// Returns 0 for null, empty or unknown culture names, since the exception from the
		/// CultureInfo lookup is swallowed.
		/// </summary>
		public static int GetLCID(string Letter)
		{
			int result = 0;
			if (Letter != null && Letter != string.Empty)
			{
				try
				{
					result = CultureInfo.GetCultureInfo(Letter).LCID;
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		/// <summary>
		/// False while pMemory holds only Install's fixed block, where both pointers are equal;
		/// true after a successful Load or CreateMemory.
		/// </summary>
		public unsafe bool HasMemory
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.pMemory != null && this.pMemory != (byte*)this.pFixedMemory;
			}
		}

		public unsafe bool HasFixedMemory
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this.pFixedMemory != null;
			}
		}

		/// <summary>
		/// Same test as HasMemory, so the 52-byte default buffer is never handed out; pair the
		/// result with MemorySize.
		/// </summary>
		public unsafe IntPtr Memory
		{
			get
			{
				if (this.pMemory != null && this.pMemory != (byte*)this.pFixedMemory)
				{
					return new IntPtr(this.pMemory);
				}
				return IntPtr.Zero;
			}
		}

		public int MemorySize
		{
			get
			{
				return (int)this.MySize;
			}
		}

		/// <summary>
		/// This and the other fixed-block properties dereference pFixedMemory, so they need
		/// HasFixedMemory to be true.
		/// </summary>
		public unsafe uint Signature
		{
			get
			{
				return this.pFixedMemory->dwSignature;
			}
		}

		/// <summary>
		/// High 16 bits of the 32-bit structure version at byte 4; the low half, at byte 4 itself,
		/// is the minor part.
		/// </summary>
		public unsafe int StrucVersionMajor
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 6);
			}
		}

		public unsafe int StrucVersionMinor
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 4);
			}
		}

		/// <summary>
		/// Major is the high half of the 32-bit field at byte 8 and minor its low half; build and
		/// private are the high and low halves of the field at byte 12.
		/// </summary>
		public unsafe int FileVersionMajor
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 10);
			}
			// Out-of-range values are clamped, not rejected: 70000 stores 65535 and -5 stores 0.
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 10) = (ushort)value;
			}
		}

		public unsafe int FileVersionMinor
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 8);
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 8) = (ushort)value;
			}
		}

		public unsafe int FileVersionBuild
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 14);
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 14) = (ushort)value;
			}
		}

		public unsafe int FileVersionPrivate
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 12);
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 12) = (ushort)value;
			}
		}

		/// <summary>
		/// Same split over the product fields at bytes 16 and 20.
		/// </summary>
		public unsafe int ProductVersionMajor
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 18);
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 18) = (ushort)value;
			}
		}

		public unsafe int ProductVersionMinor
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 16);
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 16) = (ushort)value;
			}
		}

		public unsafe int ProductVersionBuild
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 22);
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 22) = (ushort)value;
			}
		}

		public unsafe int ProductVersionPrivate
		{
			get
			{
				return *(ushort*)((byte*)this.pFixedMemory + 20);
			}
			set
			{
				if (value < 0)
				{
					value = 0;
				}
				else if (value > 65535)
				{
					value = 65535;
				}
				*(ushort*)((byte*)this.pFixedMemory + 20) = (ushort)value;
			}
		}

		public unsafe IOResourceVersionFileFlags FileFlagsMask
		{
			get
			{
				return (IOResourceVersionFileFlags)this.pFixedMemory->dwFileFlagsMask;
			}
		}

		/// <summary>
		/// Reports only bits allowed by FileFlagsMask, while the setter stores the value unmasked,
		/// so a bit outside the mask is kept but not reported.
		/// </summary>
		public unsafe IOResourceVersionFileFlags FileFlags
		{
			get
			{
				return (IOResourceVersionFileFlags)(this.pFixedMemory->dwFileFlags & this.pFixedMemory->dwFileFlagsMask);
			}
			set
			{
				this.pFixedMemory->dwFileFlags = (uint)value;
			}
		}

		public unsafe IOResourceVersionFileOS FileOS
		{
			get
			{
				return (IOResourceVersionFileOS)this.pFixedMemory->dwFileOS;
			}
			set
			{
				this.pFixedMemory->dwFileOS = (uint)value;
			}
		}

		public unsafe IOResourceVersionDriver FileSubtype
		{
			get
			{
				return (IOResourceVersionDriver)this.pFixedMemory->dwFileSubtype;
			}
		}

		/// <summary>
		/// Returns the live list, so edits here shape the next CreateMemory; Load swaps in a new
		/// list object.
		/// </summary>
		public List<IOResourceVersionLanguage> VersionLanguageList
		{
			get
			{
				return this.MyVersionLanguageList;
			}
		}

		public List<IOResourceVersionVarLanguage> VersionVarLanguageList
		{
			get
			{
				return this.MyVersionVarLanguageList;
			}
		}

		/// <summary>
		/// Key lengths are UTF-16 bytes with the null: "VS_VERSION_INFO" has 15 characters, so 16 ×
		/// 2 = 32. The layout literals 41, 39, 33 and 27 are the 6-byte header plus a key length
		/// plus 3.
		/// </summary>
		static IOResourceVersion()
		{
			IOResourceVersion.KeyLength = 32u;
			IOResourceVersion.ValueLength = 52;
			IOResourceVersion.Type = 0;
			IOResourceVersion.StringFileInfoKeyLength = 30u;
			IOResourceVersion.StringFileInfoValueLength = 0;
			IOResourceVersion.StringFileInfoType = 1;
			IOResourceVersion.VarFileInfoKeyLength = 24u;
			IOResourceVersion.VarFileInfoValueLength = 0;
			IOResourceVersion.VarFileInfoType = 1;
			IOResourceVersion.VarLanguageKeyLength = 24u;
			IOResourceVersion.VarLanguageValueLength = 4;
			IOResourceVersion.VarLanguageType = 0;
			IOResourceVersion.LanguageKeyLength = 18u;
			IOResourceVersion.LanguageValueLength = 0;
			IOResourceVersion.LanguageType = 1;
			IOResourceVersion.StringType = 1;
			// Required value of the fixed block's first field; Install writes it and
			// ReadFixedFileInfo rejects a block without it.
			IOResourceVersion.FixedFileInfoSignature = 4277077181u;
			IOResourceVersion.KeyString = "VS_VERSION_INFO";
			IOResourceVersion.StringFileInfoKeyString = "StringFileInfo";
			IOResourceVersion.VarFileInfoKeyString = "VarFileInfo";
			IOResourceVersion.VarLanguageKeyString = "Translation";
		}
	}
}
