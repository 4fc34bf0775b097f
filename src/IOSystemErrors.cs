/*
 * Collects small Windows helpers: an error record describing a failed file-system action, a
 * shutdown dispatcher, conversions between FILETIME values and DateTime, and a file entry record.
 * IOSystemEntry's native constructor reads a WIN32_FIND_DATAW and turns its three FILETIMEs into
 * DateTime through IOTime.FileToDateTimeInternal, whose static constructor supplies the 1601
 * reference ticks and the DateTime upper limit.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.IO;

namespace IOSystem
{
		public class IOSystemError
		{

				/// <summary>
				/// Reads the last error code at the moment of the call, so the answer only
				/// describes whatever native call ran just before it on the same thread.
				/// </summary>
				static public bool IsFullDisk { get { return NativeMethods.GetLastError() == 112; } }

				private bool MyIsDirectory;
				private IOSystemErrorType MyType;
				private IOSystemAction MyAction;
				private string MyName;
				private string MySource;
				private object MyDestination;
				private string MyMessage;

				public bool IsDirectory
				{
						get
						{
								return this.MyIsDirectory;
						}
						set
						{
								this.MyIsDirectory = value;
						}
				}

				public IOSystemErrorType Type
				{
						get
						{
								return this.MyType;
						}
						set
						{
								this.MyType = value;
						}
				}

				public IOSystemAction Action
				{
						get
						{
								return this.MyAction;
						}
						set
						{
								this.MyAction = value;
						}
				}

				public string Name
				{
						get
						{
								return this.MyName;
						}
						set
						{
								this.MyName = value;
						}
				}

				public string Source
				{
						get
						{
								return this.MySource;
						}
						set
						{
								this.MySource = value;
						}
				}

				public object Destination
				{
						get
						{
								return this.MyDestination;
						}
						set
						{
								this.MyDestination = value;
						}
				}

				public string Message
				{
						get
						{
								return this.MyMessage;
						}
						set
						{
								this.MyMessage = value;
						}
				}

				/// <summary>
				/// Stores all seven arguments unchanged, without checks.
				/// </summary>
				public IOSystemError(bool IsDirectory, IOSystemErrorType Type, IOSystemAction Action, String Name, String Source, Object Destination, string Message)
				{
						this.MyIsDirectory = IsDirectory;
						this.MyType = Type;
						this.MyAction = Action;
						this.MyName = Name;
						this.MySource = Source;
						this.MyDestination = Destination;
						this.MyMessage = Message;
				}

				/// <summary>
				/// Same as the seven-argument form but leaves Message null.
				/// </summary>
				public IOSystemError(bool IsDirectory, IOSystemErrorType Type, IOSystemAction Action, String Name, String Source, Object Destination)
				{
						this.MyIsDirectory = IsDirectory;
						this.MyType = Type;
						this.MyAction = Action;
						this.MyName = Name;
						this.MySource = Source;
						this.MyDestination = Destination;
				}

				/// <summary>
				/// Joins IsDirectory, Type and Action, then Name, Source and Destination only when
				/// they are non-null, each after a comma and space; Message is never included.
				/// </summary>
				public override String ToString()
				{
						String s = this.MyIsDirectory + ", " + this.MyType.ToString() + ", " + this.MyAction.ToString();


						if (this.MyName != null)
						{
								s = s + ", " + this.MyName;
						}
						if (this.MySource != null)
						{
								s = s + ", " + this.MySource;
						}
						if (this.MyDestination != null)
						{
								s = s + ", " + this.MyDestination.ToString();
						}
						return s;
				}


		}

		public class IOShutDown
		{
				/// <summary>
				/// Each enum value picks a flag for ExitWindowsEx, and any value not listed keeps f
				/// at 0, the same as LogOff. Hibernate instead goes through Windows Forms
				/// SetSuspendState and reports true without looking at that call's result.
				/// Otherwise true means ExitWindowsEx returned non-zero.
				/// </summary>
				static public bool Run(IOShutDownEnum value)
				{
						uint f = 0;
						switch (value)
						{
								case IOShutDownEnum.LogOff: f = 0; break;
								case IOShutDownEnum.Shutdown: f = 1; break;
								case IOShutDownEnum.Reboot: f = 2; break;
								case IOShutDownEnum.PowerOff: f = 8; break;
								case IOShutDownEnum.PowerHibernate:
										System.Windows.Forms.Application.SetSuspendState(System.Windows.Forms.PowerState.Hibernate, true, true);
										return true;

						}
						return (0) != NativeMethods.ExitWindowsEx(f, 262145);
				}
		};//class

		public class IOTime
		{
				/// <summary>
				/// Ticks of 1601-01-01, the FILETIME zero point, added to or subtracted from every
				/// conversion.
				/// </summary>
				private static UInt64 MyFileTimeRef;
				/// <summary>
				/// Ticks of DateTime.MaxValue; converted sums above it are clamped instead of
				/// passed to the DateTime constructor, which would throw.
				/// </summary>
				private static UInt64 MyDateTimeMax;
				private static DateTime MyFileDateTimeMin;
				private static Int32 LastRandomValue;

				/// <summary>
				/// FILETIME counts from 1601-01-01, so its ticks are the reference.
				/// </summary>
				static IOTime()
				{
						MyFileDateTimeMin = new DateTime(1601, 1, 1);
						MyFileTimeRef = (UInt64)MyFileDateTimeMin.Ticks;
						MyDateTimeMax = (UInt64)DateTime.MaxValue.Ticks;
				}

				static public UInt64 FileToDateTimeReference { get { return MyFileTimeRef; } }
				static public UInt64 DateTimeMax { get { return MyDateTimeMax; } }
				static public DateTime FileDateTimeMin { get { return MyFileDateTimeMin; } }
				/// <summary>
				/// Milliseconds from GetTickCount64, which counts since system start and so only
				/// suits measuring intervals.
				/// </summary>
				static public Int64 MilliTicks { get { return ((Int64)NativeMethods.GetTickCount64()); } }

				/// <summary>
				/// FILETIME and DateTime both count 100-nanosecond units, so the two halves are
				/// joined as High * 2^32 + Low and added to the 1601 reference. Example: High 0,
				/// Low 0 gives 1601-01-01; a sum past DateTime's range returns DateTime.MaxValue
				/// instead of throwing.
				/// </summary>
				static public DateTime FileToDateTime(UInt64 HighDateTime, UInt32 LowDateTime)
				{
						UInt64 ticks = MyFileTimeRef;
						ticks += HighDateTime * ((UInt64)4294967296);
						ticks += LowDateTime;

						if (ticks > MyDateTimeMax) return DateTime.MaxValue;

						return new DateTime((Int64)ticks);
				}


				/// <summary>
				/// Inverse of FileToDateTime: subtracts the 1601 reference from the ticks, and any
				/// date before 1601 returns 0 instead of wrapping below zero as an unsigned value.
				/// </summary>
				static public UInt64 DateToFileTime(DateTime DateTime)
				{
						UInt64 ticks = (UInt64)DateTime.Ticks;
						if (ticks < MyFileTimeRef) return 0;

						ticks -= MyFileTimeRef;

						return ticks;
				}

				/// <summary>
				/// A FILETIME holds the low 32 bits first and the high 32 bits after them. Reading
				/// the two halves avoids reinterpreting the whole struct as one 64-bit value.
				/// </summary>
				internal static unsafe DateTime FileToDateTimeInternal(_FILETIME* pFileTime)
				{
						UInt64 ticks = MyFileTimeRef;
						ticks += pFileTime->dwHighDateTime * ((UInt64)4294967296);
						ticks += pFileTime->dwLowDateTime;

						// Same clamp as FileToDateTime, so a FILETIME far in the future gives
						// DateTime.MaxValue.
						if (ticks > MyDateTimeMax) return DateTime.MaxValue;

						return new DateTime((Int64)ticks);
				}


		};

		/// <summary>
		/// Holds one file or directory's attributes, name, location, size and three times; each Is
		/// property is true when its flag bit is set in Attributes.
		/// </summary>
		public class IOSystemEntry
		{
				private IOSystemAttribute MyAttributes;
				private string MyName;
				private string MyDirectory;
				private string MyPath;
				private long MySize;
				private DateTime MyCreationTime;
				private DateTime MyLastAccessTime;
				private DateTime MyLastWriteTime;

				public bool IsReadOnly { get { return (this.MyAttributes & IOSystemAttribute.ReadOnly) == IOSystemAttribute.ReadOnly; } }
				public bool IsHidden { get { return (this.MyAttributes & IOSystemAttribute.Hidden) == IOSystemAttribute.Hidden; } }
				public bool IsSystem { get { return (this.MyAttributes & IOSystemAttribute.System) == IOSystemAttribute.System; } }
				public bool IsDirectory { get { return (this.MyAttributes & IOSystemAttribute.Directory) == IOSystemAttribute.Directory; } }
				public bool IsArchive { get { return (this.MyAttributes & IOSystemAttribute.Archive) == IOSystemAttribute.Archive; } }
				public bool IsDevice { get { return (this.MyAttributes & IOSystemAttribute.Device) == IOSystemAttribute.Device; } }
				public bool IsNormal { get { return (this.MyAttributes & IOSystemAttribute.Normal) == IOSystemAttribute.Normal; } }
				public bool IsTemporary { get { return (this.MyAttributes & IOSystemAttribute.Temporary) == IOSystemAttribute.Temporary; } }
				public bool IsSparseFile { get { return (this.MyAttributes & IOSystemAttribute.SparseFile) == IOSystemAttribute.SparseFile; } }
				public bool IsReparsePoint { get { return (this.MyAttributes & IOSystemAttribute.ReparsePoint) == IOSystemAttribute.ReparsePoint; } }
				public bool IsCompressed { get { return (this.MyAttributes & IOSystemAttribute.Compressed) == IOSystemAttribute.Compressed; } }
				public bool IsOffline { get { return (this.MyAttributes & IOSystemAttribute.Offline) == IOSystemAttribute.Offline; } }
				public bool IsNotContentIndexed { get { return (this.MyAttributes & IOSystemAttribute.NotContentIndexed) == IOSystemAttribute.NotContentIndexed; } }
				public bool IsEncrypted { get { return (this.MyAttributes & IOSystemAttribute.Encrypted) == IOSystemAttribute.Encrypted; } }
				public bool IsVirtual { get { return (this.MyAttributes & IOSystemAttribute.Virtual) == IOSystemAttribute.Virtual; } }

				public IOSystemAttribute Attributes
				{
						get
						{
								return this.MyAttributes;
						}
						set
						{
								this.MyAttributes = value;
						}
				}

				public String Name
				{
						get
						{
								return this.MyName;
						}
						set
						{
								this.MyName = value;
						}
				}

				public String Directory
				{
						get
						{
								return this.MyDirectory;
						}
						set
						{
								this.MyDirectory = value;
						}
				}

				public String Path
				{
						get
						{
								return this.MyPath;
						}
						set
						{
								this.MyPath = value;
						}
				}

				public long Size
				{
						get
						{
								return this.MySize;
						}
						set
						{
								this.MySize = value;
						}
				}

				public DateTime CreationTime
				{
						get
						{
								return this.MyCreationTime;
						}
						set
						{
								this.MyCreationTime = value;
						}
				}

				public DateTime LastAccessTime
				{
						get
						{
								return this.MyLastAccessTime;
						}
						set
						{
								this.MyLastAccessTime = value;
						}
				}

				public DateTime LastWriteTime
				{
						get
						{
								return this.MyLastWriteTime;
						}
						set
						{
								this.MyLastWriteTime = value;
						}
				}

				public IOSystemEntry(IOSystemAttribute Attributes, String Name, long Size, String Directory, DateTime CreationTime, DateTime LastAccessTime, DateTime LastWriteTime)
				{
						this.MyAttributes = Attributes;
						this.MyName = Name;
						this.MySize = Size;
						this.MyDirectory = Directory;
						this.MyCreationTime = CreationTime;
						this.MyLastAccessTime = LastAccessTime;
						this.MyLastWriteTime = LastWriteTime;
						// Directory is joined to Name as is, with nothing between them, so it must
						// already end in a separator: C:\data\ and a.txt give C:\data\a.txt. If
						// either is null, Path stays null.
						if (Directory != null && Name != null)
						{
								this.MyPath = Directory + Name;
						}
				}

				/// <summary>
				/// Reads the attributes, the three FILETIMEs and the two size words straight from the
				/// WIN32_FIND_DATAW. If Name or Directory is null, or Data is null, the times, size and
				/// attributes keep their defaults.
				/// </summary>
				internal unsafe IOSystemEntry(string Name, string Directory, _WIN32_FIND_DATAW* Data)
				{
						this.MyName = Name;
						this.MyDirectory = Directory;

						if (Directory == null || Name == null)
								return;

						this.MyPath = Directory + Name;

						if (Data == null)
								return;

						// Each FILETIME goes through the same conversion, so a value past
						// DateTime's range becomes DateTime.MaxValue rather than failing.
						this.MyCreationTime = IOTime.FileToDateTimeInternal(&Data->ftCreationTime);
						this.MyLastAccessTime = IOTime.FileToDateTimeInternal(&Data->ftLastAccessTime);
						this.MyLastWriteTime = IOTime.FileToDateTimeInternal(&Data->ftLastWriteTime);
						// The size is joined from two 32-bit words as High * 2^32 + Low: High 1,
						// Low 5 gives 4294967301.
						this.MySize = Data->nFileSizeHigh * ((long)4294967296) + Data->nFileSizeLow;
						this.MyAttributes = (IOSystemAttribute)Data->dwFileAttributes;
				}

				public override String ToString()
				{
						String separator = ", ";
						// Directory and Path are left out; the times use DateTime's default string
						// form.
						return this.MyName + separator + this.MySize + separator + this.MyAttributes.ToString() + separator + this.MyCreationTime + separator + this.MyLastAccessTime + separator + this.MyLastWriteTime;
				}
		};//class

}//namespace
