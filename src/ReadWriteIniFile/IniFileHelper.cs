/*
 * Reads one value from an INI-format file with the Win32 GetPrivateProfileString call and returns
 * the caller's default when the section or key is absent.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace ReadWriteIniFile
{
    public static class IniFileHelper
    {
        public static int capacity = 512;

        
        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string defaultValue, StringBuilder value, int size, string filePath);

        public static string ReadValue(string section, string key, string filePath, string defaultValue = "")
        {
            var builder = new StringBuilder(capacity);
            // A value longer than the buffer is cut to capacity minus one characters, so 512 keeps
            // at most 511.
            GetPrivateProfileString(section, key, defaultValue, builder, builder.Capacity, filePath);
            return builder.ToString();
        }
    }
}
