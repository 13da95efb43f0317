/*
 * Reads and writes single settings in Windows ini files through kernel32 profile calls, loads
 * fixed-size spell and skill records from binary files, and locates the game folder. BoolINI,
 * IntINI and StringINI each bind one file, section and key at construction and pass their reads
 * and writes to their own INI instance. Spells and Skills parse their whole file in the
 * constructor into public lists of character arrays, using helpers to turn bytes into chars.
 * helpers looks for the game folder in the working folder, then two registry keys, then a file
 * dialog, and saves the user's choice to the registry for later runs.
 */
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;

namespace standardTypes
{
    /// <summary>
    /// Common base for the ini value wrappers; only BoolINI derives from it.
    /// </summary>
    public abstract class BaseINI
    {
        public abstract void ReadValue();
        public abstract void WriteValue();

        public BaseINI()
        {

        }

        public BaseINI(string filename, string section, string key)
        {

        }
    }

    /// <summary>
    /// Stores a flag as the text "1" or "0" under one ini key.
    /// </summary>
    public class BoolINI : BaseINI
    {
        string INIFilename;
        string sectionName;
        string keyName;

        /// <summary>
        /// Each wrapper owns its own INI instance, which holds no state and only forwards to
        /// kernel32.
        /// </summary>
        INI ini = new INI();

        public BoolINI(string filename, string section, string key)
        {
            INIFilename = filename;
            sectionName = section;
            keyName = key;
        }

        public bool Read()
        {
            uint currValue;
            currValue = ini.GetInt(sectionName, keyName, 0, INIFilename);
            // A missing key or file falls back to the default 0 and reads as false; any nonzero
            // number, such as 5, reads as true.
            if (currValue == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// True is written as "1" and false as "0", so a later Read returns the same flag.
        /// </summary>
        public void Write(bool status)
        {
            int val = 0;
            if(status==true)
                val=1;
            ini.WriteString(sectionName, keyName, val.ToString(), INIFilename);
        }

        public override void ReadValue()
        {
            ini.GetInt(sectionName, keyName, 0, INIFilename);
        }

        public override void WriteValue()
        {

        }
    }

    public class IntINI
    {
        string INIFilename;
        string sectionName;
        string keyName;

        INI ini = new INI();

        public IntINI(string filename, string section, string key)
        {
            INIFilename = filename;
            sectionName = section;
            keyName = key;
        }

        /// <summary>
        /// Returns 0 when the key or file is missing, because 0 is passed as the default.
        /// </summary>
        public uint Read()
        {
            return ini.GetInt(sectionName, keyName, 0, INIFilename);
        }

        public void Write(uint status)
        {
            ini.WriteString(sectionName, keyName, status.ToString(), INIFilename);
        }

    }

    /// <summary>
    /// Loads 128-byte spell records from a binary file into SpellList when constructed.
    /// </summary>
    public class Spells
    {
        public List<spellType> SpellList = new List<spellType>();
        helpers help = new helpers();

        public Spells(string filename)
        {
            LoadSpells(filename);
        }

        void LoadSpells(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            byte[] num;
            // The record count uses integer division, so a 300-byte file yields 2 records and its
            // last 44 bytes are never read.
            for (int cSpell = 0; cSpell < (fs.Length / 128); cSpell++)
            {
                spellType spell;
                spell.Name = new string(' ', 50).ToCharArray();
                spell.castWord = new string(' ', 50).ToCharArray();
                num = new byte[4];
                // The first 4 bytes of each record are read only to move past them.
                fs.Read(num, 0, 4);
                num = new byte[50];
                fs.Read(num, 0, 50);
                // The 50 bytes keep their padding, so Name always has 50 chars.
                spell.Name = help.Byte2Char(num);
                num = new byte[50];
                fs.Read(num, 0, 50);
                spell.castWord = help.Byte2Char(num);
                // The last 24 bytes are read only to reach the next record: 4 + 50 + 50 + 24 =
                // 128.
                num = new byte[24];
                fs.Read(num, 0, 24);
                SpellList.Add(spell);
            }
            fs.Close();
        }

        /// <summary>
        /// Both arrays hold raw fixed-width text, including any trailing padding bytes.
        /// </summary>
        public struct spellType
        {
            public char[] Name;
            public char[] castWord;
        }
    }

    public class StringINI
    {
        string INIFilename;
        string sectionName;
        string keyName;

        INI ini = new INI();

        public StringINI(string filename, string section, string key)
        {
            INIFilename = filename;
            sectionName = section;
            keyName = key;
        }

        public string Read()
        {
            // The buffer length, 1024, sets the most characters that can be read back.
            string status = new string('\0', 1024);
            // If the key is missing, the empty default is returned.
            ini.GetString(sectionName, keyName, "", ref status, (uint)status.Length, INIFilename);
            return status;
        }

        public void Write(string status)
        {
            ini.WriteString(sectionName, keyName, status, INIFilename);
        }
    }

    /// <summary>
    /// Loads 128-byte skill records from a binary file into SkillList when constructed.
    /// </summary>
    public class Skills
    {
        public List<skillType> SkillList = new List<skillType>();
        helpers help = new helpers();

        public Skills(string filename)
        {
            LoadSkills(filename);
        }

        void LoadSkills(string filename)
        {
            FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read);
            byte[] num;
            for (int cSkill = 0; cSkill < (fs.Length / 128); cSkill++)
            {
                skillType skill;
                skill.name = new string(' ', 20).ToCharArray();
                skill.title = new string(' ', 25).ToCharArray();
                num = new byte[20];
                fs.Read(num, 0, 20);
                skill.name = help.Byte2Char(num);
                // These 15 bytes between name and title are read only to move past them.
                num = new byte[15];
                fs.Read(num, 0, 15);
                num = new byte[25];
                fs.Read(num, 0, 25);
                skill.title = help.Byte2Char(num);
                // The last 68 bytes finish the record: 20 + 15 + 25 + 68 = 128.
                num = new byte[68];
                fs.Read(num, 0, 68);
                SkillList.Add(skill);
            }
            fs.Close();
        }

        public struct skillType
        {
            public char[] name;
            public char[] title;
        }
    }

