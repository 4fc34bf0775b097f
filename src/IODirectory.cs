/*
 * Wraps Win32 file calls to inspect and change directory trees. Each public walk (Find, Value,
 * Delete, Move, Copy, Shredder) checks its arguments and calls Message.Clear in StartMessage. It
 * then runs a matching *Message method, which lists one folder through ListEntry inside
 * WalkMessage and passes each entry to a file or folder handler. A folder handler calls the same
 * *Message method again when UseSubSystem is set, so the walk goes depth first. The
 * IOSystemMessage is the shared state: its Use flags pick which callbacks fire, its three break
 * flags are read after those callbacks, and its counters hold totals and progress.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.IO;

namespace IOSystem
{
    /// <summary>
    /// Directory Utilitys. directory tools
    /// </summary>
    public partial class IODirectory
    {
        #region Public variables

        /// <summary>
        /// Return, "true" for last "WinError" that was set to "Disk Full". Return "true" value after "Copy" or "Move" command.
        /// </summary>
        public static bool IsLastErrorDiskFull
        {
            // The result is marshalled as a one-byte boolean for native callers. The getter reads
            // the last error code kept for the calling thread, so it only describes the native
            // call made just before it on that thread, for example a failed write during a copy or
            // move.
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
            get
            {
                return NativeMethods.GetLastError() == 112; // ERROR_DISK_FULL. Disk is Full
            }
        }

        /// <summary>
        /// Colon char
        /// </summary>
        public static char VolumeSeparatorChar
        {
            // The separator values come from System.IO.Path when the type is initialised, not from
            // fixed characters. The public separator properties and the path string helpers below
            // all read the same private fields.
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
            get
            {
                return MyVolumeSeparatorChar;
            }
        }

        /// <summary>
        /// BackSlash char
        /// </summary>
        public static char DirectorySeparatorChar
        {
            [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U2)]
            get
            {
                return MyDirectorySeparatorChar;
            }
        }

        /// <summary>
        /// Colon string
        /// </summary>
        public static string VolumeSeparator
        {
            get
            {
                return MyVolumeSeparator;
            }
        }

        /// <summary>
        /// BackSlash string
        /// </summary>
        public static string DirectorySeparator
        {
            get
            {
                return MyDirectorySeparator;
            }
        }

        /// <summary>
        /// Return, A string of invalid characters
        /// </summary>
        public static string InvalidPath
        {
            // Returns the non-control invalid path characters with the directory separator
            // appended at the end, as built by the static constructor.
            get
            {
                return MyInvalidPath;
            }
        }

        /// <summary>
        /// Return, A string of invalid characters
        /// </summary>
        public static string InvalidPathWithSeparator
        {
            // Returns the same non-control invalid path characters as InvalidPath, but without the
            // directory separator appended.
            get
            {
                return MyInvalidPathWithSeparator;
            }
        }
        #endregion

        #region private propertys
        /// <summary>
        /// These four fields are filled once, when the class is first touched, and are not changed
        /// afterwards by any code here.
        /// </summary>
        private static char MyVolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;
        private static char MyDirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
        private static string MyVolumeSeparator = System.IO.Path.VolumeSeparatorChar.ToString();
        private static string MyDirectorySeparator = System.IO.Path.DirectorySeparatorChar.ToString();
        /// <summary>
        /// Both invalid-character strings stay null until the static constructor below assigns
        /// them.
        /// </summary>
        private static string MyInvalidPath;
        private static string MyInvalidPathWithSeparator;
        #endregion
        /// <summary>
        /// Runs once before the class is first used. It keeps every character from
        /// Path.GetInvalidPathChars that is not a control character. For example, if the array held
        /// '&lt;', '&gt;' and a tab, the kept text is "&lt;&gt;", MyInvalidPathWithSeparator
        /// becomes "&lt;&gt;" and MyInvalidPath becomes "&lt;&gt;\".
        /// </summary>
        static IODirectory()
        {
            string NewInvalidPath = string.Empty;
            char[] ChrArray = System.IO.Path.GetInvalidPathChars();
            int Index = 0;
            // Guards the do-while loop, which reads index 0 before its first test and would
            // otherwise fail on an empty array.
            if (0 < ChrArray.Length)
            {
                do
                {
                    char ChrValue = ChrArray[Index];
                    if (!char.IsControl(ChrValue))
                    {
                        NewInvalidPath += ChrValue;
                    }
                    Index += 1;
                } while (Index < ChrArray.Length);
            }
            // The plain string goes to the field read by InvalidPathWithSeparator; the next line
            // adds the separator for the field read by InvalidPath.
            MyInvalidPathWithSeparator = NewInvalidPath;
            MyInvalidPath = NewInvalidPath + System.IO.Path.DirectorySeparatorChar;
        }
        #region native messages
        #region private decode modules
        /// <summary>
        /// Handles one subfolder during Find. Any break flag set in DirectoryBefore skips both the
        /// descent and DirectoryAfter. When UseSubSystem is set, the folder's own entries are
        /// walked before DirectoryAfter, so the After callback sees a finished subtree. Only Break
        /// holds back DirectoryAfter. A BreakSubSystem raised deeper down has already been cleared
        /// by WalkMessage when control gets back here, so it does not block DirectoryAfter.
        /// </summary>
        private static unsafe void FindDirectory(string Name, string DirectoryPath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseDirectoryBefore)
            {
                Message.DirectoryBefore(Name, DirectoryPath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            if (Message.UseSubSystem)
            {
                IODirectory.FindMessage(Name, DirectoryPath, Message);
            }
            if ((!Message.Break))
            {
                if (Message.UseDirectoryAfter)
                {
                    Message.DirectoryAfter(Name, DirectoryPath, null, Data);
                }
            }
        }
        /// <summary>
        /// Reports one file to the receiver. Any break flag set in FileBefore skips FileAfter. No
        /// file operation happens between the two callbacks.
        /// </summary>
        private static unsafe void FindFile(string Name, string FilePath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseFileBefore)
            {
                Message.FileBefore(Name, FilePath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            if ((Message.UseFileAfter))
            {
                Message.FileAfter(Name, FilePath, null, Data);
            }
        }
        /// <summary>
        /// Counts one subfolder for Value, and only after DirectoryBefore has let it through.
        /// Because of this, ValueDirectoryCount leaves out vetoed folders and never includes the
        /// walked root itself. The recursive ValueMessage call then adds the folder's own files and
        /// subfolders to the same totals.
        /// </summary>
        private static unsafe void ValueDirectory(string Name, string DirectoryPath, _WIN32_FIND_DATAW* Data, long ClusterSize, IOSystemMessage Message)
        {
            if (Message.UseDirectoryBefore)
            {
                Message.DirectoryBefore(Name, DirectoryPath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            // The count goes up even when UseSubSystem is off. In that case the folder is counted
            // but its contents are not.
            Message.ValueDirectoryCount += 1;
            if (Message.UseSubSystem)
            {
                IODirectory.ValueMessage(Name, DirectoryPath, ClusterSize, Message);
            }
            if (!Message.Break)
            {
                if ((Message.UseDirectoryAfter))
                {
                    Message.DirectoryAfter(Name, DirectoryPath, null, Data);
                }
            }
        }
        private static unsafe void ValueFile(string Name, string DirectoryPath, _WIN32_FIND_DATAW* Data, long ClusterSize, IOSystemMessage Message)
        {
            if (Message.UseFileBefore)
            {
                Message.FileBefore(Name, DirectoryPath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            Message.ValueFileCount += 1;
            // Joins the two 32-bit halves of the size as high * 4294967296 (2^32) + low. The mask
            // keeps the high half non-negative. For example, high 1 and low 10 give 4294967306
            // bytes.
            Message.ValueFileSize += (Data->nFileSizeLow) + ((Data->nFileSizeHigh & 0xffffffffL) * 4294967296L);
            // A ClusterSize of zero or less skips the on-disk total, which also avoids dividing by
            // zero below.
            if (ClusterSize > 0)
            {
                // Rounds the size up to whole clusters by adding ClusterSize - 1 before the
                // integer division. With 4096-byte clusters, 5000 bytes gives (5000 + 4095) / 4096
                // = 2 clusters, so 8192 is added. An empty file adds 0, and a file of exactly 4096
                // bytes adds 4096.
                Message.ValueClusterSize += ((((Data->nFileSizeLow) + ((Data->nFileSizeHigh & 0xffffffffL) * 4294967296L))+ ClusterSize - 1) / ClusterSize) * ClusterSize;
            }
            if ((Message.UseFileAfter))
            {
                Message.FileAfter(Name, DirectoryPath, null, Data);
            }
        }
        /// <summary>
        /// Deletes one subfolder: DeleteMessage first empties it and then removes it. Without
        /// UseSubSystem nothing is deleted, yet DirectoryAfter still fires. The parent's later
        /// RemoveMessage then fails with NoDelete, because the parent still holds this folder.
        /// </summary>
        private static unsafe void DeleteDirectory(string Name, string DirectoryPath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseDirectoryBefore)
            {
                Message.DirectoryBefore(Name, DirectoryPath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            if (Message.UseSubSystem)
            {
                IODirectory.DeleteMessage(Name, DirectoryPath, Message);
            }
            if ((!Message.Break))
            {
                if (Message.UseDirectoryAfter)
                {
                    Message.DirectoryAfter(Name, DirectoryPath, null, Data);
                }
            }
        }
        /// <summary>
        /// Deletes one file between FileBefore and FileAfter. A failed delete leaves the file in
        /// place, so the removal of the enclosing folder will also fail later.
        /// </summary>
        private static unsafe void DeleteFile(string Name, string DirectoryPath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseFileBefore)
            {
                Message.FileBefore(Name, DirectoryPath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            // Here DirectoryPath holds the full item path that ListEntry built from the folder and
            // the entry name.
            if (!(IOFile.Delete(DirectoryPath)))
            {
                // After the error callback, Break or BreakSubSystem skip FileAfter. BreakWorking
                // alone does not skip it here.
                Message.FileError(IOSystemErrorType.NoDelete, IOSystemAction.Delete, Name, DirectoryPath, null, Data);
                if ((Message.Break || Message.BreakSubSystem))
                    return;
            }
            if ((Message.UseFileAfter))
            {
                Message.FileAfter(Name, DirectoryPath, null, Data);
            }
        }
        /// <summary>
        /// Moves one subfolder piece by piece rather than by rename. MoveMessage creates the target
        /// folder, moves each entry into it and then removes the emptied source. A veto in
        /// DirectoryBefore leaves the whole subfolder at its source, and the parent source folder
        /// then cannot be removed.
        /// </summary>
        private static unsafe void MoveDirectory(string Name, string SourceDirectoryPath, string DestDirectoryPath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseDirectoryBefore)
            {
                Message.DirectoryBefore(Name, SourceDirectoryPath, DestDirectoryPath, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            if (Message.UseSubSystem)
            {
                IODirectory.MoveMessage(Name, SourceDirectoryPath, DestDirectoryPath, Message);
            }
            if ((!Message.Break))
            {
                if ((Message.UseDirectoryAfter))
                {
                    Message.DirectoryAfter(Name, SourceDirectoryPath, DestDirectoryPath, Data);
                }
            }
        }
        /// <summary>
        /// Moves one file to DestFilePath. If the target exists and OverrideFile is off, NoOverride
        /// is reported and the source stays where it is. With OverrideFile on, the old target is
        /// deleted first. Errors are reported through FileError and do not return early, so
        /// FileAfter can still run after a failure.
        /// </summary>
        private static unsafe void MoveFileDirect(string Name, string SourceFilePath, string DestFilePath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseFileBefore)
            {
                Message.FileBefore(Name, SourceFilePath, DestFilePath, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            // Existence of the target decides between a plain move and a delete-then-move. The
            // check and the move are separate calls.
            if (IOFile.Exists(DestFilePath))
            {
                if ((!Message.OverrideFile))
                {
                    Message.FileError(IOSystemErrorType.NoOverride, IOSystemAction.Move, Name, SourceFilePath, DestFilePath, Data);
                }
                else
                {
                    // Delete To Dest File
                    if ((IOFile.Delete(DestFilePath)))
                    {
                        // Move
                        if (!(IOFile.Move(SourceFilePath, DestFilePath)))
                        {
                            Message.FileError(IOSystemErrorType.NoMove, IOSystemAction.Move, Name, SourceFilePath, DestFilePath, Data);
                        }
                    }
                    else
                    {
                        // The error names the destination as the item path and passes no second
                        // path, because the step that failed was deleting the existing target.
                        Message.FileError(IOSystemErrorType.NoDelete, IOSystemAction.Move, Name, DestFilePath, null, Data);
                    }
                }
            }
            else
            {
                // Move
                if ((!IOFile.Move(SourceFilePath, DestFilePath)))
                {
                    Message.FileError(IOSystemErrorType.NoMove, IOSystemAction.Move, Name, SourceFilePath, DestFilePath, Data);
                }
            }
            // Every break flag holds back FileAfter here, including a BreakWorking raised inside
            // an error callback.
            if ((Message.Break == false && Message.BreakSubSystem == false && Message.BreakWorking == false))
            {
                if (Message.UseFileAfter)
                {
                    Message.FileAfter(Name, SourceFilePath, DestFilePath, Data);
                }
            }
        }
        /// <summary>
        /// Copies one subfolder. CopyMessage creates the target folder and copies the entries into
        /// it. The source is never changed.
        /// </summary>
        private static unsafe void CopyDirectory(string Name, string SourceDirectoryPath, string DestDirectoryPath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseDirectoryBefore)
            {
                Message.DirectoryBefore(Name, SourceDirectoryPath, DestDirectoryPath, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            if (Message.UseSubSystem)
            {
                IODirectory.CopyMessage(Name, SourceDirectoryPath, DestDirectoryPath, Message);
            }
            if ((!Message.Break))
            {
                if ((Message.UseDirectoryAfter))
                {
                    Message.DirectoryAfter(Name, SourceDirectoryPath, DestDirectoryPath, Data);
                }
            }
        }
        /// <summary>
        /// Copies one file through CopyFileDirect between FileBefore and FileAfter. A break raised
        /// in the copy's progress or error callbacks holds back FileAfter.
        /// </summary>
        private static unsafe void CopyFile(string Name, string SourceFilePath, string DestFilePath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseFileBefore)
            {
                Message.FileBefore(Name, SourceFilePath, DestFilePath, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            // CopyFileDirect reports its own errors and progress; nothing is returned to check
            // here.
            CopyFileDirect(Name, SourceFilePath, DestFilePath, Data, Message);
            if ((Message.Break == false && Message.BreakSubSystem == false && Message.BreakWorking == false))
            {
                if ((Message.UseFileAfter))
                {
                    Message.FileAfter(Name, SourceFilePath, DestFilePath, Data);
                }
            }
        }
        /// <summary>
        /// Visits one subfolder so that its files get overwritten. The folder entry itself is not
        /// changed.
        /// </summary>
        private static unsafe void ShredderDirectory(string Name, string DirectoryPath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseDirectoryBefore)
            {
                Message.DirectoryBefore(Name, DirectoryPath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            if (Message.UseSubSystem)
            {
                IODirectory.ShredderMessage(Name, DirectoryPath, Message);
            }
            if ((!Message.Break))
            {
                if ((Message.UseDirectoryAfter))
                {
                    Message.DirectoryAfter(Name, DirectoryPath, null, Data);
                }
            }
        }
        /// <summary>
        /// Overwrites one file through ShredderFileDirect, with FileBefore able to veto it.
        /// </summary>
        private static unsafe void ShredderFile(string Name, string DirectoryPath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            if (Message.UseFileBefore)
            {
                Message.FileBefore(Name, DirectoryPath, null, Data);
                if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    return;
            }
            ShredderFileDirect(Name, DirectoryPath, Data, Message);
            // Only Break and BreakSubSystem hold back FileAfter. A BreakWorking that stopped the
            // overwrite part-way still lets FileAfter report the file.
            if ((Message.Break == false && Message.BreakSubSystem == false))
            {
                if ((Message.UseFileAfter))
                {
                    Message.FileAfter(Name, DirectoryPath, null, Data);
                }
            }
        }
        /// <summary>
        /// Overwrites one file through IOShredder. The calls run in this order: OpenFile, Install
        /// with a pass count, RunNext while HasNext, then Close. Every early exit calls Release
        /// instead of Close. WorkSize is a running byte total for the whole walk. On every path it
        /// ends at its start value plus this file's size, so later files continue from a consistent
        /// figure.
        /// </summary>
        private static unsafe void ShredderFileDirect(string Name, string SourceFilePath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            IOShredder Shredde = new IOShredder();
            if (!Shredde.OpenFile(SourceFilePath))
            {
                Shredde.Release();
                // The file could not be opened, so its size comes from the find data rather than
                // from IOShredder.
                Message.WorkSize += (Data->nFileSizeLow) + ((Data->nFileSizeHigh & 0xffffffffL) * 4294967296L);
                Message.FileError(IOSystemErrorType.NoOpen, IOSystemAction.Shredder, Name, SourceFilePath, null, Data);
                return;
            }
            long FileSize = Shredde.Size;
            // CountSize is the progress total before this file. Later updates add Shredde.Position
            // to it.
            long CountSize = Message.WorkSize;
            // The pass count grows with file size. Up to 1000000 bytes gets 1 pass, below 10000000
            // gets 5, below 100000000 gets 20, and anything larger gets 50. For example, a
            // 50000000-byte file fails the under-10000000 test, passes the under-100000000 test
            // and gets 20 passes. Exactly 10000000 bytes also gets 20.
            int MyPassCount = 1;
            if (FileSize > 1000000)
            {
                if (FileSize < 10000000)
                {
                    MyPassCount = 5;
                }
                else if (FileSize < 100000000)
                {
                    MyPassCount = 20;
                }
                else
                {
                    MyPassCount = 50;
                }
            }
            // An empty file skips Install and goes straight to the HasNext check. A failed Install
            // reports NoComplete and counts the file as done.
            if ((Shredde.Size > 0 && !(Shredde.Install(MyPassCount, 2000000))))
            {
                Shredde.Release();
                Message.WorkSize += FileSize;
                Message.FileError(IOSystemErrorType.NoComplete, IOSystemAction.Shredder, Name, SourceFilePath, null, Data);
                return;
            }
            // The two loops differ only in the progress callback and the break checks. Without
            // UseFileWorking no break flag is read inside the loop, so the file is processed to
            // the end.
            if (Message.UseFileWorking)
            {
                if (Shredde.HasNext)
                {
                    do
                    {
                        if (!(Shredde.RunNext()))
                        {
                            Shredde.Release();
                            Message.WorkSize = CountSize + FileSize;
                            Message.FileError(IOSystemErrorType.NoComplete, IOSystemAction.Shredder, Name, SourceFilePath, null, Data);
                            return;
                        }
                        // The break check runs after RunNext, so the step just written stays in
                        // place. WorkSize then jumps to the file's end and no error is reported.
                        if (Message.Break || Message.BreakWorking || Message.BreakSubSystem)
                        {
                            Shredde.Release();
                            Message.WorkSize = CountSize + FileSize;
                            return;
                        }

                        // Progress is the overwrite position added to the total that existed
                        // before this file. FileWorking reads it from the message.
                        Message.WorkSize = Shredde.Position + CountSize;
                        Message.FileWorking(IOSystemWorking.Write, Name, SourceFilePath, null, Data);
                    } while (Shredde.HasNext);
                }
            }
            else
            {
                if (Shredde.HasNext)
                {
                    do
                    {
                        if (!(Shredde.RunNext()))
                        {
                            Shredde.Release();
                            Message.WorkSize = CountSize + FileSize;
                            Message.FileError(IOSystemErrorType.NoComplete, IOSystemAction.Shredder, Name, SourceFilePath, null, Data);
                            return;
                        }
                        // The progress figure is still updated in this loop, even though no
                        // callback reads it here.
                        Message.WorkSize = Shredde.Position + CountSize;
                    } while (Shredde.HasNext);
                }
            }
            // WorkSize is finalised before Close, so a failing Close still leaves the total at the
            // file's full size.
            Message.WorkSize = CountSize + FileSize;
            if (!Shredde.Close())
            {
                Message.FileError(IOSystemErrorType.NoComplete, IOSystemAction.Shredder, Name, SourceFilePath, null, Data);
            }
        }
        /// <summary>
        /// Copies a file in chunks, moving WorkSize as it goes; with UseFileWorking each chunk is
        /// reported as a read and a write, and the break flags are honoured between chunks.
        /// </summary>
        private static unsafe void CopyFileDirect(string Name, string SourceFilePath, string DestFilePath, _WIN32_FIND_DATAW* Data, IOSystemMessage Message)
        {
            // The size comes from the find data, as in ValueFile. It sets the final progress
            // figure even if the copy fails.
            long FileSize = (Data->nFileSizeLow) + ((Data->nFileSizeHigh & 0xffffffffL) * 4294967296L);
            long CountSize = Message.WorkSize;
            // Progress is moved to the file's end before any check. Every early return below
            // therefore leaves WorkSize where a full copy would have left it.
            Message.WorkSize = CountSize + FileSize;
            // An existing target stops the copy unless OverrideFile is set. When it is set,
            // CREATE_ALWAYS below truncates and rewrites the target.
            if (IOFile.Exists(DestFilePath) && !Message.OverrideFile)
            {
                Message.FileError(IOSystemErrorType.NoOverride, IOSystemAction.Copy, Name, SourceFilePath, DestFilePath, Data);
                return;
            }
            // Both names get the extended-length prefix and are copied to unmanaged UTF-16
            // buffers, which CreateFileW reads as character pointers.
            IntPtr FieldPtr1 = Marshal.StringToHGlobalUni(GetExtendedPath(SourceFilePath));
            IntPtr FieldPtr2 = Marshal.StringToHGlobalUni(GetExtendedPath(DestFilePath));
            // GENERIC_READ with FILE_SHARE_READ and OPEN_EXISTING; GENERIC_WRITE with CREATE_ALWAYS.
            void* Source = NativeMethods.CreateFileW((char*)FieldPtr1.ToPointer(), 0x80000000, 1, null, 3, 128, null);
            // The destination is opened only if the source opened. Otherwise Dest takes the
            // invalid source handle, so no target file is created for a source that cannot be
            // read.
            void* Dest = (nint)Source == -1 ? Source : NativeMethods.CreateFileW((char*)FieldPtr2.ToPointer(), 0x40000000, 0, null, 2, 128, null);
            // The name buffers are freed once CreateFileW has returned; the open handles do not
            // need them.
            Marshal.FreeHGlobal(FieldPtr1);
            Marshal.FreeHGlobal(FieldPtr2);
            // -1 is INVALID_HANDLE_VALUE, which CreateFileW returns on failure.
            if ((nint)Source == -1)
            {
                Message.FileError(IOSystemErrorType.NoOpen, IOSystemAction.Copy, Name, SourceFilePath, DestFilePath, Data);
                return;
            }
            if ((nint)Dest == -1)
            {
                // Only the source handle is open at this point, so it is the only one closed
                // before NoCreated is reported.
                NativeMethods.CloseHandle(Source);
                Message.FileError(IOSystemErrorType.NoCreated, IOSystemAction.Copy, Name, SourceFilePath, DestFilePath, Data);
                return;
            }
            // Data is copied through one 2000000-byte native buffer. A 5000000-byte file normally
            // takes reads of 2000000, 2000000 and 1000000 bytes, then a fourth read that returns 0
            // and ends the loop.
            uint BufferSize = 2000000;
            byte* pBuffer = (byte*)NativeMethods.malloc(BufferSize);
            // A failed malloc sets Error to NoMemory. The loop is then skipped, but both handles
            // are still closed and the error is reported below.
            IOSystemErrorType Error = pBuffer == null ? IOSystemErrorType.NoMemory : IOSystemErrorType.Nothing;
            long Position = 0;
            while (Error == IOSystemErrorType.Nothing)
            {
                uint Read, Written;
                // ReadFile returning 0 means failure. A successful read with Read equal to 0 means
                // end of file.
                if (NativeMethods.ReadFile(Source, pBuffer, BufferSize, &Read, null) == 0)
                {
                    Error = IOSystemErrorType.NoComplete;
                    break;
                }
                if (Read == 0)
                {
                    break;
                }
                if (Message.UseFileWorking)
                {
                    Message.FileWorking(IOSystemWorking.Read, Name, SourceFilePath, DestFilePath, Data);
                }
                // A short write is treated as a failure, the same as a zero return, since the
                // missing bytes would be absent from the copy.
                if (NativeMethods.WriteFile(Dest, pBuffer, Read, &Written, null) == 0 || Written != Read)
                {
                    Error = IOSystemErrorType.NoWriteable;
                    break;
                }
                Position += Read;
                if (Message.UseFileWorking)
                {
                    // WorkSize is updated per chunk only when a progress callback will read it.
                    // Otherwise it keeps the value set before the loop.
                    Message.WorkSize = CountSize + Position;
                    Message.FileWorking(IOSystemWorking.Write, Name, SourceFilePath, DestFilePath, Data);
                    // A break leaves the target holding the chunks written so far, and no error is
                    // reported for it.
                    if (Message.Break || Message.BreakSubSystem || Message.BreakWorking)
                    {
                        break;
                    }
                }
            }
            // Cleanup runs on every way out of the loop: first the buffer, then both handles.
            if (pBuffer != null)
            {
                NativeMethods.free(pBuffer);
            }
            NativeMethods.CloseHandle(Source);
            NativeMethods.CloseHandle(Dest);
            // Puts back the end-of-file total that the per-chunk updates may have replaced.
            Message.WorkSize = CountSize + FileSize;
            if (Error != IOSystemErrorType.Nothing)
            {
                Message.FileError(Error, IOSystemAction.Copy, Name, SourceFilePath, DestFilePath, Data);
            }
        }
        #endregion
        #region private walks
        /// <summary>
        /// Per-entry callback for ListEntry. It receives the entry name, the folder path joined
        /// with that name, and a pointer into the find buffer that FindNextFileW overwrites. The
        /// pointer is therefore valid only during the call. Returning false stops the listing.
        /// </summary>
        private unsafe delegate bool IOEntryStep(string ItemName, string ItemPath, _WIN32_FIND_DATAW* Data);

        /// <summary>
        /// Lists a folder and hands every entry but "." and ".." to Step until Step returns false.
        /// False when the folder cannot be listed.
        /// </summary>
        private static unsafe bool ListEntry(string DirectoryPath, IOEntryStep Step)
        {
            _WIN32_FIND_DATAW Data;
            // Appending "*" to the path lists everything in the folder. For example, "C:\A" is
            // searched as "\\?\C:\A\*".
            string Path = GetPathWithSeparator(DirectoryPath);
            IntPtr FieldPtr = Marshal.StringToHGlobalUni(GetExtendedPath(Path + "*"));
            void* Handle = NativeMethods.FindFirstFileW((char*)FieldPtr.ToPointer(), &Data);
            Marshal.FreeHGlobal(FieldPtr);
            // Any path that FindFirstFileW cannot list ends here, before Step is ever called.
            if ((nint)Handle == -1)
            {
                return false;
            }
            do
            {
                // The name is read out of the find data before FindNextFileW replaces it on the
                // next round.
                string ItemName = new string(Data.cFileName);
                if (ItemName != "." && ItemName != ".." && !Step(ItemName, Path + ItemName, &Data))
                {
                    break;
                }
            } while (NativeMethods.FindNextFileW(Handle, &Data) != 0);
            // The handle is closed whether the listing ran out or Step stopped it. Both cases
            // count as listed.
            NativeMethods.FindClose(Handle);
            return true;
        }

        /// <summary>
        /// One folder of a walk: BreakWorking is cleared before each entry; after it Break ends the
        /// walk and BreakSubSystem (then cleared) ends this folder. A folder that cannot be listed
        /// goes to DirectoryError.
        /// </summary>
        private static unsafe bool WalkMessage(string Name, string DirectoryPath, string DestDirectoryPath, IOSystemAction Action, IOSystemMessage Message, IOEntryStep Step)
        {
            // Each item handler runs inside this wrapper. The break flags it sets decide whether
            // ListEntry moves on to the next entry.
            bool Listed = ListEntry(DirectoryPath, (ItemName, ItemPath, Data) =>
            {
                // Clearing BreakWorking first limits it to one entry. A receiver can skip the rest
                // of one file's work without stopping its siblings.
                Message.BreakWorking = false;
                Step(ItemName, ItemPath, Data);
                if (Message.Break)
                {
                    return false;
                }
                // BreakSubSystem is read in the folder that owns the entry. A flag raised in a
                // subfolder's DirectoryBefore therefore ends the parent folder's listing, while
                // one raised during that subfolder's own walk is cleared there.
                if (Message.BreakSubSystem)
                {
                    Message.BreakSubSystem = false;
                    return false;
                }
                return true;
            });
            // Only a failed listing is reported here. Errors on single entries were already
            // reported by their handlers and do not change the result.
            if (!Listed)
            {
                Message.DirectoryError(IOSystemErrorType.NoOpen, Action, Name, DirectoryPath, DestDirectoryPath, null);
            }
            return Listed;
        }

        /// <summary>
        /// Prepares the target folder for Move and Copy. Either a newly created folder or one that
        /// already exists as a directory passes. Create makes only the last part of the path, so a
        /// target whose parent is missing fails with NoCreated.
        /// </summary>
        private static unsafe bool CreateMessage(string Name, string SourceDirectoryPath, string DestDirectoryPath, IOSystemAction Action, IOSystemMessage Message)
        {
            if (Create(DestDirectoryPath) || GetSystemType(DestDirectoryPath) == IOSystemType.Directory)
            {
                return true;
            }
            Message.DirectoryError(IOSystemErrorType.NoCreated, Action, Name, SourceDirectoryPath, DestDirectoryPath, null);
            return false;
        }

        /// <summary>
        /// Removes a listed folder once its entries are gone, unless Break was raised.
        /// </summary>
        private static unsafe bool RemoveMessage(string Name, string DirectoryPath, string DestDirectoryPath, IOSystemAction Action, IOSystemMessage Message)
        {
            // Break skips the removal but still returns true, leaving the partly processed folder
            // in place. Otherwise Remove calls RemoveDirectoryW, which fails on a folder that
            // still holds any entry, such as a file whose delete failed or was vetoed.
            if (Message.Break || Remove(DirectoryPath))
            {
                return true;
            }
            Message.DirectoryError(IOSystemErrorType.NoDelete, Action, Name, DirectoryPath, DestDirectoryPath, null);
            return false;
        }

        /// <summary>
        /// Walks one folder for Find. Entries with the directory attribute bit (0x10) go to
        /// FindDirectory, and all others go to FindFile.
        /// </summary>
        private static unsafe bool FindMessage(string Name, string DirectoryPath, IOSystemMessage Message)
        {
            return WalkMessage(Name, DirectoryPath, null, IOSystemAction.Find, Message, (ItemName, ItemPath, Data) =>
            {
                if ((Data->dwFileAttributes & 0x10) != 0) FindDirectory(ItemName, ItemPath, Data, Message);
                else FindFile(ItemName, ItemPath, Data, Message);
                return true;
            });
        }

        /// <summary>
        /// Walks one folder for Value. ClusterSize is passed unchanged to every level so the
        /// rounding is the same throughout the tree.
        /// </summary>
        private static unsafe bool ValueMessage(string Name, string DirectoryPath, long ClusterSize, IOSystemMessage Message)
        {
            return WalkMessage(Name, DirectoryPath, null, IOSystemAction.Value, Message, (ItemName, ItemPath, Data) =>
            {
                if ((Data->dwFileAttributes & 0x10) != 0) ValueDirectory(ItemName, ItemPath, Data, ClusterSize, Message);
                else ValueFile(ItemName, ItemPath, Data, ClusterSize, Message);
                return true;
            });
        }

        /// <summary>
        /// Empties the folder and then removes it. A folder that cannot be listed is not removed,
        /// and it is reported only once, by WalkMessage.
        /// </summary>
        private static unsafe bool DeleteMessage(string Name, string DirectoryPath, IOSystemMessage Message)
        {
            bool Listed = WalkMessage(Name, DirectoryPath, null, IOSystemAction.Delete, Message, (ItemName, ItemPath, Data) =>
            {
                if ((Data->dwFileAttributes & 0x10) != 0) DeleteDirectory(ItemName, ItemPath, Data, Message);
                else DeleteFile(ItemName, ItemPath, Data, Message);
                return true;
            });
            // The && keeps RemoveMessage from running when the listing failed.
            return Listed && RemoveMessage(Name, DirectoryPath, null, IOSystemAction.Delete, Message);
        }

        /// <summary>
        /// The order matters: the target folder is created first, the entries are then moved into
        /// it, and the source is removed last, once it is empty.
        /// </summary>
        private static unsafe bool MoveMessage(string Name, string SourceDirectoryPath, string DestDirectoryPath, IOSystemMessage Message)
        {
            if (!CreateMessage(Name, SourceDirectoryPath, DestDirectoryPath, IOSystemAction.Move, Message))
            {
                return false;
            }
            // DestPath ends with a separator, so each item's new path is DestPath plus its name.
            // For example, "D:\B" and "x.txt" give "D:\B\x.txt".
            string DestPath = GetPathWithSeparator(DestDirectoryPath);
            bool Listed = WalkMessage(Name, SourceDirectoryPath, DestDirectoryPath, IOSystemAction.Move, Message, (ItemName, ItemPath, Data) =>
            {
                if ((Data->dwFileAttributes & 0x10) != 0) MoveDirectory(ItemName, ItemPath, DestPath + ItemName, Data, Message);
                else MoveFileDirect(ItemName, ItemPath, DestPath + ItemName, Data, Message);
                return true;
            });
            return Listed && RemoveMessage(Name, SourceDirectoryPath, DestDirectoryPath, IOSystemAction.Move, Message);
        }

        /// <summary>
        /// Same steps as MoveMessage without the final removal, so the source tree stays as it was.
        /// </summary>
        private static unsafe bool CopyMessage(string Name, string SourceDirectoryPath, string DestDirectoryPath, IOSystemMessage Message)
        {
            if (!CreateMessage(Name, SourceDirectoryPath, DestDirectoryPath, IOSystemAction.Copy, Message))
            {
                return false;
            }
            string DestPath = GetPathWithSeparator(DestDirectoryPath);
            return WalkMessage(Name, SourceDirectoryPath, DestDirectoryPath, IOSystemAction.Copy, Message, (ItemName, ItemPath, Data) =>
            {
                if ((Data->dwFileAttributes & 0x10) != 0) CopyDirectory(ItemName, ItemPath, DestPath + ItemName, Data, Message);
                else CopyFile(ItemName, ItemPath, DestPath + ItemName, Data, Message);
                return true;
            });
        }

        /// <summary>
        /// Walks one folder for Shredder. Only files are overwritten; folders are only walked into.
        /// </summary>
        private static unsafe bool ShredderMessage(string Name, string DirectoryPath, IOSystemMessage Message)
        {
            return WalkMessage(Name, DirectoryPath, null, IOSystemAction.Shredder, Message, (ItemName, ItemPath, Data) =>
            {
                if ((Data->dwFileAttributes & 0x10) != 0) ShredderDirectory(ItemName, ItemPath, Data, Message);
                else ShredderFile(ItemName, ItemPath, Data, Message);
                return true;
            });
        }
        #endregion
        #region public walks
        /// <summary>
        /// Shared entry check. A null or empty start path, or a null message, returns false before
        /// anything runs. Otherwise Message.Clear is called once per public walk, before the first
        /// callback.
        /// </summary>
        private static bool StartMessage(string DirectoryPath, IOSystemMessage Message)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty || Message == null)
            {
                return false;
            }
            Message.Clear();
            return true;
        }

        /// <summary>
        /// Reports every folder and file of the tree to the message's receiver.
        /// </summary>
        /// <returns>False when the folder cannot be listed or Break ended the walk</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool Find(string DirectoryPath, IOSystemMessage Message)
        {
            // GetName supplies the root's name for error reports. The root folder itself gets no
            // Before or After callback; only its contents do. Errors on single files or subfolders
            // do not make the result false.
            return StartMessage(DirectoryPath, Message) && FindMessage(GetName(DirectoryPath), DirectoryPath, Message) && !Message.Break;
        }

        /// <summary>
        /// Counts folders, files and bytes into the message's Value totals; with a ClusterSize
        /// above 0 also the bytes the files take in whole clusters.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool Value(string DirectoryPath, long ClusterSize, IOSystemMessage Message)
        {
            // The root folder is not counted. Totals build up in the message from the state left
            // by Clear.
            return StartMessage(DirectoryPath, Message) && ValueMessage(GetName(DirectoryPath), DirectoryPath, ClusterSize, Message) && !Message.Break;
        }

        /// <summary>
        /// Deletes the folder with all its content.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool Delete(string DirectoryPath, IOSystemMessage Message)
        {
            // True only when the root was listed and emptied, and its removal succeeded without
            // Break.
            return StartMessage(DirectoryPath, Message) && DeleteMessage(GetName(DirectoryPath), DirectoryPath, Message) && !Message.Break;
        }

        /// <summary>
        /// Moves the folder with all its content; DestDirectoryPath is the folder's new path.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool Move(string SourceDirectoryPath, string DestDirectoryPath, IOSystemMessage Message)
        {
            // The target is checked before StartMessage, so an empty target returns false without
            // clearing the message.
            if (DestDirectoryPath == null || DestDirectoryPath == string.Empty)
            {
                return false;
            }
            return StartMessage(SourceDirectoryPath, Message) && MoveMessage(GetName(SourceDirectoryPath), SourceDirectoryPath, DestDirectoryPath, Message) && !Message.Break;
        }

        /// <summary>
        /// Copies the folder with all its content; DestDirectoryPath is the path of the copy.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool Copy(string SourceDirectoryPath, string DestDirectoryPath, IOSystemMessage Message)
        {
            if (DestDirectoryPath == null || DestDirectoryPath == string.Empty)
            {
                return false;
            }
            // As with Move, the target is checked before the message is cleared. Per-file copy
            // errors leave the result true.
            return StartMessage(SourceDirectoryPath, Message) && CopyMessage(GetName(SourceDirectoryPath), SourceDirectoryPath, DestDirectoryPath, Message) && !Message.Break;
        }

        /// <summary>
        /// Overwrites every file of the tree in place; names and sizes stay.
        /// </summary>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static bool Shredder(string DirectoryPath, IOSystemMessage Message)
        {
            // The result reflects only the root listing and Break. Files that failed to be
            // overwritten are reported through FileError.
            return StartMessage(DirectoryPath, Message) && ShredderMessage(GetName(DirectoryPath), DirectoryPath, Message) && !Message.Break;
        }

        /// <summary>
        /// The entries of a folder, null when it cannot be listed. With UseSubSystem each
        /// subfolder's entries come before the subfolder itself; times are read only with UseTime.
        /// </summary>
        public static unsafe IOSystemEntry[] FindEntry([MarshalAs(UnmanagedType.U1)] bool UseDirectory, [MarshalAs(UnmanagedType.U1)] bool UseFile, [MarshalAs(UnmanagedType.U1)] bool UseTime, [MarshalAs(UnmanagedType.U1)] bool UseSubSystem, string DirectoryPath)
        {
            // Null or empty paths return null, the same as a folder that cannot be listed.
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return null;
            }
            System.Collections.Generic.List<IOSystemEntry> MyEntry = new System.Collections.Generic.List<IOSystemEntry>();
            // Only the top folder's listing decides success. A subfolder that cannot be listed
            // simply adds no entries.
            if (!FindEntry(UseDirectory, UseFile, UseTime, UseSubSystem, DirectoryPath, MyEntry))
            {
                return null;
            }
            return MyEntry.ToArray();
        }

        private static unsafe bool FindEntry(bool UseDirectory, bool UseFile, bool UseTime, bool UseSubSystem, string DirectoryPath, System.Collections.Generic.List<IOSystemEntry> MyEntry)
        {
            // Directory is this folder's path with a separator. It is stored on each entry as the
            // folder that holds it.
            string Directory = GetPathWithSeparator(DirectoryPath);
            return ListEntry(DirectoryPath, (ItemName, ItemPath, Data) =>
            {
                bool IsDirectory = (Data->dwFileAttributes & 0x10) != 0;
                // Recursing before adding the folder puts a subfolder's contents ahead of the
                // subfolder itself. Remove(path, false) relies on this order to delete children
                // first. For C:\A holding B\c.txt, the list is c.txt, then B.
                if (IsDirectory && UseSubSystem)
                {
                    FindEntry(UseDirectory, UseFile, UseTime, UseSubSystem, ItemPath, MyEntry);
                }
                // Recursion above runs even when UseDirectory is false, so files deep in the tree
                // are still collected without their folders.
                if (IsDirectory ? UseDirectory : UseFile)
                {
                    // Without UseTime, the three time fields are left at default(DateTime) and
                    // only attributes, name and size are taken from the find data.
                    if (UseTime)
                    {
                        MyEntry.Add(new IOSystemEntry(ItemName, Directory, Data));
                    }
                    else
                    {
                        // The size is joined from its two halves as in ValueFile, e.g. high 1 and
                        // low 0 give 4294967296.
                        long Size = (Data->nFileSizeLow) + ((Data->nFileSizeHigh & 0xffffffffL) * 4294967296L);
                        MyEntry.Add(new IOSystemEntry((IOSystemAttribute)Data->dwFileAttributes, ItemName, Size, Directory, default(DateTime), default(DateTime), default(DateTime)));
                    }
                }
                return true;
            });
        }
        #endregion
        #endregion //Native Message

        #region string methods. Description path
        /// <summary>
        /// Extended path for the File Handlers
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>"\\?\C:\FolderName\SomeFile.ext"</returns>
        public static string GetExtendedPath(string DirectoryPath)
        {
            // The \\?\ prefix lets Win32 calls take paths longer than MAX_PATH. The check stops it
            // being added twice, so "C:\A" and "\\?\C:\A" both give "\\?\C:\A". DirectoryPath must
            // not be null.
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                return DirectoryPath;
            }
            return @"\\?\" + DirectoryPath;
        }
        /// <summary>
        /// Returns a string, the name of the file or directory of the specified path.
        /// </summary>
        /// <param name="DirectoryPath">Any string</param>
        /// <returns>Ex. "Folder" From "C:\Windows\Folder"</returns>
        public static string GetName(string DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return string.Empty;
            }
            // Trailing separators are trimmed first, so "C:\Windows\Folder\" gives "Folder". A
            // path left without any separator is returned whole; for example, "C:\" trims to "C:"
            // and gives "C:".
            DirectoryPath = DirectoryPath.TrimEnd(new char[] { MyDirectorySeparatorChar });
            int Index = DirectoryPath.LastIndexOf(MyDirectorySeparatorChar);
            if (Index == -1)
            {
                return DirectoryPath;
            }
            return DirectoryPath.Substring(Index + 1);
        }
        /// <summary>
        /// return the path with a separator at the end
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>Ex. "C:\Windows\Folder\" From "C:\Windows\Folder"</returns>
        public static string GetPathWithSeparator(string DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return string.Empty;
            }
            // A path that already ends in the separator is returned unchanged, so calling this
            // twice adds only one separator.
            if (DirectoryPath.EndsWith(MyDirectorySeparator))
            {
                return DirectoryPath;
            }
            return DirectoryPath + MyDirectorySeparator;
        }
        /// <summary>
        /// return parent path from string
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>Ex. "C:\Windows" From "C:\Windows\Folder"</returns>
        public static string GetDirectoryName(string DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return string.Empty;
            }
            // Index < 1 also rejects a separator in the first position. "\Dir" and "Dir" both give
            // an empty string, while "C:\Dir" gives "C:".
            DirectoryPath = DirectoryPath.TrimEnd(new char[] { MyDirectorySeparatorChar });
            int Index = DirectoryPath.LastIndexOf(MyDirectorySeparatorChar);
            if (Index < 1)
            {
                return string.Empty;
            }
            return DirectoryPath.Substring(0, Index);
        }
        /// <summary>
        /// Returns the path of the parent directory, including the end backslash path.
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>"C:\Windows\" From "C:\Windows\Folder". "C:\" From "C:\Dir"</returns>
        public static string GetDirectoryNameWithSeparator(string DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return string.Empty;
            }
            // Same trimming and test as GetDirectoryName, then one separator is added. "C:\Dir\"
            // gives "C:\", and "Dir" gives an empty string.
            DirectoryPath = DirectoryPath.TrimEnd(new char[] { MyDirectorySeparatorChar });
            int Index = DirectoryPath.LastIndexOf(MyDirectorySeparatorChar);
            if (Index < 1)
            {
                return string.Empty;
            }
            return DirectoryPath.Substring(0, Index) + MyDirectorySeparator;
        }
        /// <summary>
        /// Return Volume path directory. = "C:"
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>"C:" From "C:\Windows\Folder"</returns>
        public static string GetPathRoot(string DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return string.Empty;
            }
            // Takes everything up to and including the first volume separator. A path that starts
            // with it or lacks it gives an empty string. An extended path keeps its prefix:
            // "\\?\C:\A" gives "\\?\C:".
            int Index = DirectoryPath.IndexOf(MyVolumeSeparatorChar);
            if (Index < 1)
            {
                return string.Empty;
            }
            return DirectoryPath.Substring(0, Index + 1);
        }
        /// <summary>
        /// Return Volume path directory. = "C:" + "\"
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>"C:\" From "C:\Windows\Folder"</returns>
        public static string GetPathRootWithSeparator(string DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return string.Empty;
            }
            // Same as GetPathRoot with a separator added, e.g. "C:\Windows" gives "C:\". This form
            // is what GetSystemType compares against to detect a root.
            int Index = DirectoryPath.IndexOf(MyVolumeSeparatorChar);
            if (Index < 1)
            {
                return string.Empty;
            }
            return DirectoryPath.Substring(0, Index + 1) + MyDirectorySeparator;
        }
        #endregion

        #region Work with the data
        /// <summary>
        /// Return Value, minimum date and time of the possible filesystem.
        /// </summary>
        /// <returns>January 1 1601</returns>
        public static DateTime GetMinimumTime()
        {
            return (new DateTime(1601, 1, 1, 2, 0, 0)); 
        }
        #endregion

        #region Native Methods. Actions with the path

        /// <summary>
        /// Return n IOSystemType. Type of the objects specified for a given directory path.
        /// </summary>
        /// <param name="DirectoryPath">Path – description of directory or subdirectory.</param>
        /// <returns>IOSystemType, (Root, Directory,File,Nothing)</returns>
        public static unsafe IOSystemType GetSystemType(string DirectoryPath)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return IOSystemType.Nothing;
            }
            // Short inputs are treated as drive names. "D" becomes "D:\" and "D:" becomes "D:\",
            // so both can be recognised as a root below.
            if (DirectoryPath.Length < 3)
            {
                switch (DirectoryPath.Length)
                {
                    case 0:
                        {
                            return IOSystemType.Nothing;
                        }
                    case 1:
                        {
                            DirectoryPath = DirectoryPath + ":" + MyDirectorySeparatorChar;
                            break;
                        }
                    case 2:
                        {
                            DirectoryPath = DirectoryPath + MyDirectorySeparatorChar;
                            break;
                        }
                }
            }
            string FullName;
            // The prefix goes only into FullName. DirectoryPath stays unprefixed for the root
            // comparison further down.
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }

            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            // GetFileAttributesW returns INVALID_FILE_ATTRIBUTES (uint.MaxValue) when the
            // attributes cannot be read, and that maps to Nothing.
            uint Attribute = NativeMethods.GetFileAttributesW((char*)FieldPtr.ToPointer());
            Marshal.FreeHGlobal(FieldPtr);
            if (Attribute == uint.MaxValue)
            {
                return IOSystemType.Nothing;
            }
            if ((Attribute & 0x10) == 0x10)
            {
                // A root is decided by string comparison, not by the file system. Only a path
                // equal to its own volume root with a separator, like "C:\", counts; "C:\Windows"
                // is a Directory.
                if (GetPathRootWithSeparator(DirectoryPath) == DirectoryPath)
                {
                    return IOSystemType.Root;
                }
                else
                {
                    return IOSystemType.Directory;
                }
            }
            else
            {
                return IOSystemType.File;
            }
        }
        /// <summary>
        /// Create directory
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>True is create</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static unsafe bool Create(string DirectoryPath)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return false;
            }
            // A trailing backslash is added before the prefix. For example, "C:\New" is passed as
            // "\\?\C:\New\".
            if (!(DirectoryPath.EndsWith(@"\")))
            {
                DirectoryPath = DirectoryPath + @"\";
            }
            string FullName;
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }
            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            // CreateDirectoryW creates only the last part of the path and fails if it already
            // exists. CreateMessage therefore checks GetSystemType when this returns false.
            if (NativeMethods.CreateDirectoryW((char*)FieldPtr.ToPointer(), 0) != 0)
            {
                Marshal.FreeHGlobal(FieldPtr);
                return true;
            }
            Marshal.FreeHGlobal(FieldPtr);
            return false;
        }
        /// <summary>
        /// Move/Rename, directory from source to destination
        /// </summary>
        /// <param name="SourceDirectoryPath"></param>
        /// <param name="DestDirectoryPath"></param>
        /// <returns>True is move</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static unsafe bool Move(string SourceDirectoryPath, string DestDirectoryPath)
        {
            // Renames or relocates a folder in one MoveFileW call, unlike the Move overload with a
            // message, which moves entries one at a time. MoveFileW moves a directory only within
            // one volume.
            if (SourceDirectoryPath == null || SourceDirectoryPath == string.Empty)
            {
                return false;
            }
            if (DestDirectoryPath == null || DestDirectoryPath == string.Empty)
            {
                return false;
            }
            if (!(SourceDirectoryPath.EndsWith(@"\")))
            {
                SourceDirectoryPath = SourceDirectoryPath + @"\";
            }
            if (!(DestDirectoryPath.EndsWith(@"\")))
            {
                DestDirectoryPath = DestDirectoryPath + @"\";
            }
            // Both paths end with a backslash and carry the extended prefix. Each unmanaged buffer
            // is freed on both the success and the failure branch.
            IntPtr FieldPtr1 = Marshal.StringToHGlobalUni(GetExtendedPath(SourceDirectoryPath));
            IntPtr FieldPtr2 = Marshal.StringToHGlobalUni(GetExtendedPath(DestDirectoryPath));
            char* Dst = (char*)FieldPtr2.ToPointer();
            if (NativeMethods.MoveFileW((char*)FieldPtr1.ToPointer(), Dst) != 0)
            {
                Marshal.FreeHGlobal(FieldPtr1);
                Marshal.FreeHGlobal(FieldPtr2);
                return true;
            }
            Marshal.FreeHGlobal(FieldPtr1);
            Marshal.FreeHGlobal(FieldPtr2);
            return false;
        }
        /// <summary>
        /// Remove directory and optional content
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <param name="IsEmpty">Bool, remove with the content of all files and folders</param>
        /// <returns>True is remove</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static unsafe bool Remove(string DirectoryPath, [MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool IsEmpty)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return false;
            }
            // With IsEmpty false, the whole content is deleted first. FindEntry lists it depth
            // first, each subfolder after its contents, so every Remove call below meets a folder
            // that is already empty. For C:\A holding B\c.txt, the order is c.txt, B, then A
            // itself.
            if (!(IsEmpty))
            {
                IOSystemEntry[] MyEntry = IODirectory.FindEntry(true, true, false, true, DirectoryPath);
                bool RemoveError = false;
                // A listing that returns null is not treated as an error here; the final
                // RemoveDirectoryW decides the result.
                if (MyEntry != null)
                {
                    int Index = 0;
                    if (0 < MyEntry.Length)
                    {
                        do
                        {
                            IOSystemEntry CurEntry = MyEntry[Index];
                            if ((CurEntry.Attributes & IOSystemAttribute.Directory) == IOSystemAttribute.Directory)
                            {
                                if (Remove(CurEntry.Path) == false)
                                {
                                    RemoveError = true;
                                }
                            }
                            else
                            {
                                if (IOFile.Delete(CurEntry.Path) == false)
                                {
                                    RemoveError = true;
                                }
                            }
                            Index += 1;
                        } while (Index < MyEntry.Length);
                        // Any failed child stops the method before the folder itself is tried,
                        // because the folder would still hold that child.
                        if (RemoveError)
                        {
                            return false;
                        }
                    }
                }
            }
            // From here on, the steps are the same as in Remove(DirectoryPath).
            if (!(DirectoryPath.EndsWith(@"\")))
            {
                DirectoryPath = DirectoryPath + @"\";
            }
            string FullName;
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }
            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            // Normal (attribute)
            NativeMethods.SetFileAttributesW((char*)FieldPtr.ToPointer(), 128);
            // The attribute reset above is attempted and its result ignored, because
            // RemoveDirectoryW fails on a read-only folder. RemoveDirectoryW also fails on any
            // folder that still holds entries.
            if (NativeMethods.RemoveDirectoryW((char*)FieldPtr.ToPointer()) != 0)
            {
                Marshal.FreeHGlobal(FieldPtr);
                return true;
            }
            Marshal.FreeHGlobal(FieldPtr);
            return false;
        }
        /// <summary>
        /// Remove empty directory
        /// </summary>
        /// <param name="DirectoryPath"></param>
        /// <returns>True id remove</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static unsafe bool Remove(string DirectoryPath)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return false;
            }
            // This overload never deletes content. A folder with any entry left makes it return
            // false.
            if (!(DirectoryPath.EndsWith(@"\")))
            {
                DirectoryPath = DirectoryPath + @"\";
            }
            string FullName;
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }
            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            // FILE_ATTRIBUTE_NORMAL (128) is set before removal, as in the other overload. The
            // attributes stay changed even if the removal then fails.
            NativeMethods.SetFileAttributesW((char*)FieldPtr.ToPointer(), 128);
            if (NativeMethods.RemoveDirectoryW((char*)FieldPtr.ToPointer()) != 0)
            {
                Marshal.FreeHGlobal(FieldPtr);
                return true;
            }
            Marshal.FreeHGlobal(FieldPtr);
            return false;
        }
        /// <summary>
        /// Determines whether a directory exists.
        /// </summary>
        /// <param name="DirectoryPath">Directory path</param>
        /// <returns>True if exists</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static unsafe bool Exists(string DirectoryPath)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return false;
            }
            // The path is normalised the same way as in the other methods here before the single
            // attribute read.
            if (!(DirectoryPath.EndsWith(@"\")))
            {
                DirectoryPath = DirectoryPath + @"\";
            }
            string FullName;
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }
            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            uint Attribute = NativeMethods.GetFileAttributesW((char*)FieldPtr.ToPointer());
            Marshal.FreeHGlobal(FieldPtr);
            // Any readable attributes count as existing.
            bool Value = Attribute != uint.MaxValue;
            return Value;
        }
        /// <summary>
        /// Return File Attributes
        /// </summary>
        /// <param name="DirectoryPath">Directory path</param>
        /// <param name="Flags">File Attributes</param>
        /// <returns>True is not error</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static unsafe bool Attribute(string DirectoryPath, ref IOSystemAttribute Flags)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return false;
            }
            if (!(DirectoryPath.EndsWith(@"\")))
            {
                DirectoryPath = DirectoryPath + @"\";
            }
            string FullName;
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }
            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            uint Attribute = NativeMethods.GetFileAttributesW((char*)FieldPtr.ToPointer());
            Marshal.FreeHGlobal(FieldPtr);
            // On failure, Flags is set to Nothing, so the ref argument never keeps the caller's
            // old value.
            if (Attribute == uint.MaxValue)
            {
                Flags = IOSystemAttribute.Nothing;
                return false;
            }
            // The raw Win32 attribute bits are cast directly into IOSystemAttribute.
            Flags = (IOSystemAttribute)Attribute;
            return true;
        }
        /// <summary>
        /// Set File Attribute, system user data contained in a file or directory.
        /// </summary>
        /// <param name="DirectoryPath">Directory path</param>
        /// <param name="Flags">File Attributes</param>
        /// <returns>True is not error</returns>
        [return: MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
        public static unsafe bool SetAttribute(string DirectoryPath, IOSystemAttribute Flags)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return false;
            }

            if (!(DirectoryPath.EndsWith(@"\")))
            {
                DirectoryPath = DirectoryPath + @"\";
            }
            string FullName;
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }

            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            // Flags are passed through as raw bits. SetFileAttributesW returns nonzero on success.
            if (NativeMethods.SetFileAttributesW((char*)FieldPtr.ToPointer(), (uint)Flags) != 0)
            {
                Marshal.FreeHGlobal(FieldPtr);
                return true;
            }
            Marshal.FreeHGlobal(FieldPtr);
            return false;
        }
        /// <summary>
        /// Return Value, File Attributes
        /// </summary>
        /// <param name="DirectoryPath">Directory path</param>
        /// <returns>File Attributes</returns>
        public static unsafe IOSystemAttribute GetAttribute(string DirectoryPath)
        {
            if (DirectoryPath == null || DirectoryPath == string.Empty)
            {
                return IOSystemAttribute.Nothing;
            }
            if (!(DirectoryPath.EndsWith(@"\")))
            {
                DirectoryPath = DirectoryPath + @"\";
            }
            string FullName;
            if (DirectoryPath.StartsWith(@"\\?\"))
            {
                FullName = DirectoryPath;
            }
            else
            {
                FullName = @"\\?\" + DirectoryPath;
            }

            IntPtr FieldPtr = Marshal.StringToHGlobalUni(FullName);
            uint Attribute = NativeMethods.GetFileAttributesW((char*)FieldPtr.ToPointer());
            Marshal.FreeHGlobal(FieldPtr);
            uint AddRes;
            // A failed read gives 0 rather than uint.MaxValue, so a missing path never shows every
            // attribute bit as set.
            if (Attribute != uint.MaxValue)
            {
                AddRes = Attribute;
            }
            else
            {
                AddRes = 0U;
            }
            return (IOSystemAttribute)((int)AddRes);
        }
        #endregion
    }
}
