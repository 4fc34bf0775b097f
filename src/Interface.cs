using System;


using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Security;

namespace IOSystem
{
	#region 二进制操作接口

	/// <summary>
	/// Values must be read in the same order and with the same types used to write them. The file
	/// carries no per-value type tags, so a mismatched read gives wrong values rather than an
	/// error. After a failure, check HasError together with LastID and LastMessage.
	/// </summary>
	public interface IIOBinaryReader
	{
		/// <summary>
		/// U1 marshals each bool as a single byte, 1 for true and 0 for false, instead of the
		/// four-byte default.
		/// </summary>
		bool HasOpen { [return: MarshalAs(UnmanagedType.U1)] get; }//*** 检查是否打开 *** ////
		bool HasError { [return: MarshalAs(UnmanagedType.U1)] get; }//*** 检查是否有异常 *** ////
		bool HasEndOfFile { [return: MarshalAs(UnmanagedType.U1)] get; }//*** 检查文件是否结束 *** ////

		int LastID { get; set; }//*** 最后错误ID *** ////
		string LastMessage { get; set; }//*** 最后错误 *** ////

		long Size { get; }//*** 获取大小 *** ////
		long Position { get; }//*** 获取位置 *** ////

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPosition(long Position);//*** 修改位置 *** ////

		void Release();//*** 释放 *** ////

		void Close();//*** 关闭文件 *** ////

		byte GetUInt8();//*** 读取: UInt8 *** ////

		UInt16 GetUInt16();//*** 读取: UInt16 *** ////

		UInt32 GetUInt32();//*** 读取: UInt32 *** ////

		UInt64 GetUInt64();//*** 读取: UInt64 *** ////

		SByte GetInt8();//*** 读取: Int8 *** ////

		Int16 GetInt16();//*** 读取: Int16 *** ////

		Int32 GetInt32();//*** 读取: Int32 *** ////

		Int64 GetInt64();//*** 读取: Int64 *** ////

		[return: MarshalAs(UnmanagedType.U1)]
		bool GetBoolean();//*** 读取: Boolean *** ////

		/// <summary>
		/// U2 keeps the char as a 2-byte UTF-16 unit.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U2)]
		char GetWChar();//*** 读取: WChar *** ////

		Single GetSingle();//*** 读取: Single *** ////

		double GetDouble();//*** 读取: Double *** ////

		string GetString();//*** 读取: String *** ////

		/// <summary>
		/// The caller supplies the length because SetStringChar takes no length. The reader has to
		/// learn it from somewhere else, such as a value stored just before the string.
		/// </summary>
		string GetStringChar(int Length);//*** 读取: String *** ////

		string GetStringWChar(int Length);//*** 读取: String *** ////

		string GetStringFormat();//*** 读取: String *** ////

		string GetStringFourChar();//*** 读取: String *** ////

		Padding GetPadding();//*** 读取:Padding *** ////

		/// <summary>
		/// Reads four signed bytes, so each side is limited to -128 to 127. The Int16 form reads
		/// eight bytes with a range of -32768 to 32767.
		/// </summary>
		Padding GetPaddingFromSByte();//*** 读取:Padding From SByte[4] *** ////

		Padding GetPaddingFromInt16();//*** 读取:Padding From Int16[4] *** ////

		Rectangle GetRectangle();//*** 读取:Rectangle *** ////

		Rectangle GetRectangleFromSByte();//*** 读取:Rectangle From SByte[4] *** ////

		Rectangle GetRectangleFromInt16();//*** 读取:Rectangle From Int16[4] *** ////

		Size GetSize();//*** 读取:Size *** ////

		Size GetSizeFromSByte();//*** 读取:Size From SByte[2] *** ////

		Size GetSizeFromInt16();//*** 读取:Size From Int16[2] *** ////

		Point GetPoint();//*** 读取:Point *** ////

		Point GetPointFromSByte();//*** 读取:Point From SByte[2] *** ////

		Point GetPointFromInt16();//*** 读取:Point From Int16[2] *** ////

		Font GetFont();//*** 读取:Font ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool GetMemory(IntPtr Memory, long Offset, long ByteSize);//*** 读取:底层结构 *** ////

		/// <summary>
		/// The array methods must be matched with the writer method for the same element type.
		/// </summary>
		SByte[] GetInt8Array(); //*** 读取:Array Int8 *** ////

		Int16[] GetInt16Array(); //*** 读取:Array Int16 *** ////

		Int32[] GetInt32Array(); //*** 读取:Array Int32 *** ////

		Int64[] GetInt64Array(); //*** 读取:Array Int64 *** ////

		Byte[] GetByteArray(); //*** 读取:Array Byte *** ////

		char[] GetWCharArray(); //*** 读取:Array WChar *** ////

		UInt16[] GetUInt16Array(); //*** 读取:Array UInt16 *** ////

		UInt32[] GetUInt32Array(); //*** 读取:Array UInt32 *** ////

		UInt64[] GetUInt64Array(); //*** 读取:Array UInt64 *** ////

		Single[] GetSingleArray(); //*** 读取:Array Single *** ////

		double[] GetDoubleArray(); //*** 读取:Array Double *** ////
	}

	/// <summary>
	/// This is the writing side of IIOBinaryReader. Every Set call here has a matching Get call,
	/// and both must use the same order and the same width.
	/// </summary>
	public interface IIOBinaryWriter
	{
		bool HasOpen { [return: MarshalAs(UnmanagedType.U1)] get; }//*** 检查是否打开 *** ////
		bool HasError { [return: MarshalAs(UnmanagedType.U1)] get; }//*** 检查是否有异常 *** ////