    /// <summary>
    /// Byte conversion and the search for the game folder, with the registry paths used for
    /// storage.
    /// </summary>
    public class helpers
    {
        private const string regKey = "Software\\ExampleSoft\\Lanvavia Utilities";
        private const string regKeyLanvavia = "Software\\Illusory Studios\\Lanvavia\\Install";

        public helpers()
        {

        }

        /// <summary>
        /// Widens each byte to the char with the same code, so 0x41 becomes 'A' and bytes above 127
        /// map to the first 256 Unicode code points; the output is as long as the input.
        /// </summary>
        public char[] Byte2Char(byte[] bytes)
        {
            int length = bytes.Length;
            char[] chars = new char[length];
            for (int i = 0; i < length; i++)
            {
                chars[i] = (char)bytes[i];
            }
            return chars;
        }

        /// <summary>
        /// Search order: lanvavia.ini in the working folder, the directory saved by this tool, the
        /// game's own install key, then asking the user. The first match wins.
        /// </summary>
        public string GetLanvaviaDirectory()
        {
            //First let's check for the existance of a local lanvavia.ini file.

            if (File.Exists(".\\lanvavia.ini"))
            {
                // The relative path resolves against the current working folder, not the
                // executable's folder.
                return ".\\";
            }

            // The key is opened read-only and may not exist yet, in which case null is returned
            // and this step is skipped.
            RegistryKey rK = Registry.CurrentUser.OpenSubKey(regKey);
            if (rK != null)
            {
                object dir = rK.GetValue("LanvaviaDirectory");
                rK.Close();
                if (dir != null)
                {
                    string dirVal = dir.ToString();
                    // The saved value already ends in a backslash because FindLanvavia stores it
                    // that way, so no separator is added here.
                    if (File.Exists(dirVal + "lanvavia.ini"))
                        return dirVal;
                }
            }

            //Try the downloaded version of Lanvavia
            rK = Registry.CurrentUser.OpenSubKey(regKeyLanvavia);
            if (rK != null)
            {
                object dir = rK.GetValue("FolderName");
                rK.Close();
                if (dir != null)
                {
                    string dirVal = dir.ToString();
                    // This value is stored without a trailing backslash, so one is added both for
                    // the check and for the returned path.
                    if (File.Exists(dirVal + "\\lanvavia.ini"))
                        return dirVal + "\\";
                }
            }


            //Try to find Lanvavia
            MessageBox.Show("Lanvavia Utilities attempted to locate Lanvavia on your computer, but was unable.  In the next window, please find where Lanvavia is located on your computer.", "Lanvavia not found", MessageBoxButtons.OK, MessageBoxIcon.Information);
            // Returns whatever the dialog flow yields, which may be an empty string if the user
            // gives up.
            return FindLanvavia();

        }

