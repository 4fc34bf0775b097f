/*
 * Manages a single native buffer allocated with the C runtime's malloc, together with a
 * fixed-capacity queue of copy jobs, each holding a name, a source path, a destination path, an
 * offset and a size. AddSource appends jobs and moves a running offset forward. WriteNext then
 * hands the jobs back in the order they were added, through the current-item properties. The
 * buffer and the queue share their lifetime: any call that frees or replaces the buffer also calls
 * Reset, which empties the queue. Dispose and the finalizer both release the buffer.
 */
using System;

using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;

namespace IOSystem
{
    public class IOCopyMemory : IDisposable
    {
        /// <summary>
        /// Native block from malloc and its size in bytes; when no block is held, pMem is null and
        /// MyMemSize is 0.
        /// </summary>
        unsafe byte* pMem;
        Int64 MyMemSize;

        String MyName;
        String MySource;
        String MyDestination;
        Int64 MyOffset;
        Int64 MySize;

        /// <summary>
        /// Parallel per-job arrays, all of length MyMaxCount; slot i across the five arrays
        /// describes one queued job.
        /// </summary>
        String[] MyNameArray;
        String[] MySourceArray;
        String[] MyDestArray;
        Int64[] MyOffsetArray;
        Int64[] MySizeArray;

        /// <summary>
        /// MyCount is the number of jobs added so far and MyIndex is the next job WriteNext will
        /// return, so 0 &lt;= MyIndex &lt;= MyCount &lt;= MyMaxCount.
        /// </summary>
        int MyIndex;
        int MyCount;
        int MyMaxCount;

        /// <summary>
        /// The allocation is freed with the matching msvcrt free, so pMem must never be released
        /// through another allocator.
        /// </summary>
        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe byte* malloc(UIntPtr size);

        [DllImport("msvcrt.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern unsafe void free(void* memblock);

        /// <summary>
        /// True while the queue has room and the running offset has not reached the buffer size;
        /// for example, with MaxCount 4 it turns false after the fourth AddSource.
        /// </summary>
        public Boolean CanRead
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return MyCount != MyMaxCount && MyOffset != MyMemSize;
            }
        }