		int LastID { get; set; }//*** 最后错误ID ***//
		string LastMessage { get; set; }//*** 最后错误 ***//

		long Size { get; }//*** 获取大小 ***//
		long Position { get; }//*** 获取位置 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool FlushBuffers();//*** 将所有缓存数据写入到占有该句柄的设备 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPosition(long Position);//*** 修改位置 ***//

		/// <summary>
		/// Delete removes the file being written. Release frees the writer itself.
		/// </summary>
		void Delete();//*** 删除 ***//

		void Release();//*** 释放 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool Close();//*** 关闭文件 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetUInt8(byte Value);//*** 写入:UInt8 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetUInt16(UInt16 Value);//*** 写入:UInt16 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetUInt32(UInt32 Value);//*** 写入:UInt32 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetUInt64(UInt64 Value);//*** 写入:UInt64  ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt8(SByte Value);//*** 写入:Int8 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt16(Int16 Value);//*** 写入:Int16 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt32(Int32 Value);//*** 写入:Int32 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt64(Int64 Value);//*** 写入:Int64 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetBoolean([MarshalAs(UnmanagedType.U1)]bool Value);//*** 写入:Boolean ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetWChar([MarshalAs(UnmanagedType.U2)]char Value);//*** 写入:WChar ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSingle(Single Value);//*** 写入:Single ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetDouble(double Value);//*** 写入:Double ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetString(string Value);//*** 写入:String ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetStringChar(string Value);//*** 写入:String ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetStringWChar(string Value);//*** 写入:String ***//

		/// <summary>
		/// Returns a one-byte code describing the string. The reader's GetStringFormat depends on
		/// that code to decode what SetStringFormat wrote.
		/// </summary>
		byte GetStringFormatType(string Value);//*** 获取字符串类型 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetStringFormat(string Value);//*** 写入:String ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetStringFourChar(string Value);//*** 写入:String ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPadding(Int32 Left, int Top, int Right, int Bottom);//*** 写入:Padding ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPadding(Padding Value);//*** 写入:Padding ***//

		/// <summary>
		/// The values are passed as int but stored as signed bytes, so only -128 to 127 fits. For
		/// example, 200 cannot be stored.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPaddingToSByte(int Left, int Top, int Right, int Bottom);//*** 写入:Padding To SByte[4] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPaddingToSByte(Padding Value);//*** 写入:Padding To SByte[4] ***//

		/// <summary>
		/// Each value is stored in 16 bits, so only -32768 to 32767 fits.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPaddingToInt16(int Left, int Top, int Right, int Bottom);//*** 写入:Padding To Int16[4] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPaddingToInt16(Padding Value);//*** 写入:Padding To Int16[4] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetRectangle(int X, int Y, int Width, int Height);//*** 写入:Rectangle ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetRectangle(Rectangle Value);//*** 写入:Rectangle ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetRectangleToSByte(int X, int Y, int Width, int Height);//*** 写入:Rectangle To SByte[4] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetRectangleToSByte(Rectangle Value);//*** 写入:Rectangle To SByte[4] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetRectangleToInt16(int X, int Y, int Width, int Height);//*** 写入:Rectangle To Int16[4] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetRectangleToInt16(Rectangle Value);//*** 写入:Rectangle To Int16[4] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSize(int Width, int Height);//*** 写入:Size ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSize(Size Value);//*** 写入:Size ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSizeToSByte(int Width, int Height);//*** 写入:Size To SByte[2] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSizeToSByte(Size Value);//*** 写入:Size To SByte[2] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSizeToInt16(int Width, int Height);//*** 写入:Size To Int16[2] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSizeToInt16(Size Value);//*** 写入:Size To Int16[2] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPoint(int X, int Y);//*** 写入:Point ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPoint(Point Value);//*** 写入:Point ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPointToSByte(int X, int Y);//*** 写入:Point To SByte[2] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPointToSByte(Point Value);//*** 写入:Point To SByte[2] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPointToInt16(int X, int Y);//*** 写入:Point To Int16[2] ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetPointToInt16(Point Value);//*** 写入:Point To Int16[2] ***//

		/// <summary>
		/// Writes the name, size, style and unit that GetFont reads back to rebuild the Font.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool SetFont(string Name, float Size, FontStyle Style, GraphicsUnit Unit);//*** 写入:Font ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetFont(Font Value);//*** 写入:Font ***//

		/// <summary>
		/// Writes ByteSize bytes taken from Memory starting at Offset. It is the counterpart of
		/// GetMemory, and the reader must ask for the same size.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		bool SetMemory(IntPtr Memory, long Offset, long ByteSize);//*** 写入:底层结构 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt8Array(SByte[] ValueArray);//*** 写入:Array SByte ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt16Array(Int16[] ValueArray);//*** 写入:Array Int16 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt32Array(Int32[] ValueArray);//*** 写入:Array Int32 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetInt64Array(Int64[] ValueArray);//*** 写入:Array Int64 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetByteArray(Byte[] ValueArray);//*** 写入:Array Byte ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetWCharArray(char[] ValueArray);//*** 写入:Array WChar ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetUInt16Array(UInt16[] ValueArray);//*** 写入:Array UInt16 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetUInt32Array(UInt32[] ValueArray);//*** 写入:Array UInt32 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetUInt64Array(UInt64[] ValueArray);//*** 写入:Array UInt64 ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetSingleArray(Single[] ValueArray);//*** 写入:Array Single ***//

		[return: MarshalAs(UnmanagedType.U1)]
		bool SetDoubleArray(double[] ValueArray);//*** 写入:Array Double ***//
	}

	#endregion
}
