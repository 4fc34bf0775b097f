/*
 * Queries the running Windows version once, in the static constructor, and keeps the raw
 * GetVersionExW fields and a 64-bit flag in static fields. It then classifies the release into an
 * IOVersionWindow value from its major and minor numbers and its product type. Every property only
 * returns these cached values. IsEqual compares the classified release and service pack against a
 * requested minimum.
 */
using System;
using System.Runtime.InteropServices;

namespace IOSystem
{
    public class IOVersionInfo
    {
        /// <summary>
        /// Stays false when GetVersionExW fails, with every other version field at its default and
        /// WindowVersion at 0.
        /// </summary>
        private static bool MyHasVersion = false;
        private static bool MyHas64BitWindows = false;
        private static uint MyMajorVersion = 0;
        private static uint MyMinorVersion = 0;
        private static uint MyBuildNumber = 0;
        private static uint MyPlatformId = 0;
        private static string MyCSDVersion = null;
        private static ushort MyServicePackMajor = 0;
        private static ushort MyServicePackMinor = 0;
        private static ushort MySuiteMask = 0;
        private static byte MyProductType = 0;
        private static IOVersionWindow MyWindowVersion = 0;

        /// <summary>
        /// Reads the running version once, and names it by its numbers and product type.
        /// </summary>
        static unsafe IOVersionInfo()
        {
            int Wow64 = 0;
            // An 8-byte pointer means a 64-bit process and so a 64-bit system; a 32-bit process
            // reports 64-bit Windows only when IsWow64Process succeeds and flags it as running
            // under WOW64.
            MyHas64BitWindows = IntPtr.Size == 8 || (NativeMethods.IsWow64Process(NativeMethods.GetCurrentProcess(), &Wow64) != 0 && Wow64 != 0);

            _OSVERSIONINFOEXW Info = default(_OSVERSIONINFOEXW);
            // The size field must be set before the call so the extended structure, with its
            // service pack, suite and product fields, is filled.
            Info.dwOSVersionInfoSize = (uint)sizeof(_OSVERSIONINFOEXW);
            if (NativeMethods.GetVersionExW(&Info) == 0) { return; }

            MyMajorVersion = Info.dwMajorVersion;
            MyMinorVersion = Info.dwMinorVersion;
            MyBuildNumber = Info.dwBuildNumber;
            MyPlatformId = Info.dwPlatformId;
            // The CSD buffer is read up to its first null character.
            MyCSDVersion = new string(Info.szCSDVersion);
            MyServicePackMajor = Info.wServicePackMajor;
            MyServicePackMinor = Info.wServicePackMinor;
            MySuiteMask = Info.wSuiteMask;
            MyProductType = Info.wProductType;
            MyHasVersion = true;

            bool Workstation = Info.wProductType == (byte)IOVersionProduct.Workstation;
            // Major and minor are packed as major*100+minor, e.g. 6.1 gives 601 and 10.0 gives
            // 1000, so each release needs one comparison.
            uint Version = MyMajorVersion * 100 + MyMinorVersion;
            // Versions below 5 become WinLower, and any unlisted version, e.g. 5.3 or 10.1,
            // becomes WinHigher; 6.2 and 6.3 workstations both map to Win8.
            if (MyMajorVersion < 5) { MyWindowVersion = IOVersionWindow.WinLower; }
            else if (Version == 500) { MyWindowVersion = IOVersionWindow.Win2000; }
            else if (Version == 501) { MyWindowVersion = IOVersionWindow.WinXP; }
            else if (Version == 502)
            {
                // 89 is SM_SERVERR2.
                if (Workstation) { MyWindowVersion = IOVersionWindow.WinXP; }
                else if ((MySuiteMask & 0x8000) != 0) { MyWindowVersion = IOVersionWindow.WinServerHome; }
                else if (NativeMethods.GetSystemMetrics(89) != 0) { MyWindowVersion = IOVersionWindow.WinServer2003R2; }
                else { MyWindowVersion = IOVersionWindow.WinServer2003; }
            }
            else if (Version == 600) { MyWindowVersion = Workstation ? IOVersionWindow.WinVista : IOVersionWindow.WinServer2008; }
            else if (Version == 601) { MyWindowVersion = Workstation ? IOVersionWindow.Win7 : IOVersionWindow.WinServer2008R2; }
            else if (Version == 602) { MyWindowVersion = Workstation ? IOVersionWindow.Win8 : IOVersionWindow.WinServer2012; }
            else if (Version == 603) { MyWindowVersion = Workstation ? IOVersionWindow.Win8 : IOVersionWindow.WinServer2012R2; }
            else if (MyMajorVersion < 10) { MyWindowVersion = IOVersionWindow.WinHigher; }
            else if (Version == 1000) { MyWindowVersion = Workstation ? IOVersionWindow.Win10 : IOVersionWindow.WinServer2016; }
            else { MyWindowVersion = IOVersionWindow.WinHigher; }
        }

        public static bool HasVersion
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return MyHasVersion; }
        }

        public static bool Has64BitWindows
        {
            [return: MarshalAs(UnmanagedType.U1)]
            get { return MyHas64BitWindows; }
        }

        public static IOVersionWindow WindowVersion
        {
            get { return MyWindowVersion; }
        }

        public static uint MajorVersion
        {
            get { return MyMajorVersion; }
        }

        public static uint MinorVersion
        {
            get { return MyMinorVersion; }
        }

        public static uint BuildNumber
        {
            get { return MyBuildNumber; }
        }

        public static uint PlatformId
        {
            get { return MyPlatformId; }
        }

        public static string CSDVersion
        {
            get { return MyCSDVersion; }
        }

        public static ushort ServicePackMajor
        {
            get { return MyServicePackMajor; }
        }

        public static ushort ServicePackMinor
        {
            get { return MyServicePackMinor; }
        }

        public static IOVersionSuite SuiteMask
        {
            get { return (IOVersionSuite)MySuiteMask; }
        }

        public static IOVersionProduct ProductType
        {
            get { return (IOVersionProduct)MyProductType; }
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsEqual(IOVersionWindow Type, int ServicePack)
        {
            // Compares enum values by number, so a classified release with a greater value passes
            // whatever its service pack. Only an equal release checks ServicePack: Win7 with SP1
            // passes IsEqual(Win7, 1) and fails IsEqual(Win7, 2).
            if (MyWindowVersion < Type) { return false; }
            if (MyWindowVersion > Type) { return true; }
            if (MyWindowVersion == Type && MyServicePackMajor < ServicePack) { return false; }

            return true;
        }
    }
}
