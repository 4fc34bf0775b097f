using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// Wraps a device-change message; WParam is the event type and LParam points to a broadcast
	/// header that the sender owns.
	/// </summary>
	public class IODeviceChangeArgs
	{
		private unsafe _DEV_BROADCAST_HDR* pHDR;

		private IODeviceChangeType MyType;

		private IODeviceType MyDeviceType;

		private bool MyDenyRemove;

		public bool DenyRemove
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyDenyRemove;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				MyDenyRemove = value;
			}
		}

		public IODeviceType DeviceType
		{
			get
			{
				return MyDeviceType;
			}
		}

		public IODeviceChangeType Type
		{
			get
			{
				return MyType;
			}
		}

		public unsafe IntPtr Handle
		{
			get
			{
				// This exposes the raw header pointer, which is only valid while the message is
				// being handled.
				return new IntPtr(pHDR);
			}
		}

		public unsafe IODeviceChangeArgs(IntPtr WParam, IntPtr LParam)
		{
			MyType = (IODeviceChangeType)WParam.ToInt32();
			pHDR = (_DEV_BROADCAST_HDR*)LParam.ToPointer();
			// A null LParam gives Nothing, because some events carry no header.
			MyDeviceType = (pHDR == null) ? IODeviceType.Nothing : (IODeviceType)pHDR->dbch_devicetype;
		}

		public unsafe uint GetVolumeMask()
		{
			if (MyDeviceType != IODeviceType.Volume)
			{
				return 0u;
			}
			// For a volume, the unit mask follows the three header fields; bit 0 stands for
			// drive A, so 0x4 means drive C.
			return ((_DEV_BROADCAST_VOLUME*)pHDR)->dbcv_unitmask;
		}

		public unsafe IntPtr GetHandle()
		{
			if (MyDeviceType != IODeviceType.Handle)
			{
				return IntPtr.Zero;
			}
			return new IntPtr(((_DEV_BROADCAST_HANDLE*)pHDR)->dbch_handle);
		}

		public IntPtr GetResult()
		{
			// The message result is 1 to allow the change, or the deny code when DenyRemove is
			// set.
			if (MyDenyRemove)
			{
				return new IntPtr(1112363332);
			}
			return new IntPtr(1);
		}
	}
}
