/*
 * Resolves a fixed set of Windows special folder paths once and serves the cached strings through
 * read-only static properties. The lookups run as static field initializers, in declaration order,
 * when the class is first used. Each value is null when GetFolder cannot resolve the folder, and
 * callers such as IOLink's desktop lookups test for that null.
 */
using Microsoft.Win32;

namespace IOSystem
{
    public partial class IOSpecialFolderInfo
    {
        private static string MyStartMenu = GetFolder(11);
        private static string MyStartMenuPrograms = GetFolder(2);
        private static string MyStartup = GetFolder(7);
        private static string MyDesktop = GetFolder(0);
        private static string MyCommonStartMenu = GetFolder(22);
        private static string MyCommonStartMenuPrograms = GetFolder(23);
        private static string MyCommonStartup = GetFolder(24);
        private static string MyCommonDesktop = GetFolder(25);
        private static string MyProgramFilesX64 = GetFolder(38);
        private static string MyProgramFilesX86 = GetFolder(42);

        /// <summary>
        /// The path of a CSIDL folder, null when Windows has none.
        /// </summary>
        private static unsafe string GetFolder(int Folder)
        {
            // MAX_PATH characters.
            char* Path = stackalloc char[260];
            // A zero return means the shell could not supply the folder, so null is cached instead
            // of an empty path.
            if (NativeMethods.SHGetSpecialFolderPathW(null, Path, Folder, 0) == 0)
            {
                return null;
            }
            // The call null-terminates the buffer, so new string stops at the end of the path.
            return new string(Path);
        }

        public static string ProgramFilesX86
        {
            get { return MyProgramFilesX86; }
        }

        public static string ProgramFilesX64
        {
            get { return MyProgramFilesX64; }
        }

        public static string StartMenu
        {
            get { return MyStartMenu; }
        }

        public static string StartMenuPrograms
        {
            get { return MyStartMenuPrograms; }
        }

        public static string Startup
        {
            get { return MyStartup; }
        }

        public static string Desktop
        {
            get { return MyDesktop; }
        }

        public static string CommonStartMenu
        {
            get { return MyCommonStartMenu; }
        }

        public static string CommonStartMenuPrograms
        {
            get { return MyCommonStartMenuPrograms; }
        }

        public static string CommonStartup
        {
            get { return MyCommonStartup; }
        }

        public static string CommonDesktop
        {
            get { return MyCommonDesktop; }
        }
    }
}
