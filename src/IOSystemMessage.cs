using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
	/// <summary>
	/// Carries one walk of IODirectory: which steps are reported to the receiver, the break flags
	/// the receiver may raise from its callbacks, the running totals and the current item.
	/// </summary>
	public class IOSystemMessage
	{
		private IIOSystemMessage MyReceiver;

		private bool MyUseDirectoryBefore = true;
		private bool MyUseDirectoryAfter = true;
		private bool MyUseFileBefore = true;
		private bool MyUseFileWorking = true;
		private bool MyUseFileAfter = true;
		private bool MyUseSubSystem = true;
		private bool MyOverrideFile;

		private bool MyBreak;
		private bool MyBreakSubSystem;
		private bool MyBreakWorking;

		private long MyValueDirectoryCount;
		private long MyValueFileCount;
		private long MyValueFileSize;
		private long MyValueClusterSize;
		private long MyWorkSize;

		private string MyName;
		private string MySource;
		private string MyDestination;

		public bool UseDirectoryBefore { get { return MyUseDirectoryBefore; } set { MyUseDirectoryBefore = value; } }
		public bool UseDirectoryAfter { get { return MyUseDirectoryAfter; } set { MyUseDirectoryAfter = value; } }
		public bool UseFileBefore { get { return MyUseFileBefore; } set { MyUseFileBefore = value; } }
		public bool UseFileWorking { get { return MyUseFileWorking; } set { MyUseFileWorking = value; } }
		public bool UseFileAfter { get { return MyUseFileAfter; } set { MyUseFileAfter = value; } }
		/// <summary>
		/// Walks into subfolders.
		/// </summary>
		public bool UseSubSystem { get { return MyUseSubSystem; } set { MyUseSubSystem = value; } }
		/// <summary>
		/// Lets Move and Copy replace an existing destination file.
		/// </summary>
		public bool OverrideFile { get { return MyOverrideFile; } set { MyOverrideFile = value; } }

		/// <summary>
		/// Stops the whole walk.
		/// </summary>
		public bool Break { get { return MyBreak; } set { MyBreak = value; } }
		/// <summary>
		/// Skips the rest of the folder being listed.
		/// </summary>
		public bool BreakSubSystem { get { return MyBreakSubSystem; } set { MyBreakSubSystem = value; } }
		/// <summary>
		/// Stops the current item; cleared before the next one.
		/// </summary>
		public bool BreakWorking { get { return MyBreakWorking; } set { MyBreakWorking = value; } }

		public long ValueDirectoryCount { get { return MyValueDirectoryCount; } set { MyValueDirectoryCount = value; } }
		public long ValueFileCount { get { return MyValueFileCount; } set { MyValueFileCount = value; } }
		public long ValueFileSize { get { return MyValueFileSize; } set { MyValueFileSize = value; } }
		public long ValueClusterSize { get { return MyValueClusterSize; } set { MyValueClusterSize = value; } }
		/// <summary>
		/// Bytes of the files worked on so far.
		/// </summary>
		public long WorkSize { get { return MyWorkSize; } set { MyWorkSize = value; } }

		public string Name { get { return MyName; } }
		public string Source { get { return MySource; } }
		public string Destination { get { return MyDestination; } }

		public IOSystemMessage(IIOSystemMessage Receiver)
		{
			MyReceiver = Receiver;
		}

		/// <summary>
		/// Clears the break flags and the totals before a walk starts.
		/// </summary>
		internal void Clear()
		{
			MyBreak = false;
			MyBreakSubSystem = false;
			MyBreakWorking = false;
			MyValueDirectoryCount = 0;
			MyValueFileCount = 0;
			MyValueFileSize = 0;
			MyValueClusterSize = 0;
			MyWorkSize = 0;
		}

		private void SetItem(string Name, string Source, string Destination)
		{
			MyName = Name;
			MySource = Source;
			MyDestination = Destination;
		}

		internal unsafe void DirectoryBefore(string Name, string Source, string Destination, _WIN32_FIND_DATAW* Data)
		{
			SetItem(Name, Source, Destination);
			MyReceiver.IOMessageDirectoryBefore();
		}

		internal unsafe void DirectoryAfter(string Name, string Source, string Destination, _WIN32_FIND_DATAW* Data)
		{
			SetItem(Name, Source, Destination);
			MyReceiver.IOMessageDirectoryAfter();
		}

		internal unsafe void FileBefore(string Name, string Source, string Destination, _WIN32_FIND_DATAW* Data)
		{
			SetItem(Name, Source, Destination);
			MyReceiver.IOMessageFileBefore();
		}

		internal unsafe void FileWorking(IOSystemWorking Type, string Name, string Source, string Destination, _WIN32_FIND_DATAW* Data)
		{
			SetItem(Name, Source, Destination);
			MyReceiver.IOMessageFileWorking(Type);
		}

		internal unsafe void FileAfter(string Name, string Source, string Destination, _WIN32_FIND_DATAW* Data)
		{
			SetItem(Name, Source, Destination);
			MyReceiver.IOMessageFileAfter();
		}

		internal unsafe void FileError(IOSystemErrorType Type, IOSystemAction Action, string Name, string Source, string Destination, _WIN32_FIND_DATAW* Data)
		{
			SetItem(Name, Source, Destination);
			MyReceiver.IOMessageFileError(new IOSystemError(false, Type, Action, Name, Source, Destination));
		}

		internal unsafe void DirectoryError(IOSystemErrorType Type, IOSystemAction Action, string Name, string Source, string Destination, _WIN32_FIND_DATAW* Data)
		{
			SetItem(Name, Source, Destination);
			MyReceiver.IOMessageDirectoryError(new IOSystemError(true, Type, Action, Name, Source, Destination));
		}
	}
}