        /// <summary>
        /// Asks the user to pick the ini file and returns its folder with a trailing backslash, or
        /// an empty string if the user declines to retry.
        /// </summary>
        private string FindLanvavia()
        {
            OpenFileDialog dir = new OpenFileDialog();
            dir.Title = "Please located the Lanvavia folder.";
            dir.Filter = "Lanvavia.ini|lanvavia.ini";
            if (dir.ShowDialog() == DialogResult.OK)
            {
                // The trailing backslash keeps the stored path in the same form that the registry
                // check in GetLanvaviaDirectory expects.
                string returnData = Path.GetDirectoryName(dir.FileName)+"\\";
                // CreateSubKey opens the key or creates it, so the choice is kept for the next
                // run.
                RegistryKey rK = Registry.CurrentUser.CreateSubKey(regKey);
                if (rK != null)
                {
                    rK.SetValue("LanvaviaDirectory", returnData);
                    rK.Close();
                }
                return returnData;

            }else
            {
                if (MessageBox.Show("You did not specify a location for Lanvavia.  Lanvavia Utilities cannot run without knowing where Lanvavia is located.\n\nWould you like to try to locate Lanvavia again?  If you select [no] then the program will not run.", "Lanvavia location not specified", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                {
                    // Each retry recurses, so the user can loop until they pick a file or answer
                    // No.
                    return FindLanvavia();
                }
                else
                {
                    return ""; //They just don't wanna specify.
                }
            }
        }

        /// <summary>
        /// Exposes the registry path this tool uses for its own saved settings.
        /// </summary>
        public string LanvaviaUtilitiesRegistryKey { get { return regKey; } }
    }

    /// <summary>
    /// Thin wrapper over the kernel32 private profile functions; with no CharSet given, strings are
    /// marshalled as ANSI.
    /// </summary>
    public class INI
    {
        [DllImport("Kernel32.dll")]
        private static extern uint GetPrivateProfileInt(string section, string key, int defaultValue, string filename);

        [DllImport("Kernel32.dll")]
        private static extern uint GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder returnString, uint stringSize, string filename);

        [DllImport("Kernel32.dll")]
        private static extern bool WritePrivateProfileString(string section, string key, string S, string filename);

        public INI()
        {

        }

        /// <summary>
        /// Returns the default when the key is missing; the result is unsigned even if the stored
        /// text is negative.
        /// </summary>
        public uint GetInt(string section, string key, int defaultValue, string filename)
        {
            return GetPrivateProfileInt(section, key, defaultValue, filename);
        }

        /// <summary>
        /// Returns the number of characters copied, not counting the terminating null, and hands
        /// the text back through returnString.
        /// </summary>
        public uint GetString(string section, string key, string defaultValue, ref string returnString, uint stringSize, string filename)
        {
            uint result;
            // The StringBuilder is sized up front because the native call fills it in place and
            // cannot grow it.
            StringBuilder temp = new StringBuilder((int)stringSize);
            result = GetPrivateProfileString(section, key, defaultValue, temp, (uint)temp.Capacity, filename);
            returnString = temp.ToString();
            return result;
        }


        /// <summary>
        /// Returns false if the native write fails, for example when the file cannot be written.
        /// </summary>
        public bool WriteString(string section, string key, string S, string filename)
        {
            return WritePrivateProfileString(section, key, S, filename);
        }
    }
}
