using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// Holds one directory entry's attributes, name, size and times, plus a find handle that
	/// Release and Dispose close through FindClose.
	/// </summary>
	public class IOFind : IDisposable
	{
		private unsafe void* MyHandle;

		private bool MyUseTime;

		private string MyDirectoryPath;

		private IOSystemAttribute MyAttributes;

		private string MyName;

		private long MySize;

		private DateTime MyCreationTime;

		private DateTime MyLastAccessTime;

		private DateTime MyLastWriteTime;

		public IOSystemAttribute Attributes
		{
			get
			{
				return MyAttributes;
			}
			set
			{
				MyAttributes = value;
			}
		}

		public bool IsReadOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				// Every Is* property tests a single flag, so several can be true for the same
				// entry.
				bool result = MyAttributes.HasFlag(IOSystemAttribute.ReadOnly);
				return result;
			}
		}

		public bool IsHidden
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Hidden);
				return result;
			}
		}

		public bool IsSystem
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.System);
				return result;
			}
		}

		public bool IsDirectory
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Directory);
				return result;
			}
		}

		public bool IsArchive
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Archive);
				return result;
			}
		}

		public bool IsDevice
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Device);
				return result;
			}
		}

		public bool IsNormal
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Normal);
				return result;
			}
		}

		public bool IsTemporary
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Temporary);
				return result;
			}
		}

		public bool IsSparseFile
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.SparseFile);
				return result;
			}
		}

		public bool IsReparsePoint
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.ReparsePoint);
				return result;
			}
		}

		public bool IsCompressed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Compressed);
				return result;
			}
		}

		public bool IsOffline
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Offline);
				return result;
			}
		}

		public bool IsNotContentIndexed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.NotContentIndexed);
				return result;
			}
		}

		public bool IsEncrypted
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Encrypted);
				return result;
			}
		}

		public bool IsVirtual
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				bool result = MyAttributes.HasFlag(IOSystemAttribute.Virtual);
				return result;
			}
		}

		public string Name
		{
			get
			{
				return MyName;
			}
			set
			{
				MyName = value;
			}
		}

		public string Path
		{
			get
			{
				// Path is plain concatenation, so a directory path that was null or empty gives
				// just the name.
				string name = MyName;
				return MyDirectoryPath + name;
			}
		}

		public long Size
		{
			get
			{
				return MySize;
			}
			set
			{
				MySize = value;
			}
		}

		public DateTime CreationTime
		{
			get
			{
				return MyCreationTime;
			}
			set
			{
				MyCreationTime = value;
			}
		}

		public DateTime LastAccessTime
		{
			get
			{
				return MyLastAccessTime;
			}
			set
			{
				MyLastAccessTime = value;
			}
		}

		public DateTime LastWriteTime
		{
			get
			{
				return MyLastWriteTime;
			}
			set
			{
				MyLastWriteTime = value;
			}
		}

		/// <summary>
		/// UseTime is only stored here; the shown code never reads it.
		/// </summary>
		public IOFind([MarshalAs(UnmanagedType.U1)] bool UseTime, string DirectoryPath)
		{
			MyUseTime = UseTime;
			// A null or empty directory is left null, which makes Path return the bare name.
			if (DirectoryPath != null && !(DirectoryPath == string.Empty))
			{
				// A trailing backslash is added once so that Path can append the name directly;
				// "C:\\Temp" becomes "C:\\Temp\\".
				if (!DirectoryPath.EndsWith("\\"))
				{
					DirectoryPath = DirectoryPath + "\\";
				}
				MyDirectoryPath = DirectoryPath;
			}
		}

		private unsafe void ReleaseOnFinalize()
		{
			// The handle is cleared after FindClose so that a second Release or Dispose skips the
			// close.
			if (MyHandle != null)
			{
				NativeMethods.FindClose(MyHandle);
				MyHandle = null;
			}
			MyDirectoryPath = null;
		}

		public unsafe void Release()
		{
			if (MyHandle != null)
			{
				NativeMethods.FindClose(MyHandle);
				MyHandle = null;
			}
			MyDirectoryPath = null;
		}

		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool t)
		{
			// Both branches close the handle and drop the directory, so Dispose(false) behaves the
			// same as Dispose(true).
			if (t)
			{
				if (MyHandle != null)
				{
					NativeMethods.FindClose(MyHandle);
					MyHandle = null;
				}
				MyDirectoryPath = null;
			}
			else
			{
				ReleaseOnFinalize();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
