/*
 * Reads typed values one after another out of a raw native memory block, treating the block like a
 * file with a byte cursor. Each read moves the cursor forward by the number of bytes it used. The
 * block is either a caller's pointer wrapped without ownership or a block the reader allocates
 * through NativeMethods.malloc, which Release, Dispose or the finalizer frees. Every read first
 * checks the shared error flag and the pointer, then checks that enough bytes remain; a short read
 * sets the flag, rewinds the cursor to 0 and returns a default, and the flag stays set so later
 * reads also return defaults. Strings and arrays are preceded by a length read through GetInt32 or
 * by a format byte, and values wider than a byte are read in the process's native byte order.
 */
using System;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.ExceptionServices;
namespace IOSystem
{
    /// <summary>
    /// Implements IIOBinaryReader over unmanaged memory. MySize, not the real allocation, bounds
    /// every read, and MyPosition is a byte offset from pMem; all read methods share these two
    /// fields and the error flag, so their call order defines how the block is parsed.
    /// </summary>
    public class IOBinaryReaderMemory : Object, IIOBinaryReader, IDisposable
    {
        #region Field

        /// <summary>
        /// <para>読み込みモードで開いている最中に何らかの理由で失敗していればtrue、
        ///       そうでなければfalse</para>
        /// </summary>
        private bool MyHasError;

        /// <summary>
        /// 内部でメモリーを確保していればtrue、確保していなければfalse
        /// </summary>
        private bool MyMemoryOwner;

        /// <summary>
        /// 最後のエラーメッセージ
        /// </summary>
        private string MyLastMessage;

        /// <summary>
        /// 現在の読み込み位置
        /// </summary>
        private long MyPosition;

        /// <summary>
        /// このメモリーブロックのサイズ
        /// </summary>
        private long MySize;
        /// <summary>
        /// Base address of the block. It is null after the default constructor and set back to null
        /// when Release frees an owned block; a null value makes every read return its default.
        /// </summary>
        unsafe private byte* pMem;

