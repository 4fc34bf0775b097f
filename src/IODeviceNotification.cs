/*
 * Watches one directory for device-change notices sent to a window. CreateNotify runs Register,
 * which opens the directory with CreateFileW and registers that handle with
 * RegisterDeviceNotificationW. The directory handle and the notification handle are then held
 * together until Release, Unregister or CloseDirectoryHandle drops them. The static helpers decode
 * the WParam and LParam of an incoming notice the same way IODeviceChangeArgs does.
 * GetHandle(LParam) returns the same kind of value as EqualsHandle, so a notice can be matched to
 * the directory it concerns. Dispose calls Release.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
	public partial class IODeviceNotification : IDisposable
	{
		private unsafe void* MyNotifyHandle;

		private unsafe void* MyDirectoryHandle;

		/// <summary>
		/// Set only by a successful Register, to the raw directory handle value. Release does not
		/// clear it, so it keeps that value after the handles are closed.
		/// </summary>
		private IntPtr MyEqualsHandle;

		public unsafe bool HasNotifyHandle
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyNotifyHandle != null;
			}
		}

		public unsafe bool HasDirectoryHandle
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyDirectoryHandle != null;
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
		/// Undoes the notification first and then closes the directory handle it watches. Each
		/// field is set to null whether or not the native call succeeded, so a second call does
		/// nothing.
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

		/// <summary>
		/// Returns true only when a registration existed and UnregisterDeviceNotification
		/// succeeded. The handle is dropped in both outcomes, and the directory handle stays open.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Unregister()
		{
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

		/// <summary>
		/// Follows the same pattern as Unregister, but for the directory handle alone: it returns
		/// true only on a successful CloseHandle, clears the field either way, and leaves the
		/// notification registered.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool CloseDirectoryHandle()
		{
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
			// The path is copied to unmanaged memory only for the CreateFileW call and is freed
			// right after it.
			IntPtr FieldPtr = Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(DirectoryPath));
			// GENERIC_READ, shared for read, write and delete, OPEN_EXISTING, and
			// FILE_FLAG_BACKUP_SEMANTICS so that a directory can be opened.
			void* Handle = NativeMethods.CreateFileW((char*)FieldPtr.ToPointer(), 0x80000000u, 7u, null, 3u, 0x02000000u, null);
			Marshal.FreeHGlobal(FieldPtr);
			// -1 is INVALID_HANDLE_VALUE, the failure result of CreateFileW. No field has been set
			// yet at this point.
			if ((nint)Handle == -1)
			{
				return false;
			}
			// The filter names the directory handle, so the notices that arrive concern that
			// handle. dbch_size must hold the structure's own size.
			_DEV_BROADCAST_HANDLE filter = default(_DEV_BROADCAST_HANDLE);
			filter.dbch_size = (uint)sizeof(_DEV_BROADCAST_HANDLE);
			filter.dbch_devicetype = (uint)IODeviceType.Handle;
			filter.dbch_handle = Handle;
			// 0 is DEVICE_NOTIFY_WINDOW_HANDLE.
			void* NotifyHandle = NativeMethods.RegisterDeviceNotificationW(WindowsHandle.ToPointer(), &filter, 0u);
			// When registration fails, the directory handle is closed here so that it is not left
			// open.
			if (NotifyHandle == null)
			{
				NativeMethods.CloseHandle(Handle);
				return false;
			}
			MyDirectoryHandle = Handle;
			MyNotifyHandle = NotifyHandle;
			MyEqualsHandle = new IntPtr(Handle);
			return true;
		}

		public static IODeviceNotification CreateNotify(IntPtr WindowsHandle, string DirectoryPath)
		{
			IODeviceNotification Notification = new IODeviceNotification();
			// A failed registration gives null, and Register leaves nothing open then.
			if (Notification.Register(WindowsHandle, DirectoryPath))
			{
				return Notification;
			}
			return null;
		}

		/// <summary>
		/// Decodes WParam as IODeviceChangeArgs does, but without building an object.
		/// </summary>
		public static IODeviceChangeType GetChangeType(IntPtr WParam)
		{
			return (IODeviceChangeType)WParam.ToInt32();
		}

		public static unsafe IODeviceType GetNotifyType(IntPtr LParam)
		{
			_DEV_BROADCAST_HDR* Header = (_DEV_BROADCAST_HDR*)LParam.ToPointer();
			if (Header == null)
			{
				return IODeviceType.Nothing;
			}
			return (IODeviceType)Header->dbch_devicetype;
		}

		/// <summary>
		/// A null LParam gives 0, and so does a notice of any other type, so a result of 0 also
		/// covers "no drives".
		/// </summary>
		public static unsafe uint GetVolumeMask(IntPtr LParam)
		{
			_DEV_BROADCAST_VOLUME* Volume = (_DEV_BROADCAST_VOLUME*)LParam.ToPointer();
			if (Volume == null)
			{
				return 0u;
			}
			// The type must be Volume before the unit mask is read; any other type gives 0.
			if (Volume->dbcv_devicetype != (uint)IODeviceType.Volume)
			{
				return 0u;
			}
			return Volume->dbcv_unitmask;
		}

		/// <summary>
		/// A null LParam, or a notice that is not of the Handle type, gives IntPtr.Zero. A non-zero
		/// result can be compared with EqualsHandle.
		/// </summary>
		public static unsafe IntPtr GetHandle(IntPtr LParam)
		{
			_DEV_BROADCAST_HANDLE* Notice = (_DEV_BROADCAST_HANDLE*)LParam.ToPointer();
			if (Notice == null)
			{
				return IntPtr.Zero;
			}
			// The type must be Handle before the handle field is read.
			if (Notice->dbch_devicetype != (uint)IODeviceType.Handle)
			{
				return IntPtr.Zero;
			}
			return new IntPtr(Notice->dbch_handle);
		}

		/// <summary>
		/// With disposing true or false, the same Release runs and frees both native handles.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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
