/*
 * Reads Windows shortcut (.lnk) files through the shell link COM object. It exposes each link's
 * target, arguments, description, working directory, icon, hot key and show command as settable
 * properties. Load fills the fields from one file. GetDesktopLinks and GetDesktopLink run Load
 * over every .lnk file in the user or all-users desktop folder supplied by IOSpecialFolderInfo.
 * The static IsHotKey/MakeHotKey and IsShowCmd/MakeShowCmd pairs check and normalize text forms of
 * a hot key and a show command. IShellLinkW and IPersistFile are the two interface views that Load
 * casts its single COM object to.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace IOSystem
{
    public partial class IOLink
    {
        private string MyName;
        private string MyLinkPath;
        private string MyPath;
        private string MyArguments;
        private string MyDescription;
        private string MyWorkingDirectory;
        private string MyIconLocation;
        private int MyIconIndex;
        /// <summary>
        /// Packed hot key word: the low byte holds the key code read by HotKey and HotKeyEnum, and
        /// the high byte holds the modifier flags written by HotKeyFlags.
        /// </summary>
        private ushort MyHotKey;
        private IOLinkShowCmd MyShowCmd;

        public string Name
        {
            get { return MyName; }
            set { MyName = value; }
        }

        public string LinkPath
        {
            get { return MyLinkPath; }
            set { MyLinkPath = value; }
        }

        public string Path
        {
            get { return MyPath; }
            set { MyPath = value; }
        }

        public string Arguments
        {
            get { return MyArguments; }
            set { MyArguments = value; }
        }

        public string Description
        {
            get { return MyDescription; }
            set { MyDescription = value; }
        }

        public string WorkingDirectory
        {
            get { return MyWorkingDirectory; }
            set { MyWorkingDirectory = value; }
        }

        public string IconLocation
        {
            get { return MyIconLocation; }
            set { MyIconLocation = value; }
        }

        public int IconIndex
        {
            get { return MyIconIndex; }
            set { MyIconIndex = value; }
        }

        /// <summary>
        /// Text form of IconIndex; any null, empty or non-numeric value sets the index to 0, so
        /// "abc" and "" both give 0 while "3" gives 3.
        /// </summary>
        public string IconString
        {
            get { return (MyIconIndex.ToString()); }
            set
            {
                if (value == null || value == string.Empty)
                {
                    this.MyIconIndex = 0;
                    return;
                }

                int i = 0;
                if (int.TryParse(value, out i))
                {
                    this.MyIconIndex = i;
                }
                else
                {
                    this.MyIconIndex = 0;
                }
            }
        }

        public byte HotKey
        {
            get { return ((byte)this.MyHotKey); }
        }

        public Keys HotKeyEnum
        {
            get { return ((Keys)((byte)this.MyHotKey)); }
        }

        public IOLinkHotKey HotKeyFlags
        {
            set
            {
                // Clears the old high byte while keeping the key code, then shifts the flags into
                // bits 8 to 15; e.g. key 0x41 with a flag value of 2 becomes 0x0241.
                MyHotKey &= (ushort)0xFF;
                MyHotKey |= (ushort)((ushort)value << 8);
            }
        }

        public IOLinkShowCmd ShowCmd
        {
            get { return MyShowCmd; }
            set { MyShowCmd = value; }
        }

        public string ShowCmdString
        {
            get
            {
                // Nothing maps to the empty string so the value round-trips with the setter, which
                // turns empty text back into Nothing.
                if (MyShowCmd == IOLinkShowCmd.Nothing)
                {
                    return (string.Empty);
                }

                return (MyShowCmd.ToString());
            }

            set
            {
                if (value == null || value == string.Empty)
                {
                    this.MyShowCmd = IOLinkShowCmd.Nothing;
                    return;
                }

                try
                {
                    // Enum.Parse is case-sensitive here, so a name must match an IOLinkShowCmd
                    // member exactly; any parse failure falls back to Nothing instead of throwing.
                    this.MyShowCmd = (IOLinkShowCmd)Enum.Parse(typeof(IOLinkShowCmd), value);
                }
                catch (Exception)
                {
                    this.MyShowCmd = IOLinkShowCmd.Nothing;
                }
            }
        }

        /// <summary>
        /// Reads a .lnk file through the shell's link object; false when it cannot be read.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public unsafe bool Load(string LinkPath)
        {
            // An empty path fails before any COM object is created, leaving all fields untouched.
            if (LinkPath == null || LinkPath == string.Empty) { return false; }

            // CLSID_ShellLink and IID_IShellLinkW; 1 is CLSCTX_INPROC_SERVER.
            Guid MyClassID = new Guid("00021401-0000-0000-C000-000000000046");
            Guid MyInterfaceID = typeof(IShellLinkW).GUID;
            void* pLink = null;
            // A failed HRESULT and a null pointer both return false with no object to release.
            if (NativeMethods.CoCreateInstance(&MyClassID, null, 1, &MyInterfaceID, &pLink) != 0 || pLink == null) { return false; }

            // The runtime callable wrapper holds its own reference, so the raw reference from
            // CoCreateInstance is released at once; the wrapper's reference is dropped by
            // ReleaseComObject in the finally block.
            object MyObject = Marshal.GetObjectForIUnknown((IntPtr)pLink);
            Marshal.Release((IntPtr)pLink);
            try
            {
                // 0 is STGM_READ.
                if (((IPersistFile)MyObject).Load(LinkPath, 0) != 0) { return false; }
                // The cast queries the same COM object for IShellLinkW; a failed cast throws and
                // lands in the catch.
                IShellLinkW MyShellLink = (IShellLinkW)MyObject;
                // INFOTIPSIZE characters, enough for every text of a link.
                char* pText = stackalloc char[1024];
                // MyValue first receives the icon index and is then reused for the show command,
                // so MyIconIndex must be copied from it before GetShowCmd runs.
                int MyValue = 0;
                ushort MyKey = 0;

                // One buffer serves every getter; new string(char*) stops at the first null, and a
                // failed getter yields an empty string instead of failing the whole load.
                MyPath = (MyShellLink.GetPath(pText, 1024, null, 0) == 0) ? new string(pText) : string.Empty;
                MyArguments = (MyShellLink.GetArguments(pText, 1024) == 0) ? new string(pText) : string.Empty;
                MyDescription = (MyShellLink.GetDescription(pText, 1024) == 0) ? new string(pText) : string.Empty;
                MyWorkingDirectory = (MyShellLink.GetWorkingDirectory(pText, 1024) == 0) ? new string(pText) : string.Empty;
                MyIconLocation = (MyShellLink.GetIconLocation(pText, 1024, &MyValue) == 0) ? new string(pText) : string.Empty;
                MyIconIndex = MyValue;
                MyHotKey = (MyShellLink.GetHotkey(&MyKey) == 0) ? MyKey : (ushort)0;
                MyShowCmd = (MyShellLink.GetShowCmd(&MyValue) == 0) ? (IOLinkShowCmd)MyValue : IOLinkShowCmd.Nothing;
            }
            catch (Exception)
            {
                // An exception part way through returns false but leaves the fields already
                // assigned holding their new values; LinkPath and Name are set only on success.
                return false;
            }
            finally
            {
                // Runs on every exit from the try block, including the early return after a failed
                // IPersistFile.Load.
                Marshal.ReleaseComObject(MyObject);
            }

            MyLinkPath = LinkPath;
            // For example, C:\Users\Public\Desktop\Editor.lnk gives the name Editor.
            MyName = System.IO.Path.GetFileNameWithoutExtension(LinkPath);
            return true;
        }

        /// <summary>
        /// Returns null when the desktop folder is unknown or holds no .lnk files. Otherwise it
        /// returns only the links that loaded, so the array can be empty when every Load fails.
        /// </summary>
        public static IOLink[] GetDesktopLinks([MarshalAs(UnmanagedType.U1)] bool UseAllUser)
        {
            string MyPath;

            if (UseAllUser == true)
            {
                MyPath = IOSpecialFolderInfo.CommonDesktop;
            }
            else
            {
                MyPath = IOSpecialFolderInfo.Desktop;
            }

            if (MyPath == null) { return (null); }
            string[] MyLinkFiles = Directory.GetFiles(MyPath, "*.lnk");

            if (MyLinkFiles == null || MyLinkFiles.Length == 0)
            {
                return (null);
            }

            List<IOLink> MyLinks = new List<IOLink>();

            for (int i = 0; i < MyLinkFiles.Length; i += 1)
            {
                string MyLinkPath = MyLinkFiles[i];
                IOLink MyLink = new IOLink();
                if (MyLink.Load(MyLinkPath))
                {
                    MyLinks.Add(MyLink);
                }
            }

            return (MyLinks.ToArray());
        }

        /// <summary>
        /// Finds the first link, in Directory.GetFiles order, whose target path equals Path by
        /// ordinal, case-sensitive comparison; returns null when none matches or the folder is
        /// unknown or empty.
        /// </summary>
        public static IOLink GetDesktopLink([MarshalAs(UnmanagedType.U1)] bool UseAllUser, string Path)
        {
            string MyPath;

            if (UseAllUser == true)
            {
                MyPath = IOSpecialFolderInfo.CommonDesktop;
            }
            else
            {
                MyPath = IOSpecialFolderInfo.Desktop;
            }

            if (MyPath == null) { return (null); }
            string[] MyLinkFiles = Directory.GetFiles(MyPath, "*.lnk");

            if (MyLinkFiles == null || MyLinkFiles.Length == 0) { return (null); }

            for (int i = 0; i < MyLinkFiles.Length; i += 1)
            {
                string MyLinkPath = MyLinkFiles[i];
                IOLink MyLink = new IOLink();
                if (MyLink.Load(MyLinkPath) == true && MyLink.MyPath == Path)
                {
                    return (MyLink);
                }
            }

            return (null);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsHotKey(string Value)
        {
            if (Value == null || Value == string.Empty) { return (true); }
            // Each part separated by '+' must name either an IOLinkHotKey flag or a Keys value;
            // empty parts from doubled '+' are dropped.
            string[] Modifiers = Value.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);

            Keys MyKey = Keys.None;

            for (int i = 0; i < Modifiers.Length; i += 1)
            {
                string MyMod = Modifiers[i];

                try
                {
                    // A part that parses as a modifier flag is accepted and skipped; only
                    // otherwise is it tried as a key.
                    IOLinkHotKey MyHKey = (IOLinkHotKey)Enum.Parse(typeof(IOLinkHotKey), MyMod);
                    continue;
                }
                catch (Exception)
                {
                }

                try
                {
                    // A later key name replaces an earlier one, so only the last key counts.
                    MyKey = (Keys)Enum.Parse(typeof(Keys), MyMod);
                }
                catch (Exception)
                {
                    return false;
                }
            }

            // At least one key is required, so "Control+Shift" alone returns false while
            // "Control+A" returns true; empty text was already accepted above as meaning no hot
            // key.
            if (MyKey != Keys.None) { return true; }
            return false;
        }

        /// <summary>
        /// Rebuilds hot key text in a fixed order: modifiers as Alt, Control, Extended, Shift, then
        /// the key name; e.g. "Shift+Control+A" becomes "Control+Shift+A". Any unrecognised part,
        /// or text with neither key nor modifier, yields the empty string.
        /// </summary>
        public static string MakeHotKey(string Value)
        {
            if (Value == null || Value == string.Empty) { return (string.Empty); }
            string[] Modifiers = Value.Split(new char[] { '+' }, StringSplitOptions.RemoveEmptyEntries);
            IOLinkHotKey MyFlags = IOLinkHotKey.Nothing;
            Keys MyKey = Keys.None;

            for (int i = 0; i < Modifiers.Length; i += 1)
            {
                string MyMod = Modifiers[i];

                try
                {
                    MyFlags |= (IOLinkHotKey)Enum.Parse(typeof(IOLinkHotKey), MyMod);
                    continue;
                }
                catch (Exception)
                {
                }

                try
                {
                    MyKey = (Keys)Enum.Parse(typeof(Keys), MyMod);
                }
                catch (Exception)
                {
                    return (string.Empty);
                }
            }

            if (MyKey == Keys.None && MyFlags == IOLinkHotKey.Nothing) { return (string.Empty); }
            string MyHKey = string.Empty;
            
            if ((MyFlags & IOLinkHotKey.Alt) != 0)
            {
                if (MyHKey != string.Empty) { MyHKey += "+"; }
                MyHKey += "Alt";
            }

            if ((MyFlags & IOLinkHotKey.Control) != 0)
            {
                if (MyHKey != string.Empty) { MyHKey += "+"; }
                MyHKey += "Control";
            }

            if ((MyFlags & IOLinkHotKey.Extended) != 0)
            {
                if (MyHKey != string.Empty) { MyHKey += "+"; }
                MyHKey += "Extended";
            }
            
            if ((MyFlags & IOLinkHotKey.Shift) != 0)
            {
                if (MyHKey != string.Empty) { MyHKey += "+"; }
                MyHKey += "Shift";
            }

            if (MyHKey != string.Empty) { MyHKey += "+"; }
            MyHKey += MyKey.ToString();

            return (MyHKey);
        }

        /// <summary>
        /// Empty text is valid and means no show command; anything else must parse as an
        /// IOLinkShowCmd name.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsShowCmd(string Value)
        {
            if (Value == null || Value == string.Empty)
            {
                return (true);
            }

            try
            {
                IOLinkShowCmd MyCmd = (IOLinkShowCmd)Enum.Parse(typeof(IOLinkShowCmd), Value);
                return true;
            }
            catch (Exception)
            {
                return (false);
            }
        }

        /// <summary>
        /// Normalizes show command text to the member name; empty, unparsable and Nothing all give
        /// the empty string, the same form the ShowCmdString getter produces.
        /// </summary>
        public static string MakeShowCmd(string Value)
        {
            if (Value == null || Value == string.Empty) { return (string.Empty); }
            IOLinkShowCmd MyCmd = IOLinkShowCmd.Nothing;

            try
            {
                MyCmd = (IOLinkShowCmd)Enum.Parse(typeof(IOLinkShowCmd), Value);
            }
            catch (Exception)
            {
                return (string.Empty);
            }

            if (MyCmd == IOLinkShowCmd.Nothing)
            {
                return (string.Empty);
            }
            else
            {
                return (MyCmd.ToString());
            }
        }
    }

    /// <summary>
    /// The shell link object's interface, every slot in vtable order.
    /// </summary>
    [ComImport, Guid("000214F9-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal unsafe interface IShellLinkW
    {
        [PreserveSig] int GetPath(char* pszFile, int cch, _WIN32_FIND_DATAW* pfd, uint fFlags);
        [PreserveSig] int GetIDList(void** ppidl);
        [PreserveSig] int SetIDList(void* pidl);
        [PreserveSig] int GetDescription(char* pszName, int cch);
        [PreserveSig] int SetDescription(char* pszName);
        [PreserveSig] int GetWorkingDirectory(char* pszDir, int cch);
        [PreserveSig] int SetWorkingDirectory(char* pszDir);
        [PreserveSig] int GetArguments(char* pszArgs, int cch);
        [PreserveSig] int SetArguments(char* pszArgs);
        [PreserveSig] int GetHotkey(ushort* pwHotkey);
        [PreserveSig] int SetHotkey(ushort wHotkey);
        [PreserveSig] int GetShowCmd(int* piShowCmd);
        [PreserveSig] int SetShowCmd(int iShowCmd);
        [PreserveSig] int GetIconLocation(char* pszIconPath, int cch, int* piIcon);
        [PreserveSig] int SetIconLocation(char* pszIconPath, int iIcon);
        [PreserveSig] int SetRelativePath(char* pszPathRel, uint dwReserved);
        [PreserveSig] int Resolve(void* hwnd, uint fFlags);
        [PreserveSig] int SetPath(char* pszFile);
    }

    /// <summary>
    /// IPersistFile, with the IPersist slot before its own.
    /// </summary>
    [ComImport, Guid("0000010B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal unsafe interface IPersistFile
    {
        [PreserveSig] int GetClassID(Guid* pClassID);
        [PreserveSig] int IsDirty();
        [PreserveSig] int Load([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, uint dwMode);
        [PreserveSig] int Save([MarshalAs(UnmanagedType.LPWStr)] string pszFileName, int fRemember);
        [PreserveSig] int SaveCompleted([MarshalAs(UnmanagedType.LPWStr)] string pszFileName);
        [PreserveSig] int GetCurFile(char** ppszFileName);
    }
}
