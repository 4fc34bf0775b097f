using System;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace IOSystem
{
    /// <summary>
    /// Wraps one named file mapping and one view of it. Values are written and read in order at a
    /// moving byte index. The reader has to call the Get functions in the same order and with the
    /// same types as the writer called the Set functions.
    /// </summary>
    public class IOSharedMemory : IDisposable
    {
        /// <summary>
        /// The mapping handle. Null means nothing is open, and Create or Open may be called.
        /// </summary>
        private unsafe void* MyHandle = null;
        /// <summary>
        /// Base address of the mapped view. Null means no value can be read or written.
        /// </summary>
        private unsafe byte* pMem = null;
        /// <summary>
        /// Next byte offset to read or write. It only grows, until ResetIndex or Close sets it back
        /// to 0.
        /// </summary>
        private uint MyMemIndex = 0;
        /// <summary>
        /// Number of bytes given to Create or Open. Every bounds check compares the end offset
        /// against this value.
        /// </summary>
        private uint MyMemSize = 0;

        /// <summary>
        /// If there is a handle to access the memory
        /// </summary>
        public unsafe bool HasHandle
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (MyHandle != null); }
        }

        /// <summary>
        /// If there is a memory area ready for read and write
        /// </summary>
        public unsafe bool HasMemory
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return (pMem != null); }
        }

        /// <summary>
        /// The scanning index in the memory
        /// </summary>
        public uint MemoryIndex
        {
            get { return MyMemIndex; }
        }

        /// <summary>
        /// The memory size in bytes
        /// </summary>
        public uint UMemorySize
        {
            get { return MyMemSize; }
        }

        /// <summary>
        /// The memory size in bytes
        /// </summary>
        public int SMemorySize
        {
            // A size above int.MaxValue becomes negative after this cast.
            get { return (int)MyMemSize; }
        }

        /// <summary>
        /// The memory size in bytes
        /// </summary>
        public ulong ULargeMemorySize
        {
            get { return MyMemSize; }
        }

        /// <summary>
        /// The memory size in bytes
        /// </summary>
        public long SLargeMemorySize
        {
            get { return MyMemSize; }
        }

        /// <summary>
        /// Initializes a new instance of the class 'IOSharedMemory'
        /// </summary>
        public IOSharedMemory()
        {
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~IOSharedMemory()
        {
            // Close returns false at once when no handle is held, so the finalizer is harmless
            // after Dispose or Release.
            this.Close();
        }

        /// <summary>
        /// Release all object resources
        /// </summary>
        public void Release()
        {
            this.Close();
        }

        /// <summary>
        /// Create and open a shared memory file.<para></para>
        /// If "CanWrite" is true, then "Write" or "Read" access is possible, otherwise "Read" only
        /// </summary>
        /// <param name="CanWrite">Determines the access type to the file</param>
        /// <param name="Name">The name of the file mapping</param>
        /// <param name="Size">The file mapping size</param>
        /// <returns>Whether the creation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Create([MarshalAs(UnmanagedType.U1)] bool CanWrite, string Name, uint Size)
        {
            // One instance holds at most one mapping, so a second Create fails without touching
            // the open one.
            if (MyHandle != null) { return false; }

            // The name is copied into an unmanaged UTF-16 buffer for the call. It is freed right
            // after, because the API does not keep the pointer.
            IntPtr pName = Marshal.StringToHGlobalUni(Name);
            char* pNameChar = (char*)pName.ToPointer();
            // A handle of -1 backs the mapping with the paging file instead of a disk file. 4
            // requests read/write pages. The size is the low 32 bits, so a mapping is at most 4
            // GB.
            MyHandle = NativeMethods.CreateFileMappingW(-1, 0, 4, 0, Size, pNameChar);
            Marshal.FreeHGlobal(pName);

            // This check must stay ahead of GetLastError. The error code is only meaningful when
            // the call returned a handle.
            if (MyHandle == null) { return false; }
            // 183 is ERROR_ALREADY_EXISTS. The call then returns a handle to the mapping that
            // already exists. Create only succeeds for a new name, so the handle is closed and
            // false is returned; callers should use Open instead.
            if (NativeMethods.GetLastError() == 183)
            {
                this.Close();
                return false;
            }

            // The two views differ only in the requested access: full access, or 4 for read-only.
            // On a read-only view, any Set call faults on the write.
            if (CanWrite == true)
            {
                pMem = (byte*)NativeMethods.MapViewOfFile(MyHandle, 983071, 0, 0, Size);
            }
            else
            {
                pMem = (byte*)NativeMethods.MapViewOfFile(MyHandle, 4, 0, 0, Size);
            }

            // A failed view also releases the handle, so a false return never leaves a half-open
            // object.
            if (pMem == null) { this.Close(); return false; }
            // The size is stored only after the view succeeds. On failure, HasMemory and the sizes
            // stay at their cleared values.
            MyMemSize = Size;

            return true;
        }

        /// <summary>
        /// Open an already created shared memory file.<para></para>
        /// If "CanWrite" is true, then "Write" or "Read" access is possible, otherwise "Read" only
        /// </summary>
        /// <param name="CanWrite">Determines the access type to the file</param>
        /// <param name="Name">The name of the file mapping</param>
        /// <param name="Size">The file mapping size</param>
        /// <returns>Whether the open succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Open([MarshalAs(UnmanagedType.U1)] bool CanWrite, string Name, uint Size)
        {
            // As in Create, a held handle makes a second Open fail.
            if (MyHandle != null) { return false; }

            IntPtr pName = Marshal.StringToHGlobalUni(Name);
            char* pNameChar = (char*)pName.ToPointer();
            // The mapping is always opened with full access, whatever CanWrite says. Only the view
            // below depends on CanWrite.
            MyHandle = NativeMethods.OpenFileMappingW(983071, 0, pNameChar);
            Marshal.FreeHGlobal(pName);
            if (MyHandle == null) { return false; }

            if (CanWrite == true)
            {
                // Size should not exceed the size the creator used. The bounds checks trust this
                // value, not the real mapping size.
                pMem = (byte*)NativeMethods.MapViewOfFile(this.MyHandle, 983071, 0, 0, Size);
            }
            else
            {
                pMem = (byte*)NativeMethods.MapViewOfFile(this.MyHandle, 4, 0, 0, Size);
            }

            // The handle is released when the view fails, just as in Create.
            if (pMem == null) { this.Close(); return false; }
            MyMemSize = Size;

            return true;
        }

        /// <summary>
        /// Close the shared memory file
        /// </summary>
        /// <returns>'True' if it was closed without problems</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Close()
        {
            // Returns false when nothing was open. Callers cannot tell this apart from a failed
            // CloseHandle.
            if (MyHandle == null)
            {
                return false;
            }
            else
            {
                // The view must be unmapped before the mapping handle is closed.
                byte* pData = pMem;

                if (pData != null)
                {
                    NativeMethods.UnmapViewOfFile(pData);
                    pMem = null;
                }

                // Index and size are cleared, so any Get after Close returns its default and any
                // Set returns false.
                this.MyMemIndex = 0;
                this.MyMemSize = 0;

                // The handle is cleared even when CloseHandle fails, so the object can always be
                // reused for another Create or Open.
                if (NativeMethods.CloseHandle(MyHandle) != 0) { MyHandle = null; return true; }
                MyHandle = null;
                return false;
            }
        }

        /// <summary>
        /// Reset the read/write scanning index
        /// </summary>
        public void ResetIndex()
        {
            // Call this between writing and reading on the same instance. Otherwise reads start
            // where the writes ended.
            this.MyMemIndex = 0;
        }

        #region Set functions

        /// <summary>
        /// Set a string value in the shared memory
        /// </summary>
        /// <param name="Value">The string value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetString(string Value)
        {
            // Layout: an int32 count of UTF-16 chars, then count × 2 bytes of chars with no
            // terminator. For example, "abc" takes 4 + 6 = 10 bytes.
            byte* pData = pMem;
            if (pData == null) { return false; }
            int* pLength = (int*)(MyMemIndex + pData);

            // Null and empty are both written as a count of 0. GetString returns string.Empty for
            // them, never null.
            if (Value == null || Value == string.Empty)
            {
                if (this.MyMemIndex + 4 > this.MyMemSize) { return false; }

                *pLength = 0;
                MyMemIndex += 4;

                return true;
            }

            // The check covers the 4-byte count plus 2 bytes per char. On failure nothing is
            // written and the index stays where it was.
            if ((uint)(Value.Length * 2 + MyMemIndex + 4) > MyMemSize) { return false; }

            *pLength = Value.Length;
            // The index moves past the count first, so the chars are copied right behind it.
            uint MySafeIndex = MyMemIndex + 4;
            this.MyMemIndex = MySafeIndex;

            IntPtr MyPointer = new IntPtr(pMem + MySafeIndex);
            // Marshal.Copy counts chars, not bytes, so Value.Length is the right count here.
            Marshal.Copy(Value.ToCharArray(), 0, MyPointer, Value.Length);
            // This moves past the chars. For a 3-char string starting at index 0, the index ends
            // at 10.
            this.MyMemIndex = (uint)(Value.Length * 2) + MyMemIndex;

            return true;
        }

        /// <summary>
        /// Set a boolean value in the shared memory
        /// </summary>
        /// <param name="Value">The boolean value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetBoolean([MarshalAs(UnmanagedType.U1)] bool Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            // Each Set checks that index + width is within the size before writing. A value that
            // does not fit fails without moving the index.
            uint MySafeIndex = 1 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            // A bool is stored as one byte. GetBoolean treats any nonzero byte as true.
            bool* pValue = (bool*)(MyIndex + pData);
            // The index is advanced before the write. If the write faults, the index has already
            // moved.
            MyMemIndex = MySafeIndex;
            *pValue = Value;

            return true;
        }

        /// <summary>
        /// Set a sbyte value in the shared memory
        /// </summary>
        /// <param name="Value">The sbyte value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetSByte(sbyte Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 1 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            sbyte* pValue = (sbyte*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = Value;

            return true;
        }

        /// <summary>
        /// Set a short value in the shared memory
        /// </summary>
        /// <param name="Value">The short value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetSInt16(short Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 2 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            short* pValue = (short*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = Value;

            return true;
        }

        /// <summary>
        /// Set a int value in the shared memory
        /// </summary>
        /// <param name="Value">The int value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetSInt32(int Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 4 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            int* pValue = (int*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = Value;

            return true;
        }

        /// <summary>
        /// Set a long value in the shared memory
        /// </summary>
        /// <param name="Value">The long value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetSInt64(long Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 8 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            long* pValue = (long*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = Value;

            return true;
        }

        /// <summary>
        /// Set a byte value in the shared memory
        /// </summary>
        /// <param name="Value">The byte value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetByte(byte Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 1 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            byte* pValue = (byte*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = Value;

            return true;
        }

        /// <summary>
        /// Set a ushort value in the shared memory
        /// </summary>
        /// <param name="Value">The ushort value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetUInt16(ushort Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 2 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            ushort* pValue = (ushort*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = Value;

            return true;
        }

        /// <summary>
        /// Set a uint value in the shared memory
        /// </summary>
        /// <param name="Value">The uint value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetUInt32(uint Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 4 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            // The uint is stored through an int pointer. The bit pattern is unchanged, so
            // GetUInt32 reads back the same value.
            int* pValue = (int*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = (int)Value;

            return true;
        }

        /// <summary>
        /// Set a ulong value in the shared memory
        /// </summary>
        /// <param name="Value">The ulong value to save in the shared memory</param>
        /// <returns>Whether the operation succeded</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool SetUInt64(ulong Value)
        {
            byte* pData = pMem;
            if (pData == null) { return false; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 8 + MyIndex;

            if (MySafeIndex > MyMemSize) { return false; }
            // The ulong is stored through a long pointer with its bits unchanged, matching
            // GetUInt64.
            long* pValue = (long*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;
            *pValue = (long)Value;

            return true;
        }

        #endregion

        #region Get functions

        /// <summary>
        /// Get a string from the shared memory
        /// </summary>
        /// <param name="Default">Default result</param>
        /// <returns>The string from the memory, otherwise the default</returns>
        public unsafe string GetString(string Default)
        {
            // Every Get returns its Default when no view is open or the value would run past the
            // size. In that case the index does not move.
            byte* pData = pMem;
            if (pData == null) { return (Default); }
            uint MyIndex = MyMemIndex;
            uint MyRealSize = MyMemSize;
            uint MySafeIndex1 = MyIndex + 4;
            // The index moves past the count before the count is checked. A count that is negative
            // or too large therefore returns Default but still uses up 4 bytes.
            if (MySafeIndex1 > MyRealSize) { return (Default); }
            MyMemIndex = MySafeIndex1;
            int Lenght = *((int*)((int)MyIndex + pData));

            // A zero count returns string.Empty, not Default. This matches how SetString writes
            // null and empty.
            if (Lenght == 0) { return (string.Empty); }
            // The count is limited to the chars that fit after it. This is done by division, so
            // count × 2 cannot overflow. For example, with size 20 and the count at 0, at most (20
            // - 4) / 2 = 8 chars are accepted.
            if (Lenght < 0 || (uint)Lenght > (MyRealSize - MySafeIndex1) / 2) { return (Default); }
            uint MySafeIndex2 = (uint)Lenght * 2 + MySafeIndex1;
            if (MySafeIndex2 > MyRealSize) { return (Default); }
            char* pValue = (char*)((int)MySafeIndex1 + pData);
            MyMemIndex = (uint)Lenght * 2 + MySafeIndex1;

            // The string is copied out of the view, so it stays valid after Close.
            return (new string(pValue, 0, Lenght));
        }

        /// <summary>
        /// Get a boolean from the shared memory
        /// </summary>
        /// <param name="Default">Default result</param>
        /// <returns>The boolean from the memory, otherwise the default</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool GetBoolean([MarshalAs(UnmanagedType.U1)] bool Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 1 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            byte* pValue = (byte*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            return (*pValue != 0);
        }

        /// <summary>
        /// Get a sbyte from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The sbyte from the memory, otherwise the default</returns>
        public unsafe sbyte GetSByte(sbyte Min, sbyte Max, sbyte Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 1 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            sbyte* pValue = (sbyte*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            // Values outside [Min, Max] are clamped to the nearest bound, not replaced by Default.
            // Default is used only when the bytes are missing.
            sbyte MyResult = *pValue;
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        /// <summary>
        /// Get a short from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The short from the memory, otherwise the default</returns>
        public unsafe short GetSInt16(short Min, short Max, short Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 2 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            short* pValue = (short*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            short MyResult = *pValue;
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        /// <summary>
        /// Get a int from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The int from the memory, otherwise the default</returns>
        public unsafe int GetSInt32(int Min, int Max, int Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 4 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            int* pValue = (int*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            int MyResult = *pValue;
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        /// <summary>
        /// Get a long from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The long from the memory, otherwise the default</returns>
        public unsafe long GetSInt64(long Min, long Max, long Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 8 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            long* pValue = (long*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            long MyResult = *pValue;
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        /// <summary>
        /// Get a byte from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The byte from the memory, otherwise the default</returns>
        public unsafe byte GetByte(byte Min, byte Max, byte Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 1 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            byte* pValue = (byte*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            byte MyResult = *pValue;
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        /// <summary>
        /// Get a ushort from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The ushort from the memory, otherwise the default</returns>
        public unsafe ushort GetUInt16(ushort Min, ushort Max, ushort Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 2 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            ushort* pValue = (ushort*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            ushort MyResult = *pValue;
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        /// <summary>
        /// Get a uint from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The uint from the memory, otherwise the default</returns>
        public unsafe uint GetUInt32(uint Min, uint Max, uint Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 4 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            int* pValue = (int*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            // The stored bits are reinterpreted as unsigned before the range check, mirroring
            // SetUInt32.
            uint MyResult = (uint)(*pValue);
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        /// <summary>
        /// Get a ulong from the shared memory
        /// </summary>
        /// <param name="Min">Minimum acceptable value</param>
        /// <param name="Max">Maximum acceptable value</param>
        /// <param name="Default">Default result</param>
        /// <returns>The ulong from the memory, otherwise the default</returns>
        public unsafe ulong GetUInt64(ulong Min, ulong Max, ulong Default)
        {
            byte* pData = pMem;
            if (pData == null) { return Default; }
            uint MyIndex = MyMemIndex;
            uint MySafeIndex = 8 + MyIndex;

            if (MySafeIndex > MyMemSize) { return (Default); }
            long* pValue = (long*)(MyIndex + pData);
            MyMemIndex = MySafeIndex;

            // The stored bits are reinterpreted as unsigned before the range check, mirroring
            // SetUInt64.
            ulong MyResult = (ulong)(*pValue);
            if (MyResult < Min) { return Min; }
            if (MyResult > Max) { return Max; }

            return (MyResult);
        }

        #endregion

        #region Static functions

        /// <summary>
        /// Check if a Shared Memory exists
        /// </summary>
        /// <param name="Name">The file mapping name on memory</param>
        /// <returns>If the Shared Memory file exists</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public static unsafe bool Exists(string Name)
        {
            IntPtr pName = Marshal.StringToHGlobalUni(Name);
            char* pNameChar = (char*)pName.ToPointer();
            // The handle is opened only to test the name and is closed at once. The mapping can
            // disappear right after this returns true.
            void* pMyHandle = NativeMethods.OpenFileMappingW(983071, 0, pNameChar);
            Marshal.FreeHGlobal(pName);

            if (pMyHandle == null) { return false; }
            NativeMethods.CloseHandle(pMyHandle);

            return true;
        }

        #endregion

        /// <summary>
        /// The Disposing flag is ignored. Both the Dispose and the finalizer paths only call Close.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing)
        {
            this.Close();
        }

        /// <summary>
        /// Dispose all object resources
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // After an explicit Dispose the finalizer is not needed, because Close has already
            // released the view and the handle.
            GC.SuppressFinalize(this);
        }
    }
}
