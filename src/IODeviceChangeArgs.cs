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
				IntPtr result = new IntPtr((void*)pHDR);
				return result;
			}
		}

		public unsafe IODeviceChangeArgs(IntPtr WParam, IntPtr LParam)
		{
			MyType = (IODeviceChangeType)WParam.ToInt32();
			void* ptr = LParam.ToPointer();
			pHDR = (_DEV_BROADCAST_HDR*)ptr;
			// The device type is the 32-bit field at byte offset 4 of the header; a null LParam
			// gives Nothing, because some events carry no header.
			MyDeviceType = ((ptr == null) ? IODeviceType.Nothing : ((IODeviceType)(*(uint*)((byte*)ptr + 4))));
		}

		public unsafe uint GetVolumeMask()
		{
			if (MyDeviceType != IODeviceType.Volume)
			{
				return 0u;
			}
			// For a volume, the unit mask sits at offset 12, after the three header fields; bit 0
			// stands for drive A, so 0x4 means drive C.
			return *(uint*)((byte*)pHDR + 12);
		}

		public unsafe IntPtr GetHandle()
		{
			if (MyDeviceType != IODeviceType.Handle)
			{
				IntPtr result = default(IntPtr);
				return result;
			}
			IntPtr result2 = new IntPtr(((_DEV_BROADCAST_HANDLE*)pHDR)->dbch_handle);
			return result2;
		}

		public IntPtr GetResult()
		{
			// The message result is 1 to allow the change, or the deny code when DenyRemove is
			// set.
			if (MyDenyRemove)
			{
				IntPtr result = new IntPtr(1112363332);
				return result;
			}
			IntPtr result2 = new IntPtr(1);
			return result2;
		}
	}
}
