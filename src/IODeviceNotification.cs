using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
	public partial class IODeviceNotification : IDisposable
	{
		private unsafe void* MyNotifyHandle;

		private unsafe void* MyDirectoryHandle;

		private IntPtr MyEqualsHandle;

		public unsafe bool HasNotifyHandle
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				int result;
				if (MyNotifyHandle != null)
				{
					result = 1;
				}
				else
				{
					int num = 0;
					result = num;
				}
				return result != 0;
			}
		}

		public unsafe bool HasDirectoryHandle
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				int result;
				if (MyDirectoryHandle != null)
				{
					result = 1;
				}
				else
				{
					int num = 0;
					result = num;
				}
				return result != 0;
			}
		}

		public IntPtr EqualsHandle
		{
			get
			{
				return MyEqualsHandle;
			}
		}

		/// <summary>
		/// Both handles are set to null even when the unregister or close call fails, so a later
		/// Release never retries them.
		/// </summary>
		public unsafe void Release()
		{
			if (MyNotifyHandle != null)
			{
				if (NativeMethods.UnregisterDeviceNotification(MyNotifyHandle) != 0)
				{
					MyNotifyHandle = null;
				}
				else
				{
					MyNotifyHandle = null;
				}
			}
			if (MyDirectoryHandle == null)
			{
				return;
			}
			if (NativeMethods.CloseHandle(MyDirectoryHandle) != 0)
			{
				MyDirectoryHandle = null;
			}
			else
			{
				MyDirectoryHandle = null;
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Unregister()
		{
			// Returns false both when nothing was registered and when unregistering fails; the
			// handle is cleared either way.
			if (MyNotifyHandle == null)
			{
				return false;
			}
			if (NativeMethods.UnregisterDeviceNotification(MyNotifyHandle) != 0)
			{
				MyNotifyHandle = null;
				return true;
			}
			MyNotifyHandle = null;
			return false;
		}

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool CloseDirectoryHandle()
		{
			// As with Unregister, a failed close still drops the handle, so the return value is
			// the only sign of failure.
			if (MyDirectoryHandle == null)
			{
				return false;
			}
			if (NativeMethods.CloseHandle(MyDirectoryHandle) != 0)
			{
				MyDirectoryHandle = null;
				return true;
			}
			MyDirectoryHandle = null;
			return false;
		}

		/// <summary>
		/// Opens the directory and registers the window for the device notices of its handle;
		/// false, with nothing left open, when either step fails.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		private unsafe bool Register(IntPtr WindowsHandle, string DirectoryPath)
		{
			if (DirectoryPath == null || DirectoryPath == string.Empty)
			{
				return false;
			}
			IntPtr FieldPtr = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(DirectoryPath));
			// GENERIC_READ, shared for read, write and delete, OPEN_EXISTING, and
			// FILE_FLAG_BACKUP_SEMANTICS so that a directory can be opened.
			void* ptr = NativeMethods.CreateFileW((char*)FieldPtr.ToPointer(), 0x80000000u, 7u, null, 3u, 0x02000000u, null);
			Marshal.FreeHGlobal(FieldPtr);
			if ((nint)ptr == -1)
			{
				return false;
			}
			_DEV_BROADCAST_HANDLE filter = default(_DEV_BROADCAST_HANDLE);
			filter.dbch_size = (uint)sizeof(_DEV_BROADCAST_HANDLE);
			filter.dbch_devicetype = (uint)IODeviceType.Handle;
			filter.dbch_handle = ptr;
			// 0 is DEVICE_NOTIFY_WINDOW_HANDLE.
			void* ptr2 = NativeMethods.RegisterDeviceNotificationW(WindowsHandle.ToPointer(), &filter, 0u);
			if (ptr2 == null)
			{
				NativeMethods.CloseHandle(ptr);
				return false;
			}
			MyDirectoryHandle = ptr;
			MyNotifyHandle = ptr2;
			MyEqualsHandle = new IntPtr(ptr);
			return true;
		}

		public static IODeviceNotification CreateNotify(IntPtr WindowsHandle, string DirectoryPath)
		{
			IODeviceNotification iODeviceNotification = new IODeviceNotification();
			// Register is not shown here; a failed registration gives null, and the unreturned
			// instance is never disposed.
			if (iODeviceNotification.Register(WindowsHandle, DirectoryPath))
			{
				IODeviceNotification result = iODeviceNotification;
				return result;
			}
			return null;
		}

		public static IODeviceChangeType GetChangeType(IntPtr WParam)
		{
			return (IODeviceChangeType)WParam.ToInt32();
		}

		public static unsafe IODeviceType GetNotifyType(IntPtr LParam)
		{
			_DEV_BROADCAST_HDR* ptr = (_DEV_BROADCAST_HDR*)LParam.ToPointer();
			if (ptr == null)
			{
				return IODeviceType.Nothing;
			}
			// The device type is read at offset 4, the same as in IODeviceChangeArgs.
			IODeviceType result = (IODeviceType)(*(uint*)((byte*)ptr + 4));
			return result;
		}

		public static unsafe uint GetVolumeMask(IntPtr LParam)
		{
			_DEV_BROADCAST_VOLUME* ptr = (_DEV_BROADCAST_VOLUME*)LParam.ToPointer();
			if (ptr == null)
			{
				return 0u;
			}
			// The type must be 2 (volume) before the unit mask at offset 12 is read; any other
			// type gives 0.
			if (*(uint*)((byte*)ptr + 4) != 2)
			{
				return 0u;
			}
			return *(uint*)((byte*)ptr + 12);
		}

		public static unsafe IntPtr GetHandle(IntPtr LParam)
		{
			_DEV_BROADCAST_HANDLE* ptr = (_DEV_BROADCAST_HANDLE*)LParam.ToPointer();
			if (ptr == null)
			{
				IntPtr result = default(IntPtr);
				return result;
			}
			// The type must be 6 (handle) before the handle field is read.
			if (*(uint*)((byte*)ptr + 4) != 6)
			{
				IntPtr result2 = default(IntPtr);
				return result2;
			}
			IntPtr result3 = new IntPtr(ptr->dbch_handle);
			return result3;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
		{
			// Both paths call Release, so dispose and finalize clean up the same way.
			if (t)
			{
				Release();
				return;
			}
			Release();
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
