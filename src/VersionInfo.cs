/*
 * Models the string and translation data of a version resource in memory. String entries sit under
 * a language block whose key is eight hex digits: four for the language id, then "04b0". The
 * language setters, whether given a culture name, a CultureInfo or a numeric id, all rebuild that
 * key, and the getters parse its first four digits back. String entries report their key and value
 * sizes as UTF-16 with a terminator. The constructors here leave the internal Offset, OffsetValue
 * and Length fields at zero.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms.VisualStyles;
using System;

namespace IOSystem
{
    /// <summary>
    /// One key/value string entry. Outside code can change the key only through KeyEnum.
    /// </summary>
    public class IOResourceVersionString
    {
        private string MyKey;
        private string MyValue;
        internal uint Offset;
        internal uint OffsetValue;
        internal ushort Length;

        public string Key
        {
            get
            {
                return MyKey;
            }
        }

        /// <summary>
        /// Parses MyKey ignoring case. A key that is not an enum name comes back as Comments, so
        /// reading and then writing KeyEnum replaces such a key with "Comments".
        /// </summary>
        public IOResourceVersionStringKey KeyEnum
        {
            get
            {
                try
                {
                    return (IOResourceVersionStringKey)Enum.Parse(typeof(IOResourceVersionStringKey), MyKey, true);
                }
                catch (Exception)
                {
                    return IOResourceVersionStringKey.Comments;
                }
            }
            set
            {
                MyKey = value.ToString();
            }
        }

        public string Value
        {
            get
            {
                return MyValue;
            }
            set
            {
                // Storing empty instead of null keeps ValueLength and ValueSize, which read
                // MyValue.Length, from failing after this setter.
                if (value == null)
                {
                    value = string.Empty;
                }
                MyValue = value;
            }
        }

        /// <summary>
        /// For Value "1.0", ValueLength is 4 chars while ValueSize is 8 bytes.
        /// </summary>
        public ushort ValueLength
        {
            get
            {
                // the value's length in chars, zero terminator included, as the block stores it
                return (ushort)(MyValue.Length + 1);
            }
        }

        public uint KeySize
        {
            get
            {
                // two-byte width and two byte zero-terminator
                return (uint)((MyKey.Length * 2) + 2);
            }
        }

        public uint ValueSize
        {
            get
            {
                // two-byte width and two byte zero-terminator
                return (uint)((MyValue.Length * 2) + 2);
            }
        }

        /// <summary>
        /// Keeps Key and Value exactly as given, with no null check, unlike the public constructor.
        /// </summary>
        internal IOResourceVersionString(string Key, string Value)
        {
            MyKey = Key;
            MyValue = Value;
        }

        public IOResourceVersionString(IOResourceVersionStringKey KeyEnum, string Value)
        {
            if (Value == null)
            {
                Value = String.Empty;
            }
            MyKey = KeyEnum.ToString();
            MyValue = Value;
        }
    }

    /// <summary>
    /// A language block of string entries. MyKey holds the language id and code page as hex text.
    /// </summary>
    public class IOResourceVersionLanguage
    {
        private string MyKey;
        private List<IOResourceVersionString> MyStringList;
        internal uint Offset;
        internal ushort Length;

        public string Key
        {
            get
            {
                return MyKey;
            }
        }

        public string TwoLetter
        {
            get
            {
                CultureInfo MyCultureInfo = null;
                try
                {
                    // GetCultureInfo throws for an id with no known culture; that case returns an
                    // empty string.
                    MyCultureInfo = CultureInfo.GetCultureInfo(LCID);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                return MyCultureInfo.TwoLetterISOLanguageName;
            }
            set
            {
                CultureInfo MyCultureInfo = null;
                // An empty, null or unknown culture name resets the key to language 0 with code
                // page 1200.
                if (value == null || value == string.Empty)
                {
                    MyKey = "000004b0";
                    return;
                }
                MyCultureInfo = null;
                try
                {
                    MyCultureInfo = CultureInfo.GetCultureInfo(value);
                }
                catch (Exception)
                {
                    MyKey = "000004b0";
                    return;
                }
                // For example, "en-US" has LCID 1033 = 0x0409, which gives the key "040904b0".
                MyKey = MyCultureInfo.LCID.ToString("x4") + "04b0";
            }
        }

        /// <summary>
        /// Works like TwoLetter but reads ThreeLetterISOLanguageName. Its setter is the same as
        /// TwoLetter's setter.
        /// </summary>
        public string ThreeLetter
        {
            get
            {
                CultureInfo MyCultureInfo = null;
                try
                {
                    MyCultureInfo = CultureInfo.GetCultureInfo(LCID);
                }
                catch (Exception)
                {
                    return string.Empty;
                }
                return MyCultureInfo.ThreeLetterISOLanguageName;
            }
            set
            {
                CultureInfo MyCultureInfo = null;
                if (value == null || value == string.Empty)
                {
                    MyKey = "000004b0";
                    return;
                }
                MyCultureInfo = null;
                try
                {
                    MyCultureInfo = CultureInfo.GetCultureInfo(value);
                }
                catch (Exception)
                {
                    MyKey = "000004b0";
                    return;
                }
                MyKey = MyCultureInfo.LCID.ToString("x4") + "04b0";
            }
        }

        public CultureInfo CultureInfo
        {
            get
            {
                // Returns null instead of throwing when the stored id has no known culture.
                try
                {
                    return CultureInfo.GetCultureInfo(LCID);
                }
                catch (Exception)
                {
                    return null;
                }
            }
            set
            {
                if (value == null)
                {
                    MyKey = "000004b0";
                    return;
                }
                MyKey = value.LCID.ToString("x4") + "04b0";
            }
        }

        public int LCID
        {
            get
            {
                int LCID = 0;
                // Reads only the first four hex digits, so "040904b0" gives 0x0409 = 1033. If
                // those characters are not hex, TryParse leaves LCID at 0.
                int.TryParse(MyKey.Substring(0, 4), NumberStyles.HexNumber, null, out LCID);
                return LCID;
            }
            set
            {
                // Clamping to 0..65535 means "x4" always gives exactly four digits, so the key
                // stays eight characters and the LCID getter reads the right part.
                if (value < 0)
                {
                    value = 0;
                }
                if (value > 65535)
                {
                    value = 65535;
                }
                MyKey = value.ToString("x4") + "04b0";
            }
        }

        public List<IOResourceVersionString> StringList
        {
            get
            {
                return MyStringList;
            }
        }

        internal IOResourceVersionLanguage(string Key)
        {
            MyKey = Key;
            MyStringList = new List<IOResourceVersionString>();
        }

        public IOResourceVersionLanguage(int LCID)
        {
            // Uses the same clamping as the LCID setter, so ids out of range become 0 or 65535.
            if (LCID < 0)
            {
                LCID = 0;
            }
            if (LCID > 65535)
            {
                LCID = 65535;
            }
            MyKey = LCID.ToString("x4") + "04b0";
            MyStringList = new List<IOResourceVersionString>();
        }

        public IOResourceVersionLanguage()
        {
            MyKey = "000004b0"; //0x4b0 = decimal 1200
            MyStringList = new List<IOResourceVersionString>();
        }

        /// <summary>
        /// Adds entries in call order. Nothing prevents the same key from being added twice.
        /// </summary>
        public void AddItem(IOResourceVersionStringKey KeyEnum, string Value)
        {
            MyStringList.Add(new IOResourceVersionString(KeyEnum, Value));
        }

        internal void AddItem(string Key, string Value)
        {
            MyStringList.Add(new IOResourceVersionString(Key, Value));
        }
    }

    /// <summary>
    /// Translation list. Each uint holds a language id in the low word and a code page in the high
    /// word.
    /// </summary>
    public class IOResourceVersionVarLanguage
    {
        private List<uint> MyItemList;
        internal uint Offset;
        internal uint OffsetValue;
        internal ushort Length;

        public List<uint> ItemList
        {
            get
            {
                return MyItemList;
            }
        }

        public IOResourceVersionVarLanguage()
        {
            MyItemList = new List<uint>();
        }

        /// <summary>
        /// Adds the translation entry of a language with code page 1200 (0x04b0): the language in
        /// the low word, the code page in the high word.
        /// </summary>
        public void AddLCID(int LCID)
        {
            // For LCID 1033 this stores (1200 << 16) | 0x0409 = 0x04B00409. Masking with 0xFFFF
            // drops any bits above the low word.
            MyItemList.Add((uint)(LCID & 0xFFFF) | (1200u << 16));
        }

        /// <summary>
        /// Stores the value unchanged. This is for entries whose code page is not 1200.
        /// </summary>
        public void AddItem(uint Key)
        {
            MyItemList.Add(Key);
        }
    }
}