        /// <summary>
        /// 最後のエラーメッセージに対応するID
        /// </summary>
        private int MyLastID;
        #endregion Field
        #region Property
        public virtual unsafe bool HasOpen
        {
            // Only tests whether a base pointer is held, not the error flag, so a reader can
            // report open while every read still returns defaults.
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
               bool Return;
               Return = pMem != null;
               return Return;
            }
        }
        public virtual bool HasError
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
               bool Return;
               Return = MyHasError;
               return Return;
            }
        }
        public virtual bool HasEndOfFile
        {
            // Compares the cursor with the logical size and nothing else. After a failed read the
            // cursor is 0, so this is false unless MySize is 0; after Release of an owned block
            // both are 0 and this turns true.
            [return: MarshalAs(UnmanagedType.U1)]
            get { 
               bool Return;
               Return = MyPosition == MySize;
               return Return;
            }
        }
        /// <summary>
        /// <para>最後のエラーに対応するエラー番号</para>
        /// </summary>
        /// <value cref="MyLastID"></value>
        /// <returns cref="MyLastID"></returns>
        public virtual int LastID
        {
            // Plain storage for callers: no read method in this class writes MyLastID or
            // MyLastMessage, so they hold whatever a caller last assigned.
            get { 
               int Return;
               Return = MyLastID;
               return Return;
            }
            set {
               MyLastID = value;
            }
        }
        /// <summary>
        /// <para>最後のハエーメッセージ</para>
        /// </summary>
        /// <value cref="MyLastMessage"></value>
        /// <returns cref="MyLastMessage"></returns>
        public virtual string LastMessage
        {
            get { 
               string Return = null;
               Return = MyLastMessage;
               return Return;
            }
            set {
               MyLastMessage = value;
            }
        }
        /// <summary>
        /// <para>このメモリーブロックのサイズ</para>
        /// <note>ファイルとして取り扱われるメモリーブロックなので、
        ///       実際のメモリーサイズよりも少ない場合もあります</note>
        /// </summary>
        /// <returns cref="MySize"></returns>
        public virtual long Size
        {
            get { 
               long Return;
               Return = MySize;
               return Return;
            }
        }
        /// <summary>
        /// <para>現在のメモリー位置</para>
        /// </summary>
        /// <returns cref="MyPosition"></returns>
        public virtual long Position
        {
            get { 
               long Return;
               Return = MyPosition;
               return Return;
            }
        }
        #endregion Property
        #region Constructor
        /// <summary>
        /// Wraps caller memory without taking ownership, so Release and Dispose leave it allocated,
        /// and the block must stay valid for as long as this reader reads from it. A negative size
        /// sets the error flag and leaves pMem null; a size of 0 is accepted, and HasEndOfFile is
        /// then true at once because cursor and size are both 0.
        /// </summary>
        unsafe public IOBinaryReaderMemory(System.IntPtr Memory, long MemorySize)
        {
            //サイズ0は本来無効だが、特別に0の場合もOKにしてある
            if (MemorySize < 0)
            {
                //システムエラー
                MyHasError = true;
            }
            else
            {
                MySize = MemorySize;
                void* pData = Memory.ToPointer();
                pMem = (byte*)pData;
                // The null pointer is still stored, so HasOpen reports false and the error flag
                // makes every read return its default.
                if (pData == null)
                {
                    MyHasError = true;
                }
            }
            //メモリーは自前で用意していないので何もしない
        }
        /// <summary>
        /// Allocates a block that this reader owns. Any size below 1, including 0 and negative
        /// values, becomes 1; for example MemorySize -5 gives a 1-byte block and Size 1.
        /// </summary>
        unsafe public IOBinaryReaderMemory(long MemorySize)
        {
            //サイズ0は本来無効だが、無効なメモリーサイズは1に訂正してざっくり進む
            if (MemorySize < 1)
            {
                MemorySize = 1;
            }
            MySize = MemorySize;

            void* pData = NativeMethods.malloc((uint)MemorySize);
            pMem = (byte*)pData;
            if (pData == null)
            {
                //メモリーオーバー
                MyHasError = true;
            }
            // Ownership is marked even if allocation failed; Release then finds pMem null and
            // skips the free.
            MyMemoryOwner = true;
        }
        /// <summary>
        /// Leaves pMem null with no error set, so HasOpen is false and every read returns its
        /// default until InstallMemory supplies a block.
        /// </summary>
        public IOBinaryReaderMemory()
        {
        }
        #endregion Constructor
        #region Destructor
        private void OnDestruct()
        {
            // Runs on the Dispose() path; both this and OnFinalize end in the same Release, so the
            // cleanup is identical either way.
            Release();
        }
        private void OnFinalize()
        {
            Release();
        }
        ~IOBinaryReaderMemory()
        {
            // Frees an owned block if Dispose was never called. Dispose() suppresses finalization,
            // so the cleanup does not run a second time from here.
            Dispose(false);
        }
        #endregion Destructor
        #region Method
        /// <summary>
        /// <para>このメモリーブロックのファイルストリームをポジション0で閉じる</para>
        /// <note>メモリーブロックはそのまま保持されている</note>
        /// </summary>
        public virtual void Close()
        {
            // Only rewinds. The block, its size and the error flag stay as they are, so a reader
            // that has failed is still failed after Close.
            MyPosition = 0;
        }
        private void Close([MarshalAs(UnmanagedType.U1)] bool HasError)
        {
            //読み込みを終了する
            MyHasError = HasError;
            MyPosition = 0;
        }
        /// <summary>
        /// <para>メモリーを確保し、ポジションを0にする</para>
        /// </summary>
        /// <param name="MemorySize">確保するメモリーサイズ</param>
        /// <returns>正しく作成できればtrue、そうでなければfalse</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        unsafe public bool InstallMemory(long MemorySize)
        {
            //サイズは1以上にする
            if (MemorySize < 1)
            {
                // Same clamp as the size constructor: a request of 0 still gives a 1-byte block.
                MemorySize = 1;
            }
            //存在している場合は解放する
            if (MyMemoryOwner)
            {
                // Only an owned block is freed. If the reader was wrapping caller memory, that
                // pointer is simply replaced, and the caller's block stays allocated.
                byte* pOld = pMem;
                if (pOld != null)
                {
                    NativeMethods.free((void*)pOld);
                }
            }

            //初期化
            MyPosition = 0;
            // The cursor and size are set before allocating, so if allocation fails the reader
            // keeps the new Size but has a null pMem and the error flag set.
            MySize = MemorySize;

            void* pData = NativeMethods.malloc((uint)MemorySize);
            pMem = (byte*)pData;
            if (pData == null)
            {
                //メモリーオーバー
                MyHasError = true;
                return false;
            }
            // A successful install clears any earlier error, which lets a reader that failed be
            // reused with fresh memory.
            MyHasError = false;
            // Ownership is taken only after success, so Release and the finalizer free this block
            // later.
            MyMemoryOwner = true;
            return true;
        }
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool SetPosition(long Position)
        {
            // Unlike a failed read, a rejected seek returns false without setting the error flag
            // and leaves the cursor unchanged. The allowed range is 0 to MySize inclusive: with
            // MySize 16, SetPosition(16) succeeds and leaves HasEndOfFile true, while 17 or -1
            // return false.
            if (MyHasError || pMem == null)
            {
                //このメモリーは使用できない状態なので何もしないで抜ける
                return false;
            }
            //ポジションの判定はゼロ及びサイズと等号成立
            if (Position < 0 || Position > MySize)
            {
                return false;
            }
            MyPosition = Position;
            return true;
        }
        /// <summary>
        /// <para>メモリーブロックを解放し、ポジションを０で閉じる</para>
        /// </summary>
        public virtual unsafe void Release()
        {
            //メモリーブロックを自分で用意していない場合は解放しない
            if (MyMemoryOwner)
            {
                // The pointer and size are cleared only for an owned block. For wrapped memory
                // both stay, so after Release the reader still reads the caller's block, starting
                // again from position 0.
                byte* pData = pMem;
                //メモリーが用意されていない場合は何もしない
                if (pData != null)
                {
                    //メモリーを解放する
                    NativeMethods.free((void*)pData);
                    pMem = null;
                    MySize = 0;
                }
            }

            //ファイルを閉じる
            Close();
        }
        public virtual unsafe byte GetUInt8()
        {
            // Every fixed-size read below follows this pattern: return a default if the reader is
            // already failed or has no block, work out the end offset, and require it to be at
            // most MySize.
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから１進める
            long Cursor = MyPosition;
            long Next = Cursor + 1;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            byte Return = *(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        public virtual unsafe ushort GetUInt16()
        {
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから２進める
            long Cursor = MyPosition;
            long Next = Cursor + 2;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            // Two bytes at the cursor form one value in native byte order; on a little-endian
            // machine the bytes 0x34 0x12 read as 0x1234.
            ushort Return = *(ushort*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        public virtual unsafe uint GetUInt32()
        {
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから４進める
            long Cursor = MyPosition;
            // Example: in a 10-byte block, cursor 6 gives Next 10 and the read succeeds, while
            // cursor 7 gives Next 11 and the reader fails and rewinds.
            long Next = Cursor + 4;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            uint Return = *(uint*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        public virtual unsafe ulong GetUInt64()
        {
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから８進める
            long Cursor = MyPosition;
            // A block shorter than 8 bytes can never pass this check, so on a 1-byte block from
            // the size constructor this read always fails.
            long Next = Cursor + 8;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            ulong Return = *(ulong*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        public virtual unsafe sbyte GetInt8()
        {
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから１進める
            long Cursor = MyPosition;
            long Next = Cursor + 1;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            // The same byte GetUInt8 would return, read as signed, so 0xFF comes back as -1.
            sbyte Return = *(sbyte*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        public virtual unsafe short GetInt16()
        {
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから２進める
            long Cursor = MyPosition;
            long Next = Cursor + 2;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                // A failed read returns 0, which looks the same as a stored 0; callers must check
                // HasError to tell them apart.
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            short Return = *(short*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        /// <summary>
        /// Also reads the length prefix for GetString and every array reader, so if it fails there,
        /// they fail before touching any payload.
        /// </summary>
        public virtual unsafe int GetInt32()
        {
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから４進める
            long Cursor = MyPosition;
            long Next = Cursor + 4;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            int Return = *(int*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        /// <summary>
        /// Eight bytes as a signed value in native byte order; the same bounds rule applies, with
        /// Next at most MySize.
        /// </summary>
        public virtual unsafe long GetInt64()
        {
            if (MyHasError || pMem == null)
            {
                return 0;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから８進める
            long Cursor = MyPosition;
            long Next = Cursor + 8;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0;
            }
            long Return = *(long*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        /// <summary>
        /// <para>現在のメモリーポジションから真偽値を読み込む、読み込みポジションは１進む</para>
        /// </summary>
        /// <returns cref="bool">読み込んだ値</returns>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetBoolean()
        {
            if (MyHasError || pMem == null)
            {
                return false;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから１進める
            long Cursor = MyPosition;
            long Next = Cursor + 1;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return false;
            }
            // Any non-zero byte is true, so 0x01 and 0x80 both read as true; only 0x00 reads as
            // false.
            bool Return = *(pMem + (int)Cursor) != 0;
            MyPosition = Next;
            return Return;
        }
        /// <summary>
        /// <para>現在のメモリーポジションから１文字を読み込む、
        ///       UTF-16形式で、読み込みポジションは２進む</para>
        /// </summary>
        /// <returns cref="System.Char">読み込んだ文字</returns>
        [return: MarshalAs(UnmanagedType.U2)]
        public virtual unsafe char GetWChar()
        {
            if (MyHasError || pMem == null)
            {
                return '\0';
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから２進める
            long Cursor = MyPosition;
            long Next = Cursor + 2;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return '\0';
            }
            // Exactly one UTF-16 code unit. A character outside the Basic Multilingual Plane is
            // stored as a surrogate pair and takes two calls.
            char Return = (char)(*(ushort*)(pMem + (int)Cursor));
            MyPosition = Next;
            return Return;
        }
        /// <summary>
        /// <para>現在のメモリーポジションから単精度小数を読み込む、
        ///       読み込みポジションは４進む</para>
        /// </summary>
        /// <returns cref="System.Single">読み込んだ値</returns>
        public virtual unsafe float GetSingle()
        {
            if (MyHasError || pMem == null)
            {
                return 0f;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから４進める
            long Cursor = MyPosition;
            long Next = Cursor + 4;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0f;
            }
            // The four raw bytes are reinterpreted as IEEE 754 bits without any conversion, so NaN
            // and infinities come through unchanged.
            float Return = *(float*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        /// <summary>
        /// <para>現在のメモリーポジションから倍精度小数を読み込む、
        ///       読み込みポジションは８進む</para>
        /// </summary>
        /// <returns cref="System.Double">読み込んだ値</returns>
        public virtual unsafe double GetDouble()
        {
            if (MyHasError || pMem == null)
            {
                return 0d;
            }
            //メモリーに読み込む、読み込みポジションは現在の読み込みポジションから８進める
            long Cursor = MyPosition;
            long Next = Cursor + 8;
            //指定されたポジションが本当に存在するか確認、等号成立
            if (Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return 0d;
            }
            // Eight raw bytes reinterpreted as a double in native byte order, with the same bounds
            // rule as GetInt64.
            double Return = *(double*)(pMem + (int)Cursor);
            MyPosition = Next;
            return Return;
        }
        /// <summary>
        /// Reads an Int32 count of UTF-16 code units, then that many units. A count of -1 gives
        /// null and 0 gives an empty string, each using only the 4-byte prefix; a count below -1,
        /// or one that runs past the end, fails. Example: a prefix of 3 followed by 6 bytes returns
        /// a 3-character string and moves the cursor forward by 10.
        /// </summary>
        public virtual unsafe string GetString()
        {
            string Return = null;
            long Length;
            long strC;
            if (MyHasError || pMem == null)
            {
                return string.Empty;
            }
            Length = GetInt32();
            // GetInt32 may have just failed and rewound the cursor, so the flag is checked again
            // before the count is used.
            if (MyHasError || pMem == null)
            {
                return string.Empty;
            }
            //文字数チェック
            if (Length >= -1)
            {
                //UTF-16なので、文字数の２倍のバイト数になる
                strC = Length * 2;
                //メモリー残量チェック
                if (MyPosition + strC <= MySize)
                {
                    //null文字コードチェック
                    if (Length == -1)
                    {
                        // For -1 the space check above still passes, because strC is -2, so null
                        // is returned with only the prefix used.
                        return null;
                    }
                    //空文字コードチェック
                    if (Length == 0)
                    {
                        return string.Empty;
                    }
                    //文字列の生成
                    try
                    {
                        // The string constructor copies Length code units out of the block. The
                        // cursor moves only after that copy succeeds, so an exception goes to the
                        // failure path, which rewinds to 0.
                        Return = new string((char*)(pMem + (int)MyPosition), 0, (int)Length);
                        //読み込んだ分のポジションを進める
                        MyPosition = MyPosition + strC;
                        return Return;
                    }
                    catch (Exception)
                    {
                    }
                    MyHasError = true;
                    MyPosition = 0;
                    return string.Empty;
                }
            }
            //不正な文字数
            MyHasError = true;
            MyPosition = 0;
            return string.Empty;
        }
        /// <summary>
        /// Reads Length bytes of 8-bit text with no prefix; Length counts bytes, not the characters
        /// that result. A negative Length gives null and 0 gives an empty string, and both return
        /// before the error flag is checked or the cursor moves.
        /// </summary>
        unsafe public virtual string GetStringChar(int Length)
        {
            long strC;
            string Return = null;
            //文字数が負数はありえない
            if (Length < 0)
            {
                return null;
            }
            //全部０だから、もう戻るだけ
            if (Length == 0)
            {
                return string.Empty;
            }
            if (MyHasError || pMem == null)
            {
                return string.Empty;
            }
            //メモリーチェック
            strC = (long)Length;
            // Example: cursor 4 in a 10-byte block allows at most 6 bytes; Length 7 fails here and
            // rewinds the cursor.
            if (MyPosition + strC > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return string.Empty;
            }
            //文字列を生成する
            try
            {
                // The sbyte* constructor decodes the bytes with the platform's default encoding,
                // so with a multi-byte encoding the returned string can have fewer characters than
                // Length.
                Return = new string((sbyte*)(pMem + (int)MyPosition), 0, Length);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + strC;
                return Return;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return string.Empty;
        }
        /// <summary>
        /// Works like GetStringChar, but Length counts UTF-16 code units, so the byte span is
        /// Length shifted left by one: Length 5 needs 10 bytes and moves the cursor forward by 10.
        /// </summary>
        unsafe public virtual string GetStringWChar(int Length)
        {
            long strC;
            string Return = null;
            //文字数が負数はありえない
            if (Length < 0)
            {
                return null;
            }
            //全部０だから、もう戻るだけ
            if (Length == 0)
            {
                return string.Empty;
            }
            if (MyHasError || pMem == null)
            {
                return string.Empty;
            }
            //メモリーチェック
            strC = ((long)Length << 1);
            if (MyPosition + strC > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return string.Empty;
            }
            //文字列を生成する
            try
            {
                Return = new string((char*)(pMem + (int)MyPosition), 0, Length);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + strC;
                return Return;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return string.Empty;
        }
        /// <summary>
        /// <para>現在のメモリーポジションから文字列を読み込む、
        /// <br/>最初にフォーマットを示す１バイト分の値が埋め込まれる、読み込みポジションは可変に進む。
        /// <br/>元の値はNULLの場合もある。
        /// </para>
        /// </summary>    
        unsafe public virtual string GetStringFormat()
        {
            byte format;
            int Length;
            if (MyHasError || pMem == null)
            {
                return string.Empty;
            }
            // The format byte is read and used up before any length, so a string that is later
            // rejected has still moved the cursor unless the failure path rewinds it.
            format = GetUInt8();
            if (MyHasError)
            {
                return string.Empty;
            }
            // The first byte selects the layout. 0 means null and 128 means an empty string. 32,
            // 64 and 96 are followed by a byte, UInt16 or Int32 length for 8-bit text; 160, 192
            // and 224 do the same for UTF-16 text. Any explicit length below 1 fails, because an
            // empty string uses code 128 instead.
            switch (format)
            {
                case 0:
                    //00000000 NULL
                    return null;

                case 32:
                    //00100000 BYTE Length
                    Length = GetUInt8();
                    if (MyHasError)
                    {
                        return string.Empty;
                    }
                    if (Length < 1)
                    {
                        MyHasError = true;
                        MyPosition = 0;
                        return string.Empty;
                    }
                    // Example: format 32 followed by length byte 40 reads 40 bytes of 8-bit text,
                    // moving the cursor forward 42 bytes in total.
                    return GetStringChar(Length);

                case 64:
                    //01000000 UINT16 Length; Length > 31
                    Length = GetUInt16();
                    if (MyHasError)
                    {
                        return string.Empty;
                    }
                    // A UInt16 length is never negative, so only 0 is rejected here; lengths up to
                    // 65535 fit in int without loss.
                    if (Length < 1)
                    {
                        MyHasError = true;
                        MyPosition = 0;
                        return string.Empty;
                    }
                    return GetStringChar(Length);

                case 96:
                    //01100000 INT32  Length; Length > 32767
                    //この箇所は、チェック用に現時点ではINT32で指定している
                    Length = GetInt32();
                    if (MyHasError)
                    {
                        return string.Empty;
                    }
                    // An Int32 length can be negative; this check rejects those along with 0,
                    // before GetStringChar sees them.
                    if (Length < 1)
                    {
                        MyHasError = true;
                        MyPosition = 0;
                        return string.Empty;
                    }
                    return GetStringChar(Length);

                case 128:
                    //10000000 NULLSTRING
                    return string.Empty;

                case 160:
                    //10100000 BYTE Length の全角,UCS-2の文字列
                    Length = GetUInt8();
                    if (MyHasError)
                    {
                        return string.Empty;
                    }
                    if (Length < 1)
                    {
                        MyHasError = true;
                        MyPosition = 0;
                        return string.Empty;
                    }
                    return GetStringWChar(Length);

                case 192:
                    //11000000 UINT16 Length; Length > 31 の全角,UCS-2の文字列
                    Length = GetUInt16();
                    if (MyHasError)
                    {
                        return string.Empty;
                    }
                    if (Length < 1)
                    {
                        MyHasError = true;
                        MyPosition = 0;
                        return string.Empty;
                    }
                    // Example: format 192 followed by UInt16 length 40 reads 40 UTF-16 units, so 1
                    // + 2 + 80 = 83 bytes in total.
                    return GetStringWChar(Length);

                case 224:
                    //11100000 INT32  Length; Length > 32767 の全角,UCS-2の文字列
                    //この箇所は、チェック用に現時点ではINT32で指定している
                    Length = GetInt32();
                    if (MyHasError)
                    {
                        return string.Empty;
                    }
                    if (Length < 1)
                    {
                        MyHasError = true;
                        MyPosition = 0;
                        return string.Empty;
                    }
                    return GetStringWChar(Length);
            }

            //下位５ビットに文字数が埋め込まれた形式
            if ((format & 128) != 0)
            {
                // Any other byte with bit 7 set keeps a UTF-16 length in its low five bits: 0x83
                // reads 3 code units, 7 bytes including the format byte. The values 128, 160, 192
                // and 224 never reach this point, so the length here is always 1 to 31.
                return GetStringWChar(format & 31);
            }
            if ((format & 224) == 0)
            {
                // Bytes 1 to 31 mean 8-bit text of that many bytes, so format 7 reads 7 more
                // bytes, 8 in total.
                return GetStringChar(format & 31);
            }
            // Bytes 33 to 127, other than 64 and 96, come here: an empty string is returned
            // without setting the error flag, and only the format byte has been used.
            return string.Empty;
        }

        /// <summary>
        /// <para>現在のメモリーポジションから４文字分の文字列を読み込む、
        ///       読み込みポジションは４進む</para>
        /// </summary>
        /// <returns cref="String">読み込んだ文字列</returns>
        unsafe public virtual string GetStringFourChar()
        {
            // Reads exactly four bytes with no length prefix, so the cursor always moves by 4 on
            // success. If the default encoding is multi-byte, the result may have fewer than four
            // characters.
            string fname = null;
            long strC;
            if (MyHasError || pMem == null)
            {
                return string.Empty;
            }
            //４文字分のメモリー残量があるか確認
            strC = ((long)4);
            if (MyPosition + strC > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return string.Empty;
            }
            //文字列を生成する
            try
            {
                fname = new string((sbyte*)(pMem + (int)MyPosition), 0, 4);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + strC;
                return fname;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return string.Empty;
        }
        
        /// <summary>
        /// Four consecutive Int32 values, 16 bytes, are passed to Padding in the order left, top,
        /// right, bottom. On failure the default Padding, all zeros, is returned.
        /// </summary>
        unsafe public virtual Padding GetPadding()
        {
            int* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Windows.Forms.Padding();
            }
            Cursor = MyPosition;
            Size = Cursor + 16; //１６バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Windows.Forms.Padding();
            }
            pt = (int*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Windows.Forms.Padding(pt[0], pt[1], pt[2], pt[3]);
        }
        
        /// <summary>
        /// Four signed bytes, one per side, each sign-extended to int, so a stored 0xFE becomes -2;
        /// 4 bytes are used in total.
        /// </summary>
        public virtual unsafe Padding GetPaddingFromSByte()
        {
            sbyte* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Windows.Forms.Padding();
            }
            Cursor = MyPosition;
            Size = Cursor + 4; //４バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Windows.Forms.Padding();
            }
            pt = (sbyte*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Windows.Forms.Padding(((int)pt[0]), ((int)pt[1]), ((int)pt[2]), ((int)pt[3]));
        }
        
        /// <summary>
        /// Four Int16 sides taking 8 bytes, each widened to int in the same left, top, right,
        /// bottom order as GetPadding.
        /// </summary>
        public virtual unsafe Padding GetPaddingFromInt16()
        {
            short* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Windows.Forms.Padding();
            }
            Cursor = MyPosition;
            Size = Cursor + 8; //８バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Windows.Forms.Padding();
            }
            pt = (short*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Windows.Forms.Padding(((int)pt[0]), ((int)pt[1]), ((int)pt[2]), ((int)pt[3]));
        }
        
        /// <summary>
        /// Four Int32 values are read as X, Y, Width and Height, 16 bytes. A failure returns the
        /// default Rectangle, which is all zeros.
        /// </summary>
        unsafe public virtual Rectangle GetRectangle()
        {
            int* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Rectangle();
            }
            Cursor = MyPosition;
            Size = Cursor + 16; //１６バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Rectangle();
            }
            pt = (int*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Rectangle(pt[0], pt[1], pt[2], pt[3]);
        }
        /// <summary>
        /// Four signed bytes as X, Y, Width and Height, so each field is limited to -128 to 127.
        /// </summary>
        public virtual unsafe Rectangle GetRectangleFromSByte()
        {
            sbyte* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Rectangle();
            }
            Cursor = MyPosition;
            Size = Cursor + 4; //４バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Rectangle();
            }
            pt = (sbyte*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Rectangle(((int)pt[0]), ((int)pt[1]), ((int)pt[2]), ((int)pt[3]));
        }
        
        /// <summary>
        /// Four Int16 values as X, Y, Width and Height, 8 bytes, each widened to int.
        /// </summary>
        unsafe public virtual Rectangle GetRectangleFromInt16()
        {
            short* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Rectangle();
            }
            Cursor = MyPosition;
            Size = Cursor + 8; //８バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Rectangle();
            }
            pt = (short*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Rectangle(((int)pt[0]), ((int)pt[1]), ((int)pt[2]), ((int)pt[3]));
        }
        
        /// <summary>
        /// Two Int32 values, width then height, 8 bytes; the local named Size hides the property
        /// inside this method and holds the end offset.
        /// </summary>
        unsafe public virtual System.Drawing.Size GetSize()
        {
            int* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Size();
            }
            Cursor = MyPosition;
            Size = Cursor + 8; //８バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Size();
            }
            pt = (int*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Size(pt[0], pt[1]);
        }
        
        /// <summary>
        /// Two signed bytes, width then height, each sign-extended, 2 bytes in total.
        /// </summary>
        public virtual unsafe System.Drawing.Size GetSizeFromSByte()
        {
            sbyte* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Size();
            }
            Cursor = MyPosition;
            Size = Cursor + 2; //２バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Size();
            }
            pt = (sbyte*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Size(((int)pt[0]), ((int)pt[1]));
        }
        
        /// <summary>
        /// Two Int16 values, width then height, 4 bytes in total.
        /// </summary>
        public virtual unsafe System.Drawing.Size GetSizeFromInt16()
        {
            short* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Size();
            }
            Cursor = MyPosition;
            Size = Cursor + 4; //４バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Size();
            }
            pt = (short*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Size(((int)pt[0]), ((int)pt[1]));
        }
        


        /// <summary>
        /// Two Int32 values, X then Y, 8 bytes.
        /// </summary>
        unsafe public virtual Point GetPoint()
        {
            int* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Point();
            }
            Cursor = MyPosition;
            Size = Cursor + 8; //８バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Point();
            }
            pt = (int*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Point(pt[0], pt[1]);
        }
        /// <summary>
        /// Two signed bytes, X then Y, sign-extended, 2 bytes.
        /// </summary>
        public virtual unsafe Point GetPointFromSByte()
        {
            sbyte* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Point();
            }
            Cursor = MyPosition;
            Size = Cursor + 2; //２バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Point();
            }
            pt = (sbyte*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Point(((int)pt[0]), ((int)pt[1]));
        }
        /// <summary>
        /// Two Int16 values, X then Y, 4 bytes.
        /// </summary>
        public virtual unsafe Point GetPointFromInt16()
        {
            short* pt;
            long Size;
            long Cursor;

            if (MyHasError || pMem == null)
            {
                return new System.Drawing.Point();
            }
            Cursor = MyPosition;
            Size = Cursor + 4; //４バイト分余裕があるかをチェック
            if (Size > MySize)
            {
                //取得する数値が足りない
                MyHasError = true;
                MyPosition = 0;
                return new System.Drawing.Point();
            }
            pt = (short*)(pMem + (int)Cursor);
            MyPosition = Size;
            return new System.Drawing.Point(((int)pt[0]), ((int)pt[1]));
        }

        
        /// <summary>
        /// A font is stored as a GetString family name, a Single em size, then one byte each for
        /// FontStyle and GraphicsUnit. A null or empty name returns null with only the name used
        /// and no error set; the three fields after it are left unread.
        /// </summary>
        unsafe public virtual Font GetFont()
        {
            string name;
            Font font = null;
            if (MyHasError || pMem == null)
            {
                return null;
            }

            name = GetString();
            if (name == null || name == string.Empty)
            {
                return null;
            }

            float size;

            FontStyle style;

            GraphicsUnit unit;
            size = GetSingle();
            // Both bytes are cast straight to the enums, so style flag combinations such as Bold
            // with Italic (value 3) are kept as they are.
            style = (System.Drawing.FontStyle)GetUInt8();
            unit = (System.Drawing.GraphicsUnit)GetUInt8();
            // One check after the three reads is enough: once one of them fails, the flag makes
            // the rest return defaults without moving the cursor.
            if (MyHasError)
            {
                return null;
            }
            //形式として取得できた値
            try
            {
                // If the Font constructor throws for the decoded values, the reader fails and
                // rewinds just as after a short read.
                font = new System.Drawing.Font(name, size, style, unit);
                if (font != null)
                {
                    return font;
                }
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return null;
        }

        /// <summary>
        /// <para>現在のメモリーポジションから符号付きバイトの配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>
        public virtual unsafe sbyte[] GetInt8Array()
        {
            // Every array reader below shares this layout: an Int32 element count, where -1 means
            // null, 0 means empty and below -1 is an error, followed by the elements one after
            // another. Here each element is one byte, so a count of 5 uses 9 bytes.
            int Num;
            sbyte[] Aary;
            sbyte* s;
            int i;
            if (MyHasError || pMem == null)
            {
                return new sbyte[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new sbyte[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new sbyte[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new sbyte[0];
            }
            //残量チェック
            if ((MyPosition + Num) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new sbyte[0];
            }
            try
            {
                Aary = new sbyte[Num];
                //ループで値を読み込み
                s = (sbyte*)(pMem + (int)MyPosition);
                // Copies through a pointer one element at a time; Marshal.Copy has no sbyte[]
                // overload.
                for (i = 0; i < Num; i += 1)
                {
                    Aary[i] = s[0];
                    s += 1;
                }
                MyPosition += Num;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new sbyte[0];
        }
        

        /// <summary>
        /// <para>現在のメモリーポジションから短精度整数の配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>
        unsafe public virtual short[] GetInt16Array()
        {
            // Two bytes per element: a count of 3 needs 6 payload bytes and moves the cursor
            // forward 10 bytes in total, counting the prefix.
            int Num;
            short[] Aary;
            //厳密な読み込みバイト数
            long rdByte;
            if (MyHasError || pMem == null)
            {
                return new short[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new short[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new short[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new short[0];
            }
            // The count is widened to long before the shift, so the byte total is computed in 64
            // bits.
            rdByte = ((long)Num << 1);
            //残量チェック
            if ((MyPosition + rdByte) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new short[0];
            }
            try
            {
                Aary = new short[Num];
                IntPtr pAary;
                pAary = new System.IntPtr((void*)(pMem + (int)MyPosition));
                // Marshal.Copy fills the managed array from the block. The cursor moves only after
                // it returns, so an exception goes to the failure path, which rewinds to 0.
                Marshal.Copy(pAary, Aary, 0, Num);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + rdByte;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new short[0];
        }
        

        /// <summary>
        /// <para>現在のメモリーポジションから整数の配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>
        unsafe public virtual int[] GetInt32Array()
        {
            int Num;
            //整数配列
            int[] Aary;
            //厳密な読み込みバイト数
            long rdByte;
            if (MyHasError || pMem == null)
            {
                return new int[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new int[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new int[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new int[0];
            }
            // Four bytes per element: a count of 4 needs 16 payload bytes, 20 with the prefix.
            rdByte = ((long)Num << 2);
            //残量チェック
            if ((MyPosition + rdByte) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new int[0];
            }
            try
            {
                Aary = new int[Num];
                IntPtr pAary;
                pAary = new System.IntPtr((void*)(pMem + (int)MyPosition));
                Marshal.Copy(pAary, Aary, 0, Num);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + rdByte;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new int[0];
        }
        /// <summary>
        /// <para>現在のメモリーポジションから倍長整数の配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>    
        unsafe public virtual long[] GetInt64Array()
        {
            int Num;
            //倍長整数配列
            long[] Aary;
            //厳密な読み込みバイト数
            long rdByte;
            if (MyHasError || pMem == null)
            {
                return new long[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new long[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new long[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new long[0];
            }
            // Eight bytes per element: a count of 2 needs 16 payload bytes, 20 with the prefix.
            rdByte = ((long)Num << 3);
            //残量チェック
            if ((MyPosition + rdByte) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new long[0];
            }
            try
            {
                Aary = new long[Num];
                IntPtr pAary;
                pAary = new System.IntPtr((void*)(pMem + (int)MyPosition));
                Marshal.Copy(pAary, Aary, 0, Num);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + rdByte;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new long[0];
        }

        /// <summary>
        /// <para>現在のメモリーポジションからバイトの配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>    
        unsafe public virtual byte[] GetByteArray()
        {
            int Num;
            //バイト配列
            byte[] Aary;
            //厳密な読み込みバイト数
            long rdByte;
            if (MyHasError || pMem == null)
            {
                return new byte[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new byte[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new byte[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new byte[0];
            }
            // One byte per element, so the byte total equals the count.
            rdByte = ((long)Num);
            //残量チェック
            if ((MyPosition + rdByte) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new byte[0];
            }
            try
            {
                Aary = new byte[Num];
                IntPtr pAary;
                pAary = new System.IntPtr((void*)(pMem + (int)MyPosition));
                Marshal.Copy(pAary, Aary, 0, Num);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + rdByte;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new byte[0];
        }

        /// <summary>
        /// <para>現在のメモリーポジションから文字の配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>    
        unsafe public virtual char[] GetWCharArray()
        {
            int Num;
            //文字配列
            char[] Aary;
            //厳密な読み込みバイト数
            long rdByte;
            if (MyHasError || pMem == null)
            {
                return new char[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new char[0];
            }
            if (Num < -1)
            {
                //マイナス値が取られたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new char[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new char[0];
            }
            // Each UTF-16 code unit goes into its own char without any string decoding, so a
            // surrogate pair takes two elements.
            rdByte = ((long)Num << 1);
            //残量チェック
            if ((MyPosition + rdByte) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new char[0];
            }
            try
            {
                Aary = new char[Num];
                IntPtr pAary;
                pAary = new System.IntPtr((void*)(pMem + (int)MyPosition));
                Marshal.Copy(pAary, Aary, 0, Num);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + rdByte;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new char[0];
        }

        /// <summary>
        /// <para>現在のメモリーポジションから符号なし短精度整数の配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>
        unsafe public virtual ushort[] GetUInt16Array()
        {
            int Num;
            ushort[] Aary;
            int i;
            ushort* i16;
            if (MyHasError || pMem == null)
            {
                return new ushort[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new ushort[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new ushort[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new ushort[0];
            }
            // Byte total is the count shifted left by one; a count of 3 with the cursor at 4 in a
            // 10-byte block needs offset 10, which still passes.
            if (MyPosition + ((long)Num << 1) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new ushort[0];
            }
            try
            {
                Aary = new ushort[Num];
                //速度優先でポインタ処理
                i16 = (ushort*)(pMem + (int)MyPosition);
                // Marshal.Copy has no ushort[] overload, so elements are copied through a typed
                // pointer and the cursor moves after the loop ends.
                for (i = 0; i < Num; i += 1)
                {
                    Aary[i] = i16[0];
                    i16 += 1;
                }
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + ((long)Num << 1);
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new ushort[0];
        }

        /// <summary>
        /// <para>現在のメモリーポジションから符号なし整数の配列を読み込む、
        ///       読み込みポジションは読み込んだ分進む</para>
        /// </summary>    
        unsafe public virtual uint[] GetUInt32Array()
        {
            int Num;
            //符号なし整数配列
            uint[] Aary;
            int i;
            uint* i32;
            if (MyHasError || pMem == null)
            {
                return new uint[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new uint[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new uint[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new uint[0];
            }
            // Four bytes per element; the same total is used again below to move the cursor.
            if (MyPosition + ((long)Num << 2) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new uint[0];
            }
            try
            {
                Aary = new uint[Num];
                //速度優先でポインタ処理
                i32 = (uint*)(pMem + (int)MyPosition);
                // Marshal.Copy has no uint[] overload, so a pointer loop copies each element.
                for (i = 0; i < Num; i += 1)
                {
                    Aary[i] = i32[0];
                    i32 += 1;
                }
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + ((long)Num << 2);
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new uint[0];
        }

        
        unsafe public virtual ulong[] GetUInt64Array()
        {
            int Num;
            //符号なし倍長整数配列
            ulong[] Aary;
            int i;
            ulong* i64;
            if (MyHasError || pMem == null)
            {
                return new ulong[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new ulong[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new ulong[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new ulong[0];
            }
            // Eight bytes per element; a count of 2 needs 16 payload bytes after the prefix.
            if (MyPosition + ((long)Num << 3) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new ulong[0];
            }
            try
            {
                Aary = new ulong[Num];
                //速度優先でポインタ処理
                i64 = (ulong*)(pMem + (int)MyPosition);
                // Marshal.Copy has no ulong[] overload, so a pointer loop copies each element.
                for (i = 0; i < Num; i += 1)
                {
                    Aary[i] = i64[0];
                    i64 += 1;
                }
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + ((long)Num << 3);
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new ulong[0];
        }

        
        unsafe public virtual float[] GetSingleArray()
        {
            int Num;
            //単精度小数配列
            float[] Aary;
            //厳密な読み込みバイト数
            long rdByte;
            if (MyHasError || pMem == null)
            {
                return new float[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new float[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new float[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new float[0];
            }
            // Four bytes per element, copied as raw IEEE 754 bits by Marshal.Copy.
            rdByte = ((long)Num << 2);
            //残量チェック
            if ((MyPosition + rdByte) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new float[0];
            }
            try
            {
                Aary = new float[Num];
                IntPtr pAary;
                pAary = new System.IntPtr((void*)(pMem + (int)MyPosition));
                Marshal.Copy(pAary, Aary, 0, Num);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + rdByte;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new float[0];
        }

        
        unsafe public virtual double[] GetDoubleArray()
        {
            int Num;
            //倍精度小数配列
            double[] Aary;
            //厳密な読み込みバイト数
            long rdByte;
            if (MyHasError || pMem == null)
            {
                return new double[0];
            }
            //配列要素数を調べる
            Num = GetInt32();
            if (MyHasError)
            {
                return new double[0];
            }
            if (Num < -1)
            {
                //マイナス値が取れられたらエラー判定する
                MyHasError = true;
                MyPosition = 0;
                return new double[0];
            }
            if (Num == -1)
            {
                //NULL配列
                return null;
            }
            if (Num == 0)
            {
                //空配列
                return new double[0];
            }
            // Eight bytes per element, copied as raw IEEE 754 bits by Marshal.Copy.
            rdByte = ((long)Num << 3);
            //残量チェック
            if ((MyPosition + rdByte) > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return new double[0];
            }
            try
            {
                Aary = new double[Num];
                IntPtr pAary;
                pAary = new System.IntPtr((void*)(pMem + (int)MyPosition));
                Marshal.Copy(pAary, Aary, 0, Num);
                //読み込んだ分のポジションを進める
                MyPosition = MyPosition + rdByte;
                return Aary;
            }
            catch (Exception)
            {
            }
            MyHasError = true;
            MyPosition = 0;
            return new double[0];
        }

        /// <summary>
        /// <para>現在のメモリーポジションからByteSizeバイトをMemory + Offsetへ写す、
        ///       読み込みポジションはByteSize進む</para>
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public virtual unsafe bool GetMemory(IntPtr Memory, long Offset, long ByteSize)
        {
            if (MyHasError || pMem == null)
            {
                return false;
            }
            // Copies raw bytes from the cursor to Memory plus Offset. A ByteSize of 0 copies
            // nothing and returns true with the cursor unchanged.
            long Cursor = MyPosition;
            long Next = Cursor + ByteSize;
            // A negative ByteSize fails in the same way as a read past the end: the error flag is
            // set and the cursor rewinds.
            if (ByteSize < 0 || Next > MySize)
            {
                MyHasError = true;
                MyPosition = 0;
                return false;
            }
            // The destination size passed to Buffer.MemoryCopy is ByteSize itself, so the caller
            // must make sure Memory plus Offset has room for ByteSize bytes.
            Buffer.MemoryCopy(pMem + Cursor, (byte*)Memory.ToPointer() + Offset, ByteSize, ByteSize);
            MyPosition = Next;
            return true;
        }

        #endregion Method
        #region Objects
        [HandleProcessCorruptedStateExceptions]
        virtual protected void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            // Both branches end in Release, so an owned block is freed whether disposal comes from
            // Dispose() or from the finalizer. A second call finds pMem null and frees nothing.
            if (disposing)
            {
                OnDestruct();
            }
            else
            {
                OnFinalize();
            }
        }
        
        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization after Release stops the finalizer from running the same
            // cleanup again.
            GC.SuppressFinalize(this);
        }
        #endregion Objects
    }
}