        /// <summary>
        /// True once at least one job is queued and not yet cleared by WriteNext's end-of-queue
        /// rewind or by Reset.
        /// </summary>
        public Boolean CanWrite
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                return MyCount != 0;
            }
        }

        public String Name
        {
            get
            {
                return MyName;
            }
        }

        public String Source
        {
            get
            {
                return MySource;
            }
        }

        public String Destination
        {
            get
            {
                return MyDestination;
            }
        }

        public int Index
        {
            get
            {
                return MyIndex;
            }
        }

        public int Count
        {
            get
            {
                return MyCount;
            }
        }

        public Int64 Offset
        {
            get
            {
                return MyOffset;
            }
        }

        public Int64 Size
        {
            get
            {
                return MySize;
            }
        }

        /// <summary>
        /// Sizes below the minimums are raised rather than rejected: MemSize 10 becomes 100 and
        /// MaxCount 0 becomes 1, so the arrays and the buffer always exist.
        /// </summary>
        public IOCopyMemory(int MemSize, int MaxCount)
        {
            if (MemSize < 100)
            {
                MemSize = 100;
            }
            if (MaxCount < 1)
            {
                MaxCount = 1;
            }

            MyMaxCount = MaxCount;

            MyNameArray = new String[MaxCount];
            MySourceArray = new String[MaxCount];
            MyDestArray = new String[MaxCount];
            MyOffsetArray = new Int64[MaxCount];
            MySizeArray = new Int64[MaxCount];

            CreateMemory(MemSize);
        }

        /// <summary>
        /// Runs only if Dispose was not called, because Dispose() suppresses finalization.
        /// </summary>
        ~IOCopyMemory()
        {
            Dispose(false);
        }

        unsafe void Destruct()
        {
            byte* pCloseMem = pMem;

            if (pCloseMem != null)
            {
                free(pCloseMem);
                pMem = null;
                MyMemSize = 0;

                Reset();
            }
        }

        unsafe void DestructTemp()
        {
            byte* pCloseMem = pMem;

            if (pCloseMem != null)
            {
                free(pCloseMem);
                pMem = null;
                MyMemSize = 0;

                Reset();
            }
        }

        /// <summary>
        /// Empties the queue and clears the current-item values; the buffer itself is left alone.
        /// </summary>
        public void Reset()
        {
            // Only slots from MyIndex to MyCount are nulled, because WriteNext has already cleared
            // the string slots below MyIndex.
            for (int i = MyIndex; i < MyCount; i++)
            {
                MyNameArray[i] = null;
                MySourceArray[i] = null;
                MyDestArray[i] = null;
            }

            MyIndex = 0;

            MyCount = 0;

            MyName = null;
            MySource = null;
            MyDestination = null;

            MyOffset = 0;
            MySize = 0;
        }

        /// <summary>
        /// Replaces the buffer: any existing block is freed and the queue reset before a new one is
        /// allocated, so offsets from the old buffer are not carried over.
        /// </summary>
        unsafe public void CreateMemory(int MemSize)
        {
            if (MemSize < 100)
            {
                MemSize = 100;
            }

            byte* pClose = pMem;

            if (pClose != null)
            {
                free(pClose);
                pMem = null;
                MyMemSize = 0;

                Reset();
            }

            // MemSize is at least 100 here, so the conversion to an unsigned size cannot fail on a
            // negative value.
            pMem = malloc((UIntPtr)Convert.ToUInt32(MemSize));
            MyMemSize = MemSize;
        }

        unsafe public void ReleaseMemory()
        {
            byte* pClose = pMem;

            if (pClose != null)
            {
                free(pClose);
                pMem = null;
                MyMemSize = 0;

                Reset();
            }
        }

        /// <summary>
        /// Queues a job at the current running offset and returns false, changing nothing, when all
        /// MyMaxCount slots are used.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool AddSource(String Name, String SourcePath, String DestPath)
        {
            int id = MyCount;

            if (id == MyMaxCount)
            {
                return false;
            }

            MyNameArray[id] = Name;
            MySourceArray[MyCount] = SourcePath;
            MyDestArray[MyCount] = DestPath;
            // Each job records the offset and size held before the call; with MyOffset 10 and
            // MySize 5, the entry gets offset 10 and size 5.
            MyOffsetArray[MyCount] = MyOffset;
            MySizeArray[MyCount] = MySize;

            MyName = Name;
            MySource = SourcePath;
            MyDestination = DestPath;
            // Advances the running offset past the previous size and starts a new size of 0; in
            // the example above, MyOffset becomes 15.
            MyOffset = MySize + MyOffset;
            MySize = 0;

            MyCount++;
            return true;
        }

        /// <summary>
        /// Loads the next queued job into Name, Source, Destination, Offset and Size, and returns
        /// false once all jobs have been handed out.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public bool WriteNext()
        {
            int id = MyIndex;

            // At the end of the queue the index, count, offset and size are rewound to 0, so the
            // queue can be filled again from slot 0.
            if (id == MyCount)
            {
                MyIndex = 0;
                MyCount = 0;

                MyOffset = 0;
                MySize = 0;

                return false;
            }

            MyName = MyNameArray[id];
            MySource = MySourceArray[id];
            MyDestination = MyDestArray[id];
            MyOffset = MyOffsetArray[id];
            MySize = MySizeArray[id];

            // The string slot is cleared as soon as it is read, so consumed jobs keep no
            // references.
            MyNameArray[id] = null;
            MySourceArray[id] = null;
            MyDestArray[id] = null;

            MyIndex = MyIndex + 1;

            return true;
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] Boolean disposing)
        {
            if (disposing == false)
            {
                DestructTemp();
            }
            else
            {
                unsafe
                {
                    byte* pClose = pMem;

                    if (pClose != null)
                    {
                        free(pClose);
                        pMem = null;
                        MyMemSize = 0;

                        Reset();
                    }
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Finalization is suppressed only after the block has been freed, so the finalizer
            // never frees it again.
            GC.SuppressFinalize(this);
        }
    }
}
