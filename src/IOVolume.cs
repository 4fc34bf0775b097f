/*
 * Wraps kernel32 volume queries and Path separator values to work on drive roots taken from
 * directory paths. The root-building helpers cut a path at its first volume separator, for example
 * "C:", and may add a directory separator. IsReady, GetTypeFrom and SetName use these helpers,
 * copy the root into unmanaged memory, call the Win32 function, and free the copy on every return
 * path. The separator values are cached in static fields by the static constructor.
 */
using System;

using System.IO;
using System.Runtime.InteropServices;

namespace IOSystem
{
    public class IOVolume
    {
        /// <summary>
        /// Copied once from System.IO.Path, both as chars and as one-character strings, so the path
        /// helpers can append them without converting each time.
        /// </summary>
        static char MyVolumeSeparatorChar;
        static char MyDirectorySeparatorChar;
        static String MyVolumeSeparator;
        static String MyDirectorySeparator;

        [DllImport("kernel32.dll")]
        static extern UInt32 GetLastError();

        [DllImport("kernel32.dll")]
        static extern UInt32 GetLogicalDrives();

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern unsafe UInt32 GetDriveTypeW(char* lpRootPathName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern unsafe int SetVolumeLabelW(char* lpRootPathName, char* lpVolumeName);

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        static extern unsafe int GetVolumeInformationW(char* lpRootPathName, char* lpVolumeNameBuffer, UInt32 nVolumeNameSize,
            UInt32* lpVolumeSerialNumber, UInt32* lpMaximumComponentLength, UInt32* lpFileSystemFlags,
            char* lpFileSystemNameBuffer, UInt32 nFileSystemNameSize);

        public static Boolean IsLastErrorDiskFull
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get
            {
                // Reads the calling thread's last Win32 error code and compares it with 112.
                UInt32 error = GetLastError();

                bool value = error == 112;

                return value;
            }
        }

        public static Char VolumeSeparatorChar
        {
            [return: MarshalAs(UnmanagedType.U2)]
            get
            {
                return MyVolumeSeparatorChar;
            }
        }
        public static Char DirectorySeparatorChar
        {
            [return: MarshalAs(UnmanagedType.U2)]
            get
            {
                return MyDirectorySeparatorChar;
            }
        }

        public static String VolumeSeparator
        {
            get
            {
                return MyVolumeSeparator;
            }
        }
        public static String DirectorySeparator
        {
            get
            {
                return MyDirectorySeparator;
            }
        }

        /// <summary>
        /// Runs before any static member is used, so the separator fields are set before the path
        /// helpers read them.
        /// </summary>
        static IOVolume()
        {
            MyVolumeSeparatorChar = System.IO.Path.VolumeSeparatorChar;
            MyVolumeSeparator = System.IO.Path.VolumeSeparatorChar.ToString();
            MyDirectorySeparatorChar = System.IO.Path.DirectorySeparatorChar;
            MyDirectorySeparator = System.IO.Path.DirectorySeparatorChar.ToString();
        }

        /// <summary>
        /// Returns the text up to and including the first volume separator; on Windows, where that
        /// is ':', "C:\\dir" gives "C:". A path with no separator gets one appended, so "D" gives
        /// "D:". Null gives an empty string.
        /// </summary>
        public static String GetPathRoot(String DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return String.Empty;
            }

            int VolumeSeparatorIndex = DirectoryPath.IndexOf(MyVolumeSeparatorChar);

            // No separator was found, so the whole input is treated as a drive name.
            if (VolumeSeparatorIndex == -1)
            {
                return (DirectoryPath + MyVolumeSeparator);
            }

            String RootPath = DirectoryPath.Substring(0, VolumeSeparatorIndex + 1);
            return RootPath;
        }

