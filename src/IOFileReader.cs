/*
 * Reads values back from a binary file through the Win32 file API, keeping its own position, size
 * and error flag instead of querying the handle. OpenFile closes any earlier handle, resets the
 * state and leaves the error flag set until CreateFileW and the size query both succeed. Every
 * typed read goes through ReadData, which advances the position only after a complete read. Once
 * the error flag is set, it stays set, and later reads return null or zero until the next
 * OpenFile. ReadFont expects the record layout that IOFileWriter.WriteFont produces: a
 * length-prefixed name, a 4-byte size, then one byte each for style and unit.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace IOSystem
{
    public partial class IOFileReader : IDisposable
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint OPEN_EXISTING = 3;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        internal unsafe void* MyHandle;
        internal long MySize;
        internal long MyPosition;
        internal string MyPath;
        internal bool MyHasError;

        public unsafe bool HasOpen { get { return MyHandle != null; } }
        public bool HasError { get { return MyHasError; } }
        /// <summary>
        /// True when every byte has been consumed, for example at once after opening an empty file,
        /// where both values are 0.
        /// </summary>
        public bool EndOfFile { get { return (this.MyPosition == this.MySize ? true : false); } }
        public long Position { get { return MyPosition; } }
        public long Size { get { return MySize; } }
        public string Path { get { return MyPath; } }
        
        public IOFileReader()
        {

        }
        private unsafe void ReleaseHandle()
        {
            // Closing and then nulling the handle makes repeated calls do nothing.
            if (MyHandle != null)
            {
                NativeMethods.CloseHandle(MyHandle);
                MyHandle = null;
            }
        }
        private unsafe void ReleaseHandleOnFinalize()
        {
            if (MyHandle != null)
            {
                NativeMethods.CloseHandle(MyHandle);
                MyHandle = null;
            }
        }

        public unsafe bool OpenFile(string FilePath)
        {
            void* fh;

            if (MyHandle != null)
            {
                NativeMethods.CloseHandle(MyHandle);
                MyHandle = null;
            }

            MyPath = FilePath;
            MyPosition = 0;
            MySize = 0;
            // Starts as failed so that every early return below leaves the reader in the error
            // state.
            MyHasError = true;
            // A null or empty path fails without touching the file system, with no handle held.
            if (FilePath != null && FilePath != string.Empty)
            {
                // The path is copied into unmanaged memory as a null-terminated UTF-16 string and
                // freed right after CreateFileW returns.
                IntPtr pt = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(IODirectory.GetExtendedPath(FilePath));
                // Read-only access; other handles may read but not write, and OPEN_EXISTING makes
                // a missing file fail.
                fh = NativeMethods.CreateFileW((char*)pt.ToPointer(), GENERIC_READ, FILE_SHARE_READ, null, OPEN_EXISTING, FILE_ATTRIBUTE_NORMAL, null);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pt);
                // CreateFileW signals failure with INVALID_HANDLE_VALUE (-1), not a null handle.
                if ((IntPtr)fh != INVALID_HANDLE_VALUE)
                {
                    MyHandle = fh;
                    MyHasError = false;
                    // If the size query fails here, the method still returns true but HasError is
                    // set, so all reads will refuse.
                    GetSize();
                    return true;
                }
                return false;
            }
            else return false;
        }
        public unsafe void Close()
        {
            if (MyHandle != null)
            {
                NativeMethods.CloseHandle(MyHandle);
                MyHandle = null;
            }
        }

        public unsafe Font ReadFont()
        {
            string Name;
            float Size;
            FontStyle Style;
            GraphicsUnit Unit;

            if (MyHandle != null && MyHasError == false)
            {
                // Starting a font at or past the end of data counts as an error rather than a
                // quiet null.
                if (MyPosition >= MySize)
                {
                    MyHasError = true;
                    return null;
                }

                Name = ReadString();
                if (MyHasError == true) return null;
                Size = ReadSingle();
                if (MyHasError == true) return null;
                // Style and unit were stored as single bytes and are cast back to their enums.
                Style = (FontStyle)ReadUInt8();
                if (MyHasError == true) return null;
                Unit = (GraphicsUnit)ReadUInt8();
                if (MyHasError == true) return null;
                return new Font(Name, Size, Style, Unit);
            }
            else return null;
        }

        private unsafe void GetSize()
        {
            long Value;
            // GetFileSizeEx returns nonzero on success and writes the 64-bit length into Value.
            if (NativeMethods.GetFileSizeEx(MyHandle, &Value) != 0)
                MySize = Value;
            else
                MyHasError = true;
        }

        /// <summary>
        /// Reads Count bytes at the position; a failed or short read sets the error flag.
        /// </summary>
        private unsafe bool ReadData(void* Buffer, uint Count)
        {
            uint Read;
            if (MyHandle == null || MyHasError == true) return false;
            // A short read, such as asking for 4 bytes with 2 left, is treated the same as a
            // failed call, and the position stays where it was.
            if (NativeMethods.ReadFile(MyHandle, Buffer, Count, &Read, null) == 0 || Read != Count)
            {
                MyHasError = true;
                return false;
            }
            MyPosition += Count;
            return true;
        }
        private unsafe byte ReadUInt8()
        {
            byte Value;
            return (ReadData(&Value, 1) ? Value : (byte)0);
        }
        private unsafe float ReadSingle()
        {
            float Value;
            return (ReadData(&Value, 4) ? Value : 0);
        }
        /// <summary>
        /// An Int32 count of UTF-16 units, -1 for null, then the units.
        /// </summary>
        private unsafe string ReadString()
        {
            int Length;
            if (ReadData(&Length, 4) == false) return null;
            if (Length == -1) return null;
            // Counts below -1 can only come from bad data and would make the array allocation
            // throw.
            if (Length < -1)
            {
                MyHasError = true;
                return null;
            }
            char[] Value = new char[Length];
            fixed (char* pValue = Value)
            {
                // The count is in UTF-16 units, so the byte count is doubled: a 5-character name
                // reads 10 bytes. A count of 0 skips the read and yields an empty string.
                if (Length > 0 && ReadData(pValue, (uint)Length * 2) == false) return null;
            }
            return new string(Value);
        }

        // IDisposable、ファイナライザ
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        protected virtual unsafe void Dispose(bool Disposing)
        {
            if (Disposing == true)
            {
                if (MyHandle != null)
                {
                    NativeMethods.CloseHandle(MyHandle);
                    MyHandle = null;
                }
            }
            else
            {
                // The finalizer path closes the handle the same way through
                // ReleaseHandleOnFinalize.
                ReleaseHandleOnFinalize();
            }
        }
        public void Dispose()
        {
            Dispose(true);
            // The handle is already closed, so the runtime is told not to finalize this object.
            GC.SuppressFinalize(this);
        }
    }
}
