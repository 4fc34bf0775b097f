using System;

using System.Security;
using System.Windows.Forms;

using System.Data.Common ;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Microsoft.Win32;

namespace IOSystem
{
	#region 系统默认

	/// <summary>
	/// Version codes run in release order from 0x1 to 0x10, so a caller can compare two values to
	/// tell older from newer. WinLower and WinHigher cover everything outside the named range, and
	/// Nothing (0) means no version was found. The backing type is byte, so every code must stay at
	/// or below 0xFF.
	/// </summary>
	public enum IOVersionWindow : byte
	{
		Nothing = 0x0,
			/// <summary>
			/// 下级Window
			/// </summary>
			WinLower = 0x1,
			/// <summary>
			/// Window 2000
			/// </summary>
			Win2000 = 0x2,
			/// <summary>
			/// Window XP
			/// </summary>
			WinXP = 0x3,
			/// <summary>
			/// Window Server 2003
			/// </summary>
			WinServer2003 = 0x4,
			/// <summary>
			/// Window Server Home
			/// </summary>
			WinServerHome = 0x5,
			/// <summary>
			/// Window Server 2003 R2
			/// </summary>
			WinServer2003R2 = 0x6,
			/// <summary>
			/// Window Server 2008
			/// </summary>
			WinServer2008 = 0x7,
			/// <summary>
			/// Window Server 2008 R2
			/// </summary>
			WinServer2008R2 = 0x8,
			/// <summary>
			/// Window Vista
			/// </summary>
			WinVista = 0x9,
			/// <summary>
			/// Window 7
			/// </summary>
			Win7 = 0xA,
			/// <summary>
			/// Window 8
			/// </summary>
			Win8 = 0xB,
			/// <summary>
			/// Window Server 2012
			/// </summary>
			WinServer2012 = 0xC,
			/// <summary>
			/// Window Server 2012 R2
			/// </summary>
			WinServer2012R2 = 0xD,
			/// <summary>
			/// Window 10
			/// </summary>
			Win10 = 0xE,
			/// <summary>
			/// Window Server 2016
			/// </summary>
			WinServer2016 = 0xF,
			/// <summary>
			/// 更高的版本
			/// </summary>
			WinHigher = 0x10
	}

	#endregion

	#region 异常类型

	/// <summary>
	/// The values are not in declaration order, so only the number identifies a kind, never its
	/// position in the list. Nothing (0) means no error and Unknown (1) covers any failure that has
	/// no code of its own. A new kind needs an unused value no higher than 0xFF.
	/// </summary>
	public enum IOSystemErrorType : byte
	{
		Nothing = 0x0,
			Unknown = 0x1,
			NoRecycle = 0xC,
			NoMemory = 0xB, 
			NoWriteable = 0xA,
			NoComplete = 0x9,
			NoDelete = 0x8,
			NoMove = 0x7,
			NoCombine = 0x6,
			NoOverride = 0x5,
			NoOpen = 0x4,
			NoCreated = 0x3,
			NoExists = 0x2
	}

	#endregion

	#region 查询类型

	/// <summary>
	/// Tells a file callback whether the current step reads, writes or does both.
	/// </summary>
	public enum IOSystemWorking : byte
	{
		Read = 0x0,
			Write = 0x1,
			ReadWrite = 0x2
	} ;

	#endregion

	#region 计算类型

	/// <summary>
	/// Chooses which of a file's three timestamps an operation uses.
	/// </summary>
	public enum IOSystemTimeType : byte
	{
		Creation = 0x0,
			LastAcress = 0x1,
			LastWrite = 0x2
	} 

	#endregion

	#region 设备数量类型

