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

		private unsafe byte* pMemory;

		private uint MyOffset;

		private uint MySize;

		private ushort MyLength;

		private ushort MyValueLength;

		private ushort MyType;

		private uint MyStringFileInfoOffset;

		private ushort MyStringFileInfoLength;

		private uint MyVarFileInfoOffset;

		private ushort MyVarFileInfoLength;

		private uint MyStringOffset;

		private uint MyFixedFileInfoOffset;

		private string MyKey;

		private string MyValueString;

		private unsafe tagVS_FIXEDFILEINFO* pFixedMemory;

		private List<IOResourceVersionLanguage> MyVersionLanguageList;

		private List<IOResourceVersionVarLanguage> MyVersionVarLanguageList;

		private IOResourceVersionLanguage MyVersionLanguage;

		private IOResourceVersionVarLanguage MyVersionVarLanguage;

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

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				byte* ptr = this.pMemory;
				if (ptr != null)
				{
					NativeMethods.free(ptr);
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
			byte* ptr = this.pMemory;
			if (ptr != null)
			{
				NativeMethods.free(ptr);
				this.pMemory = null;
				this.pFixedMemory = null;
			}
		}

		private unsafe void FinalizeMemory()
		{
			byte* ptr = this.pMemory;
			if (ptr != null)
			{
				NativeMethods.free(ptr);
				this.pMemory = null;
				this.pFixedMemory = null;
			}
		}

		private unsafe void Install()
		{
			this.MyVersionLanguageList = new List<IOResourceVersionLanguage>();
			this.MyVersionVarLanguageList = new List<IOResourceVersionVarLanguage>();
			// A 52-byte fixed block is allocated on its own; if malloc fails both pointers stay
			// null and every property reading the fixed block must not be used.
			void* ptr = NativeMethods.malloc(52u);
			this.pMemory = (byte*)ptr;
			if (ptr != null)
			{
				this.pFixedMemory = (tagVS_FIXEDFILEINFO*)ptr;
				*(int*)ptr = -17890115;
				*(int*)((long)this.pFixedMemory + 4L) = 65536;
				*(int*)((long)this.pFixedMemory + 8L) = 65536;
				*(int*)((long)this.pFixedMemory + 12L) = 1;
				*(int*)((long)this.pFixedMemory + 16L) = 65536;
				*(int*)((long)this.pFixedMemory + 20L) = 1;
				*(int*)((long)this.pFixedMemory + 24L) = 63;
				*(int*)((long)this.pFixedMemory + 28L) = 0;
				*(int*)((long)this.pFixedMemory + 32L) = 4;
				*(int*)((long)this.pFixedMemory + 36L) = 0;
				*(int*)((long)this.pFixedMemory + 40L) = 0;
				*(int*)((long)this.pFixedMemory + 44L) = 0;
				*(int*)((long)this.pFixedMemory + 48L) = 0;
			}
		}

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
			*(short*)((int)Offset + (long)this.pFixedMemory + 2L) = (short)value;
		}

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
			*(short*)((long)this.pFixedMemory + (long)((ulong)Offset)) = (short)value;
		}

		private unsafe ushort GetHighWord(uint Offset)
		{
			return *(ushort*)((int)Offset + (long)this.pFixedMemory + 2L);
		}

		private unsafe ushort GetLowWord(uint Offset)
		{
			return *(ushort*)((long)this.pFixedMemory + (long)((ulong)Offset));
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ReadHeader()
		{
			uint num = this.MyOffset;
			// Each block header is three 16-bit fields (length, value length, type) before the
			// key, so at least 6 bytes must remain.
			uint num2 = num + 6u;
			uint mySize = this.MySize;
			if (num2 > mySize)
			{
				return false;
			}
			byte* ptr = this.pMemory;
			this.MyLength = *(ushort*)(ptr + (int)num);
			this.MyValueLength = *(ushort*)(ptr + (int)num + 2);
			this.MyType = *(ushort*)(ptr + (int)num + 4);
			this.MyOffset = num2;
			// Counts whole UTF-16 chars left after the 6-byte header; the cast to int and shift
			// make an empty or odd remainder fail rather than read past MySize.
			int num3 = (int)(mySize - num2) >> 1;
			if (num3 <= 0)
			{
				return false;
			}
			char* ptr2 = (char*)(ptr + (int)num2);
			for (int i = 0; i < num3; i++)
			{
				if (ptr2[i] == '\0')
				{
					this.MyKey = new string(ptr2, 0, i);
					// The key is UTF-16 with a terminator, so (i + 1) * 2 bytes; the sum is
					// rounded up to the next multiple of 4 so the next field starts DWORD-aligned.
					// Example: offset 6, key of 15 chars gives 6 + 32 = 38, rounded to 40.
					this.MyOffset = (uint)((i + 1) * 2) + this.MyOffset + 3u >> 2 << 2;
					return true;
				}
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ReadValueString()
		{
			int num = (int)(this.MySize - this.MyOffset) >> 1;
			if (num <= 0)
			{
				return false;
			}
			char* ptr = (char*)(this.pMemory + (int)this.MyOffset);
			for (int i = 0; i < num; i++)
			{
				if (ptr[i] == '\0')
				{
					this.MyValueString = new string(ptr, 0, i);
					// Same rounding as the key: terminator included, then aligned to 4 bytes.
					this.MyOffset = (uint)((i + 1) * 2) + this.MyOffset + 3u >> 2 << 2;
					return true;
				}
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ReadString()
		{
			bool result;
			if (!this.ReadHeader())
			{
				result = false;
			}
			else if (this.MyType != IOResourceVersion.StringType)
			{
				result = false;
			}
			else if (!this.ReadValueString())
			{
				result = false;
			}
			else if (this.MyValueLength != (ushort)(this.MyValueString.Length + 1))
			{
				result = false;
			}
			else
			{
				this.MyVersionLanguage.AddItem(this.MyKey, this.MyValueString);
				result = true;
			}
			return result;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private bool ReadStringLanguage()
		{
			uint num = this.MyOffset;
			if (!this.ReadHeader())
			{
				return false;
			}
			// A language table key has 8 characters, such as the ones InstallLanguage builds from
			// a 4-digit hex number plus "04b0".
			if (this.MyKey.Length == 8 && this.MyType == IOResourceVersion.LanguageType && this.MyValueLength == IOResourceVersion.LanguageValueLength)
			{
				this.MyVersionLanguage = new IOResourceVersionLanguage(this.MyKey);
				// The block end is the start offset plus the declared length, rounded up to 4;
				// strings are read until that end and must land on it exactly.
				num = num + (uint)this.MyLength + 3u >> 2 << 2;
				while (this.MyOffset < num)
				{
					if (!this.ReadString())
					{
						return false;
					}
				}
				this.MyVersionLanguageList.Add(this.MyVersionLanguage);
				return this.MyOffset == num;
			}
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool ReadVarLanguage()
		{
			uint num = this.MyOffset;
			if (!this.ReadHeader())
			{
				return false;
			}
			if (this.MyKey == IOResourceVersion.VarLanguageKeyString && this.MyType == IOResourceVersion.VarLanguageType && this.MyValueLength == this.MyLength - (this.MyOffset - num))
			{
				// Each entry in the translation value is a 32-bit number, so the loop steps 4
				// bytes until the aligned block end.
				num = num + (uint)this.MyLength + 3u >> 2 << 2;
				// Reject a declared length that runs past the loaded data before any 32-bit reads.
				if (num > this.MySize)
				{
					return false;
				}
				this.MyVersionVarLanguage = new IOResourceVersionVarLanguage();
				uint myOffset = this.MyOffset;
				uint* ptr = (uint*)(this.pMemory + (int)myOffset);
				if (myOffset < num)
				{
					do
					{
						uint num2 = *ptr;
						this.MyVersionVarLanguage.AddItem(num2);
						ptr++;
						this.MyOffset += 4u;
					}
					while (this.MyOffset < num);
				}
				this.MyVersionVarLanguageList.Add(this.MyVersionVarLanguage);
				return this.MyOffset == num;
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
				uint num = this.MyOffset;
				if (!this.ReadHeader())
				{
					return false;
				}
				if (this.MyKey == IOResourceVersion.StringFileInfoKeyString && this.MyType == IOResourceVersion.StringFileInfoType && this.MyValueLength == IOResourceVersion.StringFileInfoValueLength)
				{
					// A StringFileInfo block holds one string table per language.
					num = num + (uint)this.MyLength + 3u >> 2 << 2;
					do
					{
						if (!this.ReadStringLanguage())
						{
							return false;
						}
					}
					while (this.MyOffset < num);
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
			uint num = this.MyOffset;
			if (num + 52u > this.MySize)
			{
				return false;
			}
			tagVS_FIXEDFILEINFO* ptr = (tagVS_FIXEDFILEINFO*)(this.pMemory + (int)num);
			if (ptr->dwSignature != IOResourceVersion.FixedFileInfoSignature)
			{
				return false;
			}
			this.pFixedMemory = ptr;
			this.MyFixedFileInfoOffset = num;
			this.MyOffset = num + 52u + 3u >> 2 << 2;
			return true;
		}

		private void OffsetString(IOResourceVersionString Item)
		{
			Item.Offset = this.MyOffset;
			this.MyOffset += 6u;
			// Key offset is 6 past the item start; KeySize is added and the result rounded up to 4
			// to give where the value begins.
			uint num = (this.MyOffset + (uint)Item.KeySize + 3u >> 2) * 4u;
			this.MyOffset = num;
			Item.OffsetValue = num;
			uint num2 = this.MyOffset + (uint)Item.ValueSize;
			this.MyOffset = num2;
			// Length excludes the trailing padding; MyStringOffset keeps the unpadded end so the
			// parent length can be computed from it.
			Item.Length = (ushort)(num2 - Item.Offset);
			uint num3 = this.MyOffset;
			this.MyStringOffset = num3;
			this.MyOffset = num3 + 3u >> 2 << 2;
		}

		private void OffsetStringLanguage(IOResourceVersionLanguage Item)
		{
			Item.Offset = this.MyOffset;
			// 27 is the 6-byte header plus the 8-char key and terminator (18 bytes) plus 3 for
			// rounding, so a language block at 0 puts its first string at 24.
			this.MyOffset = this.MyOffset + 27u >> 2 << 2;
			List<IOResourceVersionString>.Enumerator enumerator = Item.StringList.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					IOResourceVersionString current = enumerator.Current;
					current.Offset = this.MyOffset;
					this.MyOffset += 6u;
					uint num = (this.MyOffset + (uint)current.KeySize + 3u >> 2) * 4u;
					this.MyOffset = num;
					current.OffsetValue = num;
					uint num2 = this.MyOffset + (uint)current.ValueSize;
					this.MyOffset = num2;
					current.Length = (ushort)(num2 - current.Offset);
					uint num3 = this.MyOffset;
					this.MyStringOffset = num3;
					this.MyOffset = num3 + 3u >> 2 << 2;
				}
				while (enumerator.MoveNext());
			}
			// The parent length runs to the unpadded end of its last string; with no strings
			// MyStringOffset keeps the value from an earlier item.
			Item.Length = (ushort)(this.MyStringOffset - Item.Offset);
		}

		private void OffsetStringFileInfo()
		{
			uint num = this.MyOffset;
			this.MyStringFileInfoOffset = num;
			// 39 is the 6-byte header plus the 30-byte key plus 3 for rounding, so a block at 0
			// puts its first child at 36.
			this.MyOffset = num + 39u >> 2 << 2;
			List<IOResourceVersionLanguage>.Enumerator enumerator = this.MyVersionLanguageList.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					IOResourceVersionLanguage current = enumerator.Current;
					current.Offset = this.MyOffset;
					this.MyOffset = this.MyOffset + 27u >> 2 << 2;
					List<IOResourceVersionString>.Enumerator enumerator2 = current.StringList.GetEnumerator();
					if (enumerator2.MoveNext())
					{
						do
						{
							IOResourceVersionString current2 = enumerator2.Current;
							this.OffsetString(current2);
						}
						while (enumerator2.MoveNext());
					}
					// Same unpadded-end rule as OffsetStringLanguage, which repeats this layout
					// step.
					current.Length = (ushort)(this.MyStringOffset - current.Offset);
				}
				while (enumerator.MoveNext());
			}
			this.MyStringFileInfoLength = (ushort)(this.MyStringOffset - this.MyStringFileInfoOffset);
		}

		private void OffsetVarLanguage(IOResourceVersionVarLanguage Item)
		{
			Item.Offset = this.MyOffset;
			// 33 is the 6-byte header plus the 24-byte key plus 3 for rounding, so values start 28
			// bytes after an aligned item.
			uint num = (this.MyOffset + 33u >> 2) * 4u;
			this.MyOffset = num;
			Item.OffsetValue = num;
			// Each translation entry takes 4 bytes, so two entries add 8.
			uint num2 = (uint)(Item.ItemList.Count * 4) + this.MyOffset;
			this.MyOffset = num2;
			Item.Length = (ushort)(num2 - Item.Offset);
		}

		private void OffsetVarFileInfo()
		{
			uint num = this.MyOffset;
			this.MyVarFileInfoOffset = num;
			// The VarFileInfo key is also 24 bytes, so its first child starts 28 bytes in when
			// aligned.
			this.MyOffset = num + 33u >> 2 << 2;
			List<IOResourceVersionVarLanguage>.Enumerator enumerator = this.MyVersionVarLanguageList.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					IOResourceVersionVarLanguage current = enumerator.Current;
					current.Offset = this.MyOffset;
					uint num2 = (this.MyOffset + 33u >> 2) * 4u;
					this.MyOffset = num2;
					current.OffsetValue = num2;
					uint num3 = (uint)(current.ItemList.Count * 4) + this.MyOffset;
					this.MyOffset = num3;
					current.Length = (ushort)(num3 - current.Offset);
				}
				while (enumerator.MoveNext());
			}
			this.MyVarFileInfoLength = (ushort)(this.MyOffset - this.MyVarFileInfoOffset);
		}

		private void OffsetVersionInfo()
		{
			// 41 is the 6-byte header plus the 32-byte key plus 3, so the 52-byte fixed block
			// starts 40 bytes in when aligned.
			uint num = (this.MyOffset + 41u >> 2) * 4u;
			this.MyFixedFileInfoOffset = num;
			// 55 is the 52-byte fixed block plus 3 for rounding to the next child.
			this.MyOffset = num + 55u >> 2 << 2;
			// Order matters: string tables are laid out before the translation list, and both
			// advance MyOffset in turn.
			this.OffsetStringFileInfo();
			this.OffsetVarFileInfo();
		}

		private unsafe void WriteHeader(byte* pMem, uint Offset, ushort Length, ushort ValueLength, ushort Type, string Key)
		{
			// Only header fields and key characters are written; the terminator and padding are
			// not, so they depend on the buffer already being zeroed.
			byte* ptr = (byte*)((int)Offset + (long)pMem);
			*(ushort*)ptr = Length;
			*(ushort*)(ptr + 2L) = ValueLength;
			*(ushort*)(ptr + 4L) = Type;
			char* ptr2 = (char*)(ptr + 6L);
			int i = 0;
			if (0 < Key.Length)
			{
				do
				{
					ptr2[i] = Key[i];
					i++;
				}
				while (i < Key.Length);
			}
		}

		private unsafe void WriteValue(byte* pMem, uint Offset, string Value)
		{
			char* ptr = (char*)((long)pMem + (long)((ulong)Offset));
			int i = 0;
			if (0 < Value.Length)
			{
				do
				{
					ptr[i] = Value[i];
					i++;
				}
				while (i < Value.Length);
			}
		}

		private unsafe void WriteString(byte* pMem, IOResourceVersionString Item)
		{
			// The value length written counts the terminator, matching the check on reading.
			this.WriteHeader(pMem, Item.Offset, Item.Length, (ushort)(Item.Value.Length + 1), IOResourceVersion.StringType, Item.Key);
			string value = Item.Value;
			char* ptr = (char*)(pMem + (long)((ulong)Item.OffsetValue));
			int i = 0;
			if (0 < value.Length)
			{
				do
				{
					ptr[i] = value[i];
					i++;
				}
				while (i < value.Length);
			}
		}

		private unsafe void WriteStringLanguage(byte* pMem, IOResourceVersionLanguage Item)
		{
			this.WriteHeader(pMem, Item.Offset, Item.Length, IOResourceVersion.LanguageValueLength, IOResourceVersion.LanguageType, Item.Key);
			List<IOResourceVersionString>.Enumerator enumerator = Item.StringList.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					IOResourceVersionString current = enumerator.Current;
					this.WriteString(pMem, current);
				}
				while (enumerator.MoveNext());
			}
		}

		private unsafe void WriteStringFileInfo(byte* pMem)
		{
			this.WriteHeader(pMem, this.MyStringFileInfoOffset, this.MyStringFileInfoLength, IOResourceVersion.StringFileInfoValueLength, IOResourceVersion.StringFileInfoType, IOResourceVersion.StringFileInfoKeyString);
			List<IOResourceVersionLanguage>.Enumerator enumerator = this.MyVersionLanguageList.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					IOResourceVersionLanguage current = enumerator.Current;
					this.WriteStringLanguage(pMem, current);
				}
				while (enumerator.MoveNext());
			}
		}

		private unsafe void WriteVarLanguage(byte* pMem, IOResourceVersionVarLanguage Item)
		{
			this.WriteHeader(pMem, Item.Offset, Item.Length, (ushort)(Item.ItemList.Count * IOResourceVersion.VarLanguageValueLength), IOResourceVersion.VarLanguageType, IOResourceVersion.VarLanguageKeyString);
			uint* ptr = (uint*)((int)Item.OffsetValue + (long)pMem);
			List<uint>.Enumerator enumerator = Item.ItemList.GetEnumerator();
			if (enumerator.MoveNext())
			{
				uint* ptr2 = ptr;
				do
				{
					uint current = enumerator.Current;
					*(int*)ptr2 = (int)current;
					ptr2 = (uint*)((long)ptr2 + 4L);
				}
				while (enumerator.MoveNext());
			}
		}

		private unsafe void WriteVarFileInfo(byte* pMem)
		{
			this.WriteHeader(pMem, this.MyVarFileInfoOffset, this.MyVarFileInfoLength, IOResourceVersion.VarFileInfoValueLength, IOResourceVersion.VarFileInfoType, IOResourceVersion.VarFileInfoKeyString);
			List<IOResourceVersionVarLanguage>.Enumerator enumerator = this.MyVersionVarLanguageList.GetEnumerator();
			if (enumerator.MoveNext())
			{
				do
				{
					IOResourceVersionVarLanguage current = enumerator.Current;
					this.WriteVarLanguage(pMem, current);
				}
				while (enumerator.MoveNext());
			}
		}

		public unsafe void Release()
		{
			byte* ptr = this.pMemory;
			if (ptr != null)
			{
				NativeMethods.free(ptr);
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
			this.Release();
			this.MySize = 0u;
			this.MyVersionLanguageList = new List<IOResourceVersionLanguage>();
			this.MyVersionVarLanguageList = new List<IOResourceVersionVarLanguage>();
			byte* ptr = (byte*)Memory.ToPointer();
			if (ptr != null && MemorySize > 0)
			{
				this.pMemory = (byte*)NativeMethods.malloc((uint)MemorySize);
				if (this.pMemory != null)
				{
					Buffer.MemoryCopy(ptr, this.pMemory, MemorySize, MemorySize);
					this.MySize = (uint)MemorySize;
					this.MyOffset = 0u;
					if (this.ReadVersionInfo())
					{
						return true;
					}
				}
			}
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
			if (this.pFixedMemory == null)
			{
				return false;
			}
			this.MyOffset = 0u;
			this.OffsetVersionInfo();
			uint myOffset = this.MyOffset;
			byte* ptr = (byte*)NativeMethods.malloc(myOffset);
			if (ptr == null)
			{
				return false;
			}
			for (uint i = 0u; i < myOffset; i++)
			{
				ptr[i] = 0;
			}
			this.WriteHeader(ptr, 0u, (ushort)myOffset, IOResourceVersion.ValueLength, IOResourceVersion.Type, IOResourceVersion.KeyString);
			Buffer.MemoryCopy(this.pFixedMemory, ptr + this.MyFixedFileInfoOffset, 52, 52);
			this.WriteStringFileInfo(ptr);
			this.WriteVarFileInfo(ptr);
			this.Release();
			this.pMemory = ptr;
			this.pFixedMemory = (tagVS_FIXEDFILEINFO*)(ptr + this.MyFixedFileInfoOffset);
			this.MySize = myOffset;
			return true;
		}

		public IOResourceVersionLanguage InstallLanguage(string Letter)
		{
			// An unknown or empty culture name gives 0, which is still installed as "000004b0".
			int lCID = IOResourceVersion.GetLCID(Letter);
			// The key is the number in 4 hex digits followed by "04b0". An existing table with the
			// same key is returned unchanged, so repeated calls add nothing.
			string text = lCID.ToString("x4") + "04b0";
			foreach (IOResourceVersionLanguage current in this.MyVersionLanguageList)
			{
				if (current.Key == text)
				{
					return current;
				}
			}
			IOResourceVersionLanguage iOResourceVersionLanguage = new IOResourceVersionLanguage(text);
			// Every new language is also added to the first translation list, created here when
			// none exist.
			if (this.MyVersionVarLanguageList.Count == 0)
			{
				this.MyVersionVarLanguageList.Add(new IOResourceVersionVarLanguage());
			}
			this.MyVersionVarLanguageList[0].AddLCID(lCID);
			this.MyVersionLanguageList.Add(iOResourceVersionLanguage);
			return iOResourceVersionLanguage;
		}

		public IOResourceVersionLanguage InstallLanguage(int LCID)
		{
			// The unsigned cast rejects negatives as well as values above 65535 and returns null.
			if ((uint)LCID > 65535u)
			{
				return null;
			}
			string text = LCID.ToString("x4") + "04b0";
			foreach (IOResourceVersionLanguage current in this.MyVersionLanguageList)
			{
				if (current.Key == text)
				{
					return current;
				}
			}
			IOResourceVersionLanguage iOResourceVersionLanguage = new IOResourceVersionLanguage(text);
			if (this.MyVersionVarLanguageList.Count == 0)
			{
				this.MyVersionVarLanguageList.Add(new IOResourceVersionVarLanguage());
			}
			this.MyVersionVarLanguageList[0].AddLCID(LCID);
			this.MyVersionLanguageList.Add(iOResourceVersionLanguage);
			return iOResourceVersionLanguage;
		}

		public static int GetLCID(string Letter)
		{
			CultureInfo cultureInfo = null;
			int result = 0;
			// Both null and empty return 0; any lookup failure is swallowed and also returns 0.
			if (Letter != null && !(Letter == string.Empty))
			{
				try
				{
					cultureInfo = CultureInfo.GetCultureInfo(Letter);
					result = cultureInfo.LCID;
				}
				catch (Exception)
				{
				}
			}
			return result;
		}

		public unsafe bool HasMemory
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				byte* ptr = this.pMemory;
				bool result;
				if (ptr == null)
				{
					result = false;
				}
				else
				{
					// When pMemory and pFixedMemory are the same address, only the 52-byte default
					// fixed block from Install is held, not a loaded raw block.
					result = ptr != (byte*)this.pFixedMemory;
				}
				return result;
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

		public unsafe IntPtr Memory
		{
			get
			{
				byte* ptr = this.pMemory;
				IntPtr result;
				if (ptr != null && ptr != (byte*)this.pFixedMemory)
				{
					result = new IntPtr((void*)ptr);
				}
				else
				{
					result = IntPtr.Zero;
				}
				return result;
			}
		}

		public int MemorySize
		{
			get
			{
				return (int)this.MySize;
			}
		}

		public unsafe uint Signature
		{
			get
			{
				return (uint)(*(int*)this.pFixedMemory);
			}
		}

		public unsafe int StrucVersionMajor
		{
			get
			{
				// The fixed block stores each version pair as a 32-bit value with the major number
				// in the high 16 bits, so major reads come from offset + 2.
				return *(ushort*)((long)this.pFixedMemory + 6L);
			}
		}

		public unsafe int StrucVersionMinor
		{
			get
			{
				return (int)(*(ushort*)((long)this.pFixedMemory + 4L));
			}
		}

		public unsafe int FileVersionMajor
		{
			get
			{
				return *(ushort*)((long)this.pFixedMemory + 10L);
			}
			set
			{
				// Values outside 0..65535 are clamped rather than wrapped, so 70000 is stored as
				// 65535.
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 10L) = (short)num;
			}
		}

		public unsafe int FileVersionMinor
		{
			get
			{
				return (int)(*(ushort*)((long)this.pFixedMemory + 8L));
			}
			set
			{
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 8L) = (short)num;
			}
		}

		public unsafe int FileVersionBuild
		{
			get
			{
				return *(ushort*)((long)this.pFixedMemory + 14L);
			}
			set
			{
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 14L) = (short)num;
			}
		}

		public unsafe int FileVersionPrivate
		{
			get
			{
				return (int)(*(ushort*)((long)this.pFixedMemory + 12L));
			}
			set
			{
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 12L) = (short)num;
			}
		}

		public unsafe int ProductVersionMajor
		{
			get
			{
				return *(ushort*)((long)this.pFixedMemory + 18L);
			}
			set
			{
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 18L) = (short)num;
			}
		}

		public unsafe int ProductVersionMinor
		{
			get
			{
				return (int)(*(ushort*)((long)this.pFixedMemory + 16L));
			}
			set
			{
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 16L) = (short)num;
			}
		}

		public unsafe int ProductVersionBuild
		{
			get
			{
				return *(ushort*)((long)this.pFixedMemory + 22L);
			}
			set
			{
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 22L) = (short)num;
			}
		}

		public unsafe int ProductVersionPrivate
		{
			get
			{
				return (int)(*(ushort*)((long)this.pFixedMemory + 20L));
			}
			set
			{
				int num = value;
				if (value < 0)
				{
					num = 0;
				}
				else if (value > 65535)
				{
					num = 65535;
				}
				*(short*)((long)this.pFixedMemory + 20L) = (short)num;
			}
		}

		public unsafe IOResourceVersionFileFlags FileFlagsMask
		{
			get
			{
				return (IOResourceVersionFileFlags)(*(int*)((long)this.pFixedMemory + 24L));
			}
		}

		public unsafe IOResourceVersionFileFlags FileFlags
		{
			get
			{
				tagVS_FIXEDFILEINFO* ptr = this.pFixedMemory;
				// The reported flags are masked by FileFlagsMask, so bits outside the mask are
				// stored by the setter but never read back.
				return (IOResourceVersionFileFlags)(*(int*)((long)ptr + 28L) & *(int*)((long)ptr + 24L));
			}
			set
			{
				*(int*)((long)this.pFixedMemory + 28L) = (int)value;
			}
		}

		public unsafe IOResourceVersionFileOS FileOS
		{
			get
			{
				return (IOResourceVersionFileOS)(*(int*)((long)this.pFixedMemory + 32L));
			}
			set
			{
				*(int*)((long)this.pFixedMemory + 32L) = (int)value;
			}
		}

		public unsafe IOResourceVersionDriver FileSubtype
		{
			get
			{
				return (IOResourceVersionDriver)(*(int*)((long)this.pFixedMemory + 40L));
			}
		}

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

		static IOResourceVersion()
		{
			// Key lengths are byte counts of each UTF-16 key with its terminator, such as 15 chars
			// of "VS_VERSION_INFO" plus 1 making 32.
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
			IOResourceVersion.FixedFileInfoSignature = 4277077181u;
			IOResourceVersion.KeyString = "VS_VERSION_INFO";
			IOResourceVersion.StringFileInfoKeyString = "StringFileInfo";
			IOResourceVersion.VarFileInfoKeyString = "VarFileInfo";
			IOResourceVersion.VarLanguageKeyString = "Translation";
		}
	}
}
