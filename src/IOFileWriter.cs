/*
 * Writes values to a binary file through the Win32 file API, always creating the file new or
 * truncating an existing one. MySize counts the bytes written and also serves as Position. Setting
 * Position seeks the handle and overwrites that count. Every typed write goes through WriteData,
 * which adds to the count only after a complete write and otherwise latches the error flag. After
 * that, all writes return false until CreateFileAlways runs again. WriteFont emits the record that
 * IOFileReader.ReadFont reads: a length-prefixed name, a 4-byte size, then one byte each for style
 * and unit.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;

namespace IOSystem
{
    public partial class IOFileWriter : IDisposable
    {
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;
        private const uint FILE_SHARE_READ = 0x00000001;
        private const uint FILE_SHARE_WRITE = 0x00000002;
        private const uint CREATE_ALWAYS = 2;
        private const uint FILE_ATTRIBUTE_NORMAL = 0x00000080;
        private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

        internal unsafe void* MyHandle;
        internal long MySize;
        internal string MyPath;
        internal bool MyHasError;

        public unsafe bool HasOpen { get { return MyHandle != null; } }
        public bool HasError { get { return MyHasError; } }
        public long Size { get { return MySize; } }
        public unsafe long Position
        {
            // Size and Position return the same field, so setting Position also changes what Size
            // reports.
            get { return MySize; }
            set
            {
                // SetFilePointer returns 0xffffffff on failure; in that case the recorded position
                // is left unchanged.
                if (MyHandle != null && NativeMethods.SetFilePointer(MyHandle, (int)value, null, 0) != 0xffffffff)
                    MySize = value;
            }
        }
        public string Path { get { return MyPath; } }
        /// <summary>
        /// Reads the calling thread's last Win32 error and compares it with 112, so it reflects
        /// only the most recent failing native call.
        /// </summary>
        public static bool IsLastErrorDiskFull { get { return (NativeMethods.GetLastError() == 112); } }
        
        public IOFileWriter()
        {

        }
        private unsafe void ReleaseHandle()
        {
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

        public unsafe bool CreateFileAlways(string FilePath)
        {
            void* fh;

            if (MyHandle != null)
            {
                NativeMethods.CloseHandle(MyHandle);
                MyHandle = null;
            }

            MyPath = FilePath;
            // Starts as failed so every early return leaves the writer refusing writes.
            MyHasError = true;
            if (FilePath != null && FilePath != string.Empty)
            {
                FilePath = IODirectory.GetExtendedPath(FilePath);

                IntPtr pt = System.Runtime.InteropServices.Marshal.StringToHGlobalUni(FilePath);
                // Read and write access, sharing both with other handles. CREATE_ALWAYS replaces
                // any existing file with an empty one.
                fh = NativeMethods.CreateFileW((char*)pt.ToPointer(), GENERIC_WRITE | GENERIC_READ, FILE_SHARE_READ | FILE_SHARE_WRITE, null, CREATE_ALWAYS, FILE_ATTRIBUTE_NORMAL, null);
                System.Runtime.InteropServices.Marshal.FreeHGlobal(pt);

                if ((IntPtr)fh != INVALID_HANDLE_VALUE)
                {
                    MyHandle = fh;
                    // A freshly created or truncated file is empty, so counting starts at 0.
                    MySize = 0;
                    MyHasError = false;
                    return true;
                }
                return false;
            }
            else return false;
        }

        public unsafe bool FlushBuffer()
        {
            if (MyHandle == null) return false;
            // Returns false when no file is open. Otherwise it reports whether FlushFileBuffers,
            // which returns nonzero on success, pushed buffered data to disk.
            return (NativeMethods.FlushFileBuffers(MyHandle) != 0 ? true : false);
        }
        public unsafe void Close()
        {
            if (MyHandle != null)
            {
                NativeMethods.CloseHandle(MyHandle);
                MyHandle = null;
            }
        }

        public unsafe bool WriteFont(string Name, float Size, FontStyle Style, GraphicsUnit Unit)
        {
            if (MyHandle != null && MyHasError == false)
            {
                // An empty name or a size of 0 or less is refused before any byte is written.
                if (Name != null && Name != string.Empty && Size > 0)
                {
                    if (WriteString(Name) == false) return false;
                    if (WriteSingle(Size) == false) return false;
                    if (WriteUInt8((byte)Style) == false)
                        return false;
                    return (WriteUInt8((byte)Unit) != false ? true : false);
                }
                else return false;
            }
            else return false;
        }
        public unsafe bool WriteFont(Font Value)
        {
            // This overload writes the font's name and size without the empty-name and
            // positive-size checks of the other overload.
            if (MyHandle != null && MyHasError == false && Value != null)
            {
                if (WriteString(Value.Name) == false) return false;
                if (WriteSingle(Value.Size) == false) return false;
                if (WriteUInt8((byte)Value.Style) == false)
                    return false;
                return (WriteUInt8((byte)Value.Unit) != false ? true : false);
            }
            else return false;
        }

        /// <summary>
        /// Writes Count bytes at the position; a failed or short write sets the error flag.
        /// </summary>
        private unsafe bool WriteData(void* Buffer, uint Count)
        {
            uint Written;
            if (MyHandle == null || MyHasError == true) return false;
            if (NativeMethods.WriteFile(MyHandle, Buffer, Count, &Written, null) == 0 || Written != Count)
            {
                MyHasError = true;
                return false;
            }
            // The count grows only on complete writes: a 6-character name followed by a size adds
            // 4 + 12 + 4 = 20.
            MySize += Count;
            return true;
        }
        private unsafe bool WriteUInt8(byte Value)
        {
            return WriteData(&Value, 1);
        }
        private unsafe bool WriteSingle(float Value)
        {
            return WriteData(&Value, 4);
        }
        /// <summary>
        /// An Int32 count of UTF-16 units, -1 for null, then the units.
        /// </summary>
        private unsafe bool WriteString(string Value)
        {
            // A null string is encoded as a count of -1 so the reader can tell it apart from an
            // empty one.
            int Length = (Value == null ? -1 : Value.Length);
            if (WriteData(&Length, 4) == false) return false;
            // Null and empty strings write only the 4-byte count.
            if (Length <= 0) return true;
            fixed (char* pValue = Value)
            {
                // Each UTF-16 unit is 2 bytes, so a 6-character string writes 12 bytes after its
                // count.
                return WriteData(pValue, (uint)Length * 2);
            }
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