	/// <summary>
	/// These values follow the Windows device-change (DBT_) event codes, so a raw event number can
	/// be cast straight to this type. Changing a value would break that cast. Nothing (0) and
	/// UserDefinded (0xFFFF) are local markers, not system codes.
	/// </summary>
	public enum IODeviceChangeType:int
	{
		Nothing = 0
			/// <summary>
			/// 表示Device节点上配置的改变。另一个从专店发送的消息表示DBT_CONFIG_CHANGED
			/// </summary>
			,
			DevNodesChanged = 0x7                      
			,
			QueryChangedConfig = 0x17                   
			,
			ConfigChanged = 0x18                        
			,
			ConfigChangeCanceled = 0x19                 
			,
			/// <summary>
			/// Values from here to CustomEvent are raised for one device at a time. The lower
			/// values above describe changes to the whole configuration.
			/// </summary>
			DeviceArrival = 0x8000                      
			,
			DeviceQueryRemove = 0x8001                  
			,
			DeviceQueryRemoveFailed = 0x8002            
			/// <summary>
			/// 表示指定设备的一个请愿或紧急的请求被放路
			/// </summary>
			,
			DeviceRemovePending = 0x8003                
			/// <summary>
			/// 表示指定设备一个请愿或紧急的请求被允许，而且现在指定的设备
			/// 已经不存在于系统中
			/// </summary>
			,
			DeviceRemoveComplete = 0x8004               
			/// <summary>
			/// 指定一个设备类型的事件，消息中被填充的请查找结构DEV_BROADCAST_HDR
			/// </summary>
			,
			DeviceTypeSpecific = 0x8005                 
			,
			CustomEvent = 0x8006                        
			,
			UserDefinded = 0xFFFF                       
	}

	#endregion

	#region 系统磁盘类型

	/// <summary>
	/// The numbers 0 through 6 follow the drive types the Windows API reports, so a raw result maps
	/// directly onto this enum. Keep the order and values unchanged.
	/// </summary>
	public enum IOSystemVolumeType : byte
	{
		/// <summary>
		/// 磁盘类型未知
		/// </summary>
		Unknown = 0x00,
			/// <summary>
			/// 磁盘没有根目录
			/// </summary>
			NoRootDirectory = 0x01,
			/// <summary>
			/// 可移动磁盘；这种驱动器有一个可以拆卸的介质。比如软盘|U盘|相机内存
			/// </summary>
			Removable = 0x02,
			/// <summary>
			/// 固定磁盘；这种驱动器不能拆下来，如硬盘
			/// </summary>
			Fixed = 0x03,
			/// <summary>
			/// 网络驱动器；网络上的远程驱动器映射到本机
			/// </summary>
			Network = 0x04,
			/// <summary>
			/// CD-ROM驱动器；这种驱动器是CD以及DVD ROM驱动器
			/// </summary>
			CDRom = 0x05,
			/// <summary>
			/// 虚拟ram磁盘；这种驱动器是一个临时驱动器
			/// </summary>
			Ram = 0x06
	}

	/// <summary>
	/// Callbacks around a directory or file operation. Each Before call is followed by either its
	/// After call or its Error call. IOMessageFileWorking reports whether the current step reads or
	/// writes.
	/// </summary>
	public interface IIOSystemMessage
	{
		void IOMessageDirectoryBefore();

		void IOMessageDirectoryAfter();

		void IOMessageDirectoryError(IOSystemError Error);

		void IOMessageFileBefore();

		void IOMessageFileWorking(IOSystemWorking Type);

		void IOMessageFileAfter();

		void IOMessageFileError(IOSystemError Error);
	}

	/// <summary>
	/// IOWatcherMessageChanged receives an untyped object, so the handler has to check its type
	/// before using it.
	/// </summary>
	public interface IIOWatcherMessage
	{
		void IOWatcherMessageChanged(object Object);

		void IOWatcherMessageNotify(int Count);
	}

	#endregion

	#region 关机类型

	/// <summary>
	/// The values run from 0 to 4 and select how the session ends, from logging off to hibernating.
	/// </summary>
	public enum IOShutDownEnum : int
	{
		LogOff = 0x0,
			Shutdown = 0x1,
			Reboot = 0x2,
			PowerOff = 0x3,
			PowerHibernate = 0x4
	} ;

	#endregion

	#region 文件系统属性