        /// <summary>
        /// Same as GetPathRoot but ends with a directory separator, giving "C:\\" for "C:\\dir".
        /// The Win32 volume functions called below take a root in this form.
        /// </summary>
        public static String GetPathRootWithSeparator(String DirectoryPath)
        {
            if (DirectoryPath == null)
            {
                return String.Empty;
            }

            int VolumeSeparatorIndex = DirectoryPath.IndexOf(MyVolumeSeparatorChar);

            if (VolumeSeparatorIndex == -1)
            {
                return (DirectoryPath + MyVolumeSeparator + MyDirectorySeparator);
            }

            String RootPath = DirectoryPath.Substring(0, VolumeSeparatorIndex + 1);
            return (RootPath + MyDirectorySeparator);
        }

        /// <summary>
        /// Reports whether volume information can be read for the path's root, and false for null
        /// or empty input.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean IsReady(String DirectoryPath)
        {
            if (DirectoryPath == null || DirectoryPath == String.Empty)
            {
                return false;
            }

            String RootPath = GetPathRootWithSeparator(DirectoryPath);
            // The root is copied to unmanaged memory as UTF-16; the copy is freed on both return
            // paths.
            IntPtr sPointer = Marshal.StringToHGlobalUni(RootPath);

            unsafe
            {
                // All output buffers are null and their sizes 0, so the call is used only for its
                // success or failure.
                int Ret = GetVolumeInformationW((char *)sPointer.ToPointer(), null, 0, null, null, null, null, 0);

                if (Ret != 0)
                {
                    Marshal.FreeHGlobal(sPointer);
                    return true;
                }
            }

            Marshal.FreeHGlobal(sPointer);
            return false;
        }

        /// <summary>
        /// Returns the raw logical-drive bitmask, in which bit 0 stands for drive A, bit 1 for B,
        /// and so on.
        /// </summary>
        public static UInt32 GetLogicalValue()
        {
            UInt32 Value = GetLogicalDrives();
            return Value;
        }

        /// <summary>
        /// Returns Unknown for null or empty input; otherwise the raw drive-type code is cast
        /// directly to IOSystemVolumeType.
        /// </summary>
        public static IOSystemVolumeType GetTypeFrom(String DirectoryPath)
        {
            if (DirectoryPath == null || DirectoryPath == String.Empty)
            {
                return IOSystemVolumeType.Unknown;
            }

            String RootPath = GetPathRootWithSeparator(DirectoryPath);
            IntPtr sPointer = Marshal.StringToHGlobalUni(RootPath);

            IOSystemVolumeType Value;

            unsafe
            {
                // The cast does not check the code, so the numeric values of the enum must match
                // the Win32 drive-type codes.
                Value = (IOSystemVolumeType)(GetDriveTypeW((char *)sPointer.ToPointer()));
            }

            Marshal.FreeHGlobal(sPointer);
            return Value;
        }

        /// <summary>
        /// Sets the volume label of the path's root and returns false if either argument is null or
        /// empty, or if the call fails.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static Boolean SetName(String DirectoryPath, String Name)
        {
            if (DirectoryPath == null || DirectoryPath == String.Empty)
            {
                return false;
            }
            if (Name == null || Name == String.Empty)
            {
                return false;
            }

            // For example, "C:\\data" becomes the root "C:\\". Both unmanaged strings are freed
            // whether the call succeeds or fails.
            String RootPath = GetPathRootWithSeparator(DirectoryPath);
            IntPtr sPointer1 = Marshal.StringToHGlobalUni(RootPath);
            IntPtr sPointer2 = Marshal.StringToHGlobalUni(Name);

            unsafe
            {
                int Ret = SetVolumeLabelW((char *)sPointer1.ToPointer(), (char *)sPointer2.ToPointer());

                if (Ret != 0)
                {
                    Marshal.FreeHGlobal(sPointer1);
                    Marshal.FreeHGlobal(sPointer2);
                    return true;
                }
            }

            Marshal.FreeHGlobal(sPointer1);
            Marshal.FreeHGlobal(sPointer2);
            return false;
        }
    }
}
