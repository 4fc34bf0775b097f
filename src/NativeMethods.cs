/*
 * Declares the Windows, COM and C runtime functions the library calls through P/Invoke. Handles
 * and buffers travel as raw pointers. Most functions return a Win32 BOOL as int, where nonzero
 * means success. The W functions take UTF-16 paths, which callers build with
 * Marshal.StringToHGlobalUni and free once the call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// The Windows functions the library calls, in one place.
	/// </summary>
	internal static class NativeMethods
	{
		#region kernel32

		[DllImport("kernel32.dll")]
		internal static extern UInt32 GetLastError();

		[DllImport("kernel32.dll")]
		internal static extern unsafe int CloseHandle(void* hObject);

		/// <summary>
		/// On failure this returns INVALID_HANDLE_VALUE rather than null, so callers compare the
		/// handle with -1. In the calls shown, 0x80000000 is GENERIC_READ, 0xC0000000 adds
		/// GENERIC_WRITE, 3 is OPEN_EXISTING and 128 is FILE_ATTRIBUTE_NORMAL.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe void* CreateFileW(char* lpFileName, UInt32 dwDesiredAccess, UInt32 dwShareMode, void* lpSecurityAttributes,
			UInt32 dwCreationDisposition, UInt32 dwFlagsAndAttributes, void* hTemplateFile);

		/// <summary>
		/// A synchronous read near end of file can return nonzero with fewer bytes than requested,
		/// so callers also compare the count read against the count asked for.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern unsafe int ReadFile(void* hFile, void* lpBuffer, UInt32 nNumberOfBytesToRead, UInt32* lpNumberOfBytesRead, void* lpOverlapped);

		[DllImport("kernel32.dll")]
		internal static extern unsafe int WriteFile(void* hFile, void* lpBuffer, UInt32 nNumberOfBytesToWrite, UInt32* lpNumberOfBytesWritten, void* lpOverlapped);

		/// <summary>
		/// The offset is split into a low part and an optional high part, and the low part of the
		/// new position comes back.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern unsafe UInt32 SetFilePointer(void* hFile, int lDistanceToMove, int* lpDistanceToMoveHigh, UInt32 dwMoveMethod);

		/// <summary>
		/// The whole 64-bit offset fits in one argument. A move method of 0 is FILE_BEGIN, and the
		/// new-position pointer may be null.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern unsafe int SetFilePointerEx(void* hFile, Int64 liDistanceToMove, Int64* lpNewFilePointer, UInt32 dwMoveMethod);

		[DllImport("kernel32.dll")]
		internal static extern unsafe int SetEndOfFile(void* hFile);

		[DllImport("kernel32.dll")]
		internal static extern unsafe int FlushFileBuffers(void* hFile);

		/// <summary>
		/// Writes the size through the pointer and returns 0 on failure, in which case the size
		/// must not be used.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern unsafe int GetFileSizeEx(void* hFile, Int64* lpFileSize);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int DeleteFileW(char* lpFileName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int MoveFileW(char* lpExistingFileName, char* lpNewFileName);

		/// <summary>
		/// The security attributes are taken as nint, so callers can pass 0 for the default
		/// descriptor.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int CreateDirectoryW(char* lpPathName, nint lpSecurityAttributes);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int RemoveDirectoryW(char* lpPathName);

		/// <summary>
		/// Returns INVALID_FILE_ATTRIBUTES, which is uint.MaxValue, when the path cannot be
		/// queried; that value must be ruled out before testing any bit.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe UInt32 GetFileAttributesW(char* lpFileName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int SetFileAttributesW(char* lpFileName, UInt32 dwFileAttributes);

		/// <summary>
		/// Returns -1 when nothing matches. A search handle it returns must be closed with
		/// FindClose, not CloseHandle.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe void* FindFirstFileW(char* lpFileName, _WIN32_FIND_DATAW* lpFindFileData);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int FindNextFileW(void* hFindFile, _WIN32_FIND_DATAW* lpFindFileData);

		[DllImport("kernel32.dll")]
		internal static extern unsafe int FindClose(void* hFindFile);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe void* CreateFileMappingW(nint hFile, nint lpFileMappingAttributes, UInt32 flProtect,
			UInt32 dwMaximumSizeHigh, UInt32 dwMaximumSizeLow, char* lpName);

		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe void* OpenFileMappingW(UInt32 dwDesiredAccess, int bInheritHandle, char* lpName);

		[DllImport("kernel32.dll")]
		internal static extern unsafe void* MapViewOfFile(void* hFileMappingObject, UInt32 dwDesiredAccess, UInt32 dwFileOffsetHigh,
			UInt32 dwFileOffsetLow, nuint dwNumberOfBytesToMap);

		[DllImport("kernel32.dll")]
		internal static extern unsafe int UnmapViewOfFile(void* lpBaseAddress);

		[DllImport("kernel32.dll")]
		internal static extern unsafe void* GlobalAlloc(UInt32 uFlags, nuint dwBytes);

		[DllImport("kernel32.dll")]
		internal static extern unsafe void* GlobalReAlloc(void* hMem, nuint dwBytes, UInt32 uFlags);

		/// <summary>
		/// The pointer stays valid only until the matching GlobalUnlock. Memory from GlobalAlloc is
		/// released with GlobalFree.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern unsafe void* GlobalLock(void* hMem);

		[DllImport("kernel32.dll")]
		internal static extern unsafe int GlobalUnlock(void* hMem);

		[DllImport("kernel32.dll")]
		internal static extern unsafe void* GlobalFree(void* hMem);

		/// <summary>
		/// Milliseconds since the system started, in 64 bits, so it does not wrap the way the
		/// 32-bit tick count does.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern UInt64 GetTickCount64();

		/// <summary>
		/// The caller must set dwLength to the structure size before the call, or the call fails.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern unsafe int GlobalMemoryStatusEx(_MEMORYSTATUSEX* lpBuffer);

		/// <summary>
		/// dwOSVersionInfoSize must be set before the call, the same way.
		/// </summary>
		[DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int GetVersionExW(_OSVERSIONINFOEXW* lpVersionInformation);

		[DllImport("kernel32.dll")]
		internal static extern unsafe void* GetCurrentProcess();

		/// <summary>
		/// Writes nonzero to Wow64Process when the process is a 32-bit one running on 64-bit
		/// Windows.
		/// </summary>
		[DllImport("kernel32.dll")]
		internal static extern unsafe int IsWow64Process(void* hProcess, int* Wow64Process);

		#endregion

		#region user32

		/// <summary>
		/// NotificationFilter points to a structure that begins with a DEV_BROADCAST header. The
		/// returned handle is released with UnregisterDeviceNotification.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe void* RegisterDeviceNotificationW(void* hRecipient, void* NotificationFilter, UInt32 Flags);

		[DllImport("user32.dll")]
		internal static extern unsafe int UnregisterDeviceNotification(void* Handle);

		[DllImport("user32.dll")]
		internal static extern int ExitWindowsEx(UInt32 uFlags, UInt32 dwReason);

		[DllImport("user32.dll")]
		internal static extern int GetSystemMetrics(int nIndex);

		#endregion

		#region shell32 and ole32

		/// <summary>
		/// lpszPath must have room for at least MAX_PATH (260) characters.
		/// </summary>
		[DllImport("shell32.dll", CharSet = CharSet.Unicode)]
		internal static extern unsafe int SHGetSpecialFolderPathW(void* hwndOwner, char* lpszPath, int csidl, int fCreate);

		/// <summary>
		/// Returns an HRESULT, not a BOOL, so 0 (S_OK) means success here.
		/// </summary>
		[DllImport("ole32.dll")]
		internal static extern unsafe int CoCreateInstance(Guid* rclsid, void* pUnkOuter, UInt32 dwClsContext, Guid* riid, void** ppv);

		#endregion

		#region msvcrt

		/// <summary>
		/// Memory from malloc has to go back through this same runtime's free, as IOShredder does,
		/// and not through Marshal.FreeHGlobal.
		/// </summary>
		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe void* malloc(nuint size);

		[DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
		internal static extern unsafe void free(void* memblock);

		#endregion
	}
}
