/*
 * Holds the data of one directory entry: its attributes, name, size and three times. It also holds
 * the directory path that the name belongs to, and a find handle that Release, Dispose and
 * ReleaseOnFinalize close with FindClose. The values come in through the public setters. Each Is
 * property tests one attribute flag, and Path joins the stored directory with Name. Release drops
 * both the handle and the directory path, so afterwards Path returns only Name.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace IOSystem
{
	public class IOFind : IDisposable
	{
		private unsafe void* MyHandle;

		private bool MyUseTime;

		private string MyDirectoryPath;

		/// <summary>
		/// A set of IOSystemAttribute flags; each Is property below tests one of them.
		/// </summary>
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
				// HasFlag is true only when every bit of the given flag is set in MyAttributes.
				return MyAttributes.HasFlag(IOSystemAttribute.ReadOnly);
			}
		}

		public bool IsHidden
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Hidden);
			}
		}

		public bool IsSystem
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.System);
			}
		}

		public bool IsDirectory
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Directory);
			}
		}

		public bool IsArchive
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Archive);
			}
		}

		public bool IsDevice
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Device);
			}
		}

		public bool IsNormal
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Normal);
			}
		}

		public bool IsTemporary
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Temporary);
			}
		}

		public bool IsSparseFile
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.SparseFile);
			}
		}

		public bool IsReparsePoint
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.ReparsePoint);
			}
		}

		public bool IsCompressed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Compressed);
			}
		}

		public bool IsOffline
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Offline);
			}
		}

		public bool IsNotContentIndexed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.NotContentIndexed);
			}
		}

		public bool IsEncrypted
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Encrypted);
			}
		}

		public bool IsVirtual
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MyAttributes.HasFlag(IOSystemAttribute.Virtual);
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

		/// <summary>
		/// The stored directory already ends in a backslash, so this is a plain join; for example,
		/// C:\Data and a.txt give C:\Data\a.txt. If no directory was given, or after Release, the
		/// null directory adds nothing and the result is Name alone.
		/// </summary>
		public string Path
		{
			get
			{
				return MyDirectoryPath + MyName;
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

		/// <summary>
		/// The three times are stored exactly as given; no conversion happens here.
		/// </summary>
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
		/// UseTime is only stored here; nothing reads it.
		/// </summary>
		public IOFind([MarshalAs(UnmanagedType.U1)] bool UseTime, string DirectoryPath)
		{
			MyUseTime = UseTime;
			// A null or empty path leaves MyDirectoryPath null. A trailing backslash is added only
			// when missing, so C:\Data and C:\Data\ store the same value.
			if (DirectoryPath != null && DirectoryPath != string.Empty)
			{
				if (!DirectoryPath.EndsWith("\\"))
				{
					DirectoryPath = DirectoryPath + "\\";
				}
				MyDirectoryPath = DirectoryPath;
			}
		}

		/// <summary>
		/// Does the same steps as Release and is reached through Dispose(false).
		/// </summary>
		private unsafe void ReleaseOnFinalize()
		{
			if (MyHandle != null)
			{
				NativeMethods.FindClose(MyHandle);
				MyHandle = null;
			}
			MyDirectoryPath = null;
		}

		/// <summary>
		/// A second call finds the handle already null and only clears the path again.
		/// </summary>
		public unsafe void Release()
		{
			if (MyHandle != null)
			{
				NativeMethods.FindClose(MyHandle);
				MyHandle = null;
			}
			MyDirectoryPath = null;
		}

		/// <summary>
		/// With disposing true, Release's steps are repeated inline; with false, the work goes
		/// through ReleaseOnFinalize. Both paths end with the handle closed and the path cleared.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		protected virtual unsafe void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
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