	/// <summary>
	/// Each bit matches the Windows file-system feature flag of the same meaning, so the raw value
	/// returned for a volume can be cast here directly. The gap between 0x100 and 0x8000 follows
	/// those flags, and Nothing (0) means no features are reported.
	/// </summary>
	[Flags()]
		public enum IOSystemVolumeFlags : uint
	{
		Nothing = 0x0,
			CaseSensitiveSearch = 0x1,
			CasePreservedNames = 0x2,
			UnicodeOnDisk = 0x4,
			PersistentACLS = 0x8,
			FileCompression = 0x10,
			VolumeQuotas = 0x20,
			SupportsSparseFiles = 0x40,
			SupportsRepasePoints = 0x80,
			SupportsRemoteStorage = 0x100,
			VolumeIsCompressed = 0x8000,
			SupportsObjectIDS = 0x10000,
			SupportsEncryption = 0x20000,
			NamedStreams = 0x40000,
			ReadOnlyVolume = 0x80000,
			SequentialWriteOnce = 0x100000,
			SupportsTransactions = 0x200000,
			SupportsHardLinks = 0x400000,
			SupportsExtendedAttributes = 0x800000,
			SupportsOpenByFileID = 0x1000000,
			SupportsUSNJournal = 0x2000000
			//*** CaseSensitiveSearch 如果设置文件系统支持区分大小写的文件名 ***//
			//*** CasePreservedNames 如果设置文件系统支持持久化文件名 ***//
			//**** UnicodeOnDisk 如果设置文件系统支持unicode ***//
			//*** PersistentACLS 如果设置了文件系统保存的ACL权限（这里的ACL指的是windows中的文件访问权限） ***//
			//*** FileCompression 如果设置文件系统支持文件压缩 ***//
			//*** VolumeQuotas 如果设置文件系统支持磁盘配额 ***//
			//*** SupportsSparseFiles 如果文件系统支持稀疏文件 ***//
			//*** SupportsRepasePoints 如果文件系统支持重设点 ***//
			//*** SupportsRemoteStorage 如果文件系统支持远程存储 ***//
			//*** VolumeIsCompressed 如果卷被压缩***//
			//*** SupportsObjectIDS 如果文件系统支持对象标识 ***//
			//*** SupportsEncryption 如果文件系统支持加密 ***//
			//*** NamedStreams 如果文件系统支持命令的数据流 ***//
			//*** ReadOnlyVolume 如果卷是只读的 ***//
			//*** SequentialWriteOnce 如果卷仅支持连续一次写 ***//
			//*** SupportsTransactions 如果文件系统支持事务处理 ***//
			//*** SupportsHardLinks 如果文件系统支持连接文件 ***//
			//*** SupportsExtendedAttributes 如果文件系统支持扩展属性 ***//
			//*** SupportsOpenByFileID 如果文件系统支持通过文件ID打开文件 ***//
			//*** SupportsUSNJournal 如果文件系统支持USN记账 ***//
	}

	#endregion

	#region 拖拽文件格式

	/// <summary>
	/// Release frees whatever Handle points to, so Handle must not be used after Release is called.
	/// Tag belongs to the caller and is only carried along with the handle.
	/// </summary>
	public interface IIODragHandle
	{
		nint Handle { get; }//*** 拖拽句柄 ***//
		IODragMediumType HandleType { get; }//*** 拖拽类型 ***//
		object Tag { get; set; }//*** 拖拽用户参数 ***//

		void Release();
	}

	/// <summary>
	/// Bit flags that can be combined, for example left button with Control is 0x1 | 0x8 = 0x9.
	/// </summary>
	[Flags()]
		public enum IODragDropKey : uint
	{
		MouseButtonLeft = 0x1,//*** 鼠标 左键 ***//
		MouseButtonRight = 0x2,//*** 鼠标 右键 ***//
		KeyboardShift = 0x4,//*** 键盘 Shift 键 ***//
		KeyboardControl = 0x8,//*** 键盘 Control 键 ***//
		MouseButtonMiddle = 0x10//*** 鼠标 中间 ***//
	}

	#endregion

	#region 映像ID

	public enum IOResourceVersionDriver : uint
	{
		Unknown = 0x0
	}

	#endregion

	#region 快捷方式

	/// <summary>
	/// Values 1, 3 and 7 match the Windows show-window commands a shortcut can store. Nothing (0)
	/// means no command is set.
	/// </summary>
	public enum IOLinkShowCmd : int
	{
		Nothing = 0,
			/// <summary>
			/// 激活并显示一个窗口。如果窗口正被最小化或最大化，系统将它恢复到原来的尺寸和位置
			/// 在第一次显示窗口时，应用程序应该指定此值
			/// </summary>
			Normal = 1,
			/// <summary>
			/// 激活窗口并将其最大化显示
			/// </summary>
			Maximized = 3,
			/// <summary>
			/// 窗口最小化显示，且未激活
			/// </summary>
			NoActive = 7
	}

	#endregion
}
