/*
 * Mirrors the Win32 structures the library reads through pointers and defines public enums whose
 * values equal the matching Win32 constants, so raw values can be cast straight to them.
 * Sequential layout keeps the declared field order with native alignment, and fixed arrays keep
 * strings inline, so each structure can be handed to native code by address.
 */
using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	#region Win32 layouts

	/// <summary>
	/// A 64-bit count of 100-nanosecond intervals since 1601 (UTC), stored as two halves with the
	/// low half first.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct _FILETIME
	{
		public uint dwLowDateTime;
		public uint dwHighDateTime;
	}

	/// <summary>
	/// WIN32_FIND_DATAW: 592 bytes, attributes at 0, the three times at 4, 12 and 20, the size
	/// halves at 28 and 32, the name at 44.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct _WIN32_FIND_DATAW
	{
		public uint dwFileAttributes;
		public _FILETIME ftCreationTime;
		public _FILETIME ftLastAccessTime;
		public _FILETIME ftLastWriteTime;
		/// <summary>
		/// The full size is (nFileSizeHigh &lt;&lt; 32) | nFileSizeLow; for example high 1 and low
		/// 16 give 4294967312 bytes.
		/// </summary>
		public uint nFileSizeHigh;
		public uint nFileSizeLow;
		public uint dwReserved0;
		public uint dwReserved1;
		/// <summary>
		/// MAX_PATH characters inline, ending in a null; the short 8.3 name below has room for 14.
		/// </summary>
		public fixed char cFileName[260];
		public fixed char cAlternateFileName[14];
	}

	/// <summary>
	/// The header shared by every device notice. dbch_devicetype decides which larger structure the
	/// block really is, with values as in IODeviceType.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct _DEV_BROADCAST_HDR
	{
		public uint dbch_size;
		public uint dbch_devicetype;
		public uint dbch_reserved;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct _DEV_BROADCAST_VOLUME
	{
		public uint dbcv_size;
		public uint dbcv_devicetype;
		public uint dbcv_reserved;
		/// <summary>
		/// One bit per drive letter: bit 0 is A, so 0x4 is drive C.
		/// </summary>
		public uint dbcv_unitmask;
		public ushort dbcv_flags;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct _DEV_BROADCAST_HANDLE
	{
		public uint dbch_size;
		public uint dbch_devicetype;
		public uint dbch_reserved;
		/// <summary>
		/// Because of pointer alignment, this field sits at offset 16 in a 64-bit process and at 12
		/// in a 32-bit one.
		/// </summary>
		public void* dbch_handle;
		public void* dbch_hdevnotify;
		public Guid dbch_eventguid;
		public int dbch_nameoffset;
		/// <summary>
		/// Declared with one byte but really variable in length; dbch_size gives the full length of
		/// the block.
		/// </summary>
		public fixed byte dbch_data[1];
	}

	/// <summary>
	/// VS_FIXEDFILEINFO: thirteen 32-bit fields, 52 bytes.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct tagVS_FIXEDFILEINFO
	{
		public uint dwSignature;
		public uint dwStrucVersion;
		/// <summary>
		/// Each MS/LS pair holds two 16-bit parts, the higher one in the upper bits: an MS value of
		/// 0x00020001 means 2.1.
		/// </summary>
		public uint dwFileVersionMS;
		public uint dwFileVersionLS;
		public uint dwProductVersionMS;
		public uint dwProductVersionLS;
		public uint dwFileFlagsMask;
		public uint dwFileFlags;
		public uint dwFileOS;
		public uint dwFileType;
		public uint dwFileSubtype;
		public uint dwFileDateMS;
		public uint dwFileDateLS;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal struct _MEMORYSTATUSEX
	{
		public uint dwLength;
		/// <summary>
		/// Percentage of physical memory in use, from 0 to 100.
		/// </summary>
		public uint dwMemoryLoad;
		public ulong ullTotalPhys;
		public ulong ullAvailPhys;
		public ulong ullTotalPageFile;
		public ulong ullAvailPageFile;
		public ulong ullTotalVirtual;
		public ulong ullAvailVirtual;
		public ulong ullAvailExtendedVirtual;
	}

	[StructLayout(LayoutKind.Sequential)]
	internal unsafe struct _OSVERSIONINFOEXW
	{
		public uint dwOSVersionInfoSize;
		public uint dwMajorVersion;
		public uint dwMinorVersion;
		public uint dwBuildNumber;
		public uint dwPlatformId;
		public fixed char szCSDVersion[128];
		public ushort wServicePackMajor;
		public ushort wServicePackMinor;
		public ushort wSuiteMask;
		/// <summary>
		/// Holds one of the IOVersionProduct values, while wSuiteMask holds IOVersionSuite bits.
		/// </summary>
		public byte wProductType;
		public byte wReserved;
	}

	#endregion

	#region Enumerations

	/// <summary>
	/// DBT_DEVTYP_* values of a device broadcast header.
	/// </summary>
	public enum IODeviceType : uint
	{
		Nothing = 0x0,
		Volume = 0x2,
		/// <summary>
		/// 6 is the device type the tests use when they build a handle notice.
		/// </summary>
		Handle = 0x6
	}

	/// <summary>
	/// FILE_ATTRIBUTE_* bits, so a raw Win32 attribute value casts straight to this type.
	/// </summary>
	[Flags()]
	public enum IOSystemAttribute : uint
	{
		Nothing = 0x0,
		ReadOnly = 0x1,
		Hidden = 0x2,
		System = 0x4,
		/// <summary>
		/// The same bit IOFile.Exists tests to turn down folders.
		/// </summary>
		Directory = 0x10,
		Archive = 0x20,
		Device = 0x40,
		Normal = 0x80,
		Temporary = 0x100,
		SparseFile = 0x200,
		ReparsePoint = 0x400,
		Compressed = 0x800,
		Offline = 0x1000,
		NotContentIndexed = 0x2000,
		Encrypted = 0x4000,
		Virtual = 0x10000
	}

	public enum IOSystemType : byte
	{
		Nothing = 0x0,
		Root = 0x1,
		Directory = 0x2,
		File = 0x3
	}

	/// <summary>
	/// The walk that reported an error.
	/// </summary>
	public enum IOSystemAction : byte
	{
		Find = 0x0,
		Value = 0x1,
		Delete = 0x2,
		Move = 0x3,
		Copy = 0x4,
		Shredder = 0x5
	}

	/// <summary>
	/// TYMED_* medium of a drag handle.
	/// </summary>
	public enum IODragMediumType : uint
	{
		GlobalMemory = 0x1
	}

	/// <summary>
	/// For IOFileProtected.LoadMemory, Nothing means a zero count, OK means every requested byte
	/// arrived, and FileNoOpen and FileNoRead mark the failures.
	/// </summary>
	public enum IOFileProtectedError : byte
	{
		Nothing = 0x0,
		OK = 0x1,
		MemoryNoAllocate = 0x2,
		MemorySize = 0x3,
		MemoryIndex = 0x4,
		FileNoOpen = 0x5,
		FileNoRead = 0x6
	}

	/// <summary>
	/// HOTKEYF_* modifier bits, the high byte of a shell link hotkey.
	/// </summary>
	[Flags()]
	public enum IOLinkHotKey : byte
	{
		/// <summary>
		/// In a 16-bit shell link hotkey these bits sit in the high byte above the virtual key, so
		/// Control with Alt and key A is 0x0641.
		/// </summary>
		Nothing = 0x0,
		Shift = 0x1,
		Control = 0x2,
		Alt = 0x4,
		Extended = 0x8
	}

	public enum IOResourceVersionStringKey
	{
		/// <summary>
		/// The member names are the standard string keys of a version resource.
		/// </summary>
		Comments,
		CompanyName,
		FileDescription,
		FileVersion,
		InternalName,
		LegalCopyright,
		LegalTrademarks,
		OriginalFilename,
		PrivateBuild,
		ProductName,
		ProductVersion,
		SpecialBuild
	}

	/// <summary>
	/// VS_FF_* bits.
	/// </summary>
	[Flags()]
	public enum IOResourceVersionFileFlags : uint
	{
		Nothing = 0x0,
		Debug = 0x1,
		PreRelease = 0x2,
		Patched = 0x4,
		PrivateBuild = 0x8,
		InfoInferred = 0x10,
		SpecialBuild = 0x20
	}

	/// <summary>
	/// VOS_* values.
	/// </summary>
	public enum IOResourceVersionFileOS : uint
	{
		Unknown = 0x0,
		Windows16 = 0x1,
		Windows32 = 0x4,
		DOS = 0x10000,
		NT = 0x40000,
		/// <summary>
		/// Combined values: 0x10001 is DOS together with Windows16, and 0x40004 is NT together with
		/// Windows32.
		/// </summary>
		DOSWindows16 = 0x10001,
		DOSWindows32 = 0x10004,
		NTWindows32 = 0x40004
	}

	/// <summary>
	/// VER_SUITE_* bits.
	/// </summary>
	[Flags()]
	public enum IOVersionSuite : ushort
	{
		Nothing = 0x0,
		SmallBusiness = 0x1,
		Enterprise = 0x2,
		BackOffice = 0x4,
		Communications = 0x8,
		Terminal = 0x10,
		SmallBusinessRestricted = 0x20,
		EmbeddedNT = 0x40,
		DataCenter = 0x80,
		SingleUserTS = 0x100,
		Personal = 0x200,
		Blade = 0x400,
		EmbeddedRestricted = 0x800,
		SecurityAppliance = 0x1000,
		StorageServer = 0x2000,
		ComputeServer = 0x4000,
		WHServer = 0x8000
	}

	/// <summary>
	/// VER_NT_* product types.
	/// </summary>
	public enum IOVersionProduct : byte
	{
		Nothing = 0x0,
		Workstation = 0x1,
		DomainController = 0x2,
		Server = 0x3
	}

	#endregion
}
