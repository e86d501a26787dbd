/*
 * Reads and writes string values in an INI file through the Windows profile API. The file path is
 * fixed once, when the type is first used, as "App\config.ini" under a parent folder of the
 * application base directory.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ralnoTia.Common
{
    public class AppIniFileHelper
    {
        public static string inipath = Path.Combine(Directory.GetParent(AppDomain.CurrentDomain.BaseDirectory).Parent.FullName, "App","config.ini");

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);


        /// <summary>
        /// The API's result is dropped, so a failed write goes unnoticed.
        /// </summary>
        public static void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, inipath);
        }

        /// <summary>
        /// A missing key or section yields an empty string through the "" default, and longer
        /// values are cut to fit the 500-character buffer.
        /// </summary>
        public static string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(500);
            int i = GetPrivateProfileString(Section, Key, "", temp, 500, inipath);
            return temp.ToString();
        }

        public static bool ExistINIFile()
        {
            return File.Exists(inipath);
        }
    }
}
