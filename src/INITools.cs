/*
 * Reads and writes INI file values through the Win32 private-profile functions in kernel32. The
 * overloads that take only a section and key use the shared static IniFileName, so it must be set
 * before they are called. The extension overloads take the file path as the string they are called
 * on. Reads copy into a 255-character buffer and writes go straight to the file, so nothing is
 * cached between calls.
 */
using System.Text;
using System.Runtime.InteropServices;//DllImportAttribute公共语言运行库提供DllImportAttribute类使您能够访问非托管DLL中导出的方法。

namespace ZW.NET
{
    public static class INITools
    {
        /// <summary>
        /// Unicode marshalling matches the string and StringBuilder parameters; the success flag
        /// this returns is not checked by either setter.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool WritePrivateProfileString(string lpAppName, string lpKeyName, string lpString, string lpFileName);
        /// <summary>
        /// Fills lpReturnedString with at most nSize minus one characters plus a terminator, so
        /// with the 255 passed here a longer value comes back cut to 254 characters.
        /// </summary>
        [DllImport("kernel32", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        //INI文件的位置
        public static string IniFileName { get; set; }

        //获取键值
        public static void GetValueOfKey(string field, string key, out string value)
        {
            //声明一个字符串构造器
            StringBuilder strTemp = new StringBuilder(255);
            //调用读取INI文件ZWCADApi函数
            GetPrivateProfileString(field, key, "", strTemp, 255, INITools.IniFileName);
            //返回值转为字符串
            value = strTemp.ToString();
        }
        public static string GetValueOfKey(string field, string key)
        {
            // Stays at this initial value if the call throws, because the catch below leaves it
            // untouched; a missing key also yields the empty default given to the API.
            string value = "";
            try
            {
                //声明一个字符串构造器
                StringBuilder strTemp = new StringBuilder(255);
                //调用读取INI文件ZWCADApi函数
                GetPrivateProfileString(field, key, "", strTemp, 255, INITools.IniFileName);
                //返回值转为字符串
                value = strTemp.ToString();
            }
            catch
            {

            }
            //返回值
            return value;
        }
        public static string GetValueOfKey(this string iniFileName, string field, string key)
        {
            //声明一个字符串构造器
            StringBuilder strTemp = new StringBuilder(255);
            //调用读取INI文件ZWCADApi函数
            GetPrivateProfileString(field, key, "", strTemp, 255, iniFileName);
            //返回值
            return strTemp.ToString();
        }

        //向INI文件写入数据
        public static void SetValueOfKey(string field, string key, string value)
        {
            try
            {
                // WritePrivateProfileString creates the file, section or key when absent, and a
                // null value removes the key instead of writing it.
                WritePrivateProfileString(field, key, value, IniFileName);
            }
            catch
            {
            }
        }
        public static void SetValueOfKey(this string iniFileName, string field, string key, string value)
        {
            try
            {
                WritePrivateProfileString(field, key, value, iniFileName);
            }
            catch
            {
            }
        }
    }
}
