/*
 * Reads and writes keys of one INI file through the Win32 private profile functions, with the file
 * path fixed when the object is built.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Ini
{
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", EntryPoint = "WritePrivateProfileString")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetPrivateProfileStringW", ExactSpelling = true, CharSet = CharSet.Unicode, SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder retVal, int nSize, string lpFilename);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        /// <summary>
        /// Reads at most 254 characters, since the 255-character buffer includes the terminator. A
        /// missing section or key returns "" because that is the default passed in.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            StringBuilder value = new StringBuilder(255);
            GetPrivateProfileString(Section, Key, "", value, 255, path);
            return value.ToString();
        }
    }
}
