/*
 * Reads and writes string values in Common/config.ini under the application base directory through
 * the Windows profile API. MySqlORM reads the database server address from this file.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace ralnoTia.Common
{
    public static class INIFileHelper
    {
        public static string inipath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Common/config.ini");

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);


        public static void IniWriteValue(string Section, string Key, string Value)
        {
            // The API's result is dropped, so a failed write goes unnoticed.
            WritePrivateProfileString(Section, Key, Value, inipath);
        }

        public static string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(500);
            // A missing key returns an empty string, and longer values are cut to fit the
            // 500-character buffer.
            int i = GetPrivateProfileString(Section, Key, "", temp, 500, inipath);
            return temp.ToString();
        }

        public static bool ExistINIFile()
        {
            return File.Exists(inipath);
        }
    }
}
