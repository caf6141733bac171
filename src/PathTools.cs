using System.IO;
using System.Reflection;
using System.Windows.Forms;

namespace ZW.NET
{
    /// <summary>
    /// AppPath工具集
    /// </summary>
    public static class PathTools
    {
        /// <summary>
        /// 应用程序路径/加载路径
        /// </summary>
        public static string AppPath { get; set; }
        /// <summary>
        /// 应用程序文件名
        /// </summary>
        public static string AppName { get; set; }

        /// <summary>
        /// 获取当前DLL文件的全路径, 设置至全局变量AppPath
        /// </summary>
        public static void SetAppPath()
        {
            // Uses the module of the executing assembly, so the folder is where this plug-in DLL
            // was loaded from, not the host program's folder.
            string path = GetCurrentPath();
            // Guarantees AppPath ends with a backslash, so callers can append a file name
            // directly; a root like "C:\" already has one and is left unchanged.
            if (StringTools.Right(path, 1) != @"\")
            {
                path += @"\";
            }
            AppPath = path;
            AppName = GetAppName();
        }

        /// <summary>
        /// 读取ZW.NET.ini中[SERVER]的设置，缺少时用原值
        /// </summary>
        /// <param name="key">SHARE 共享目录, CODESERVER 编码库IP, FTP 地址</param>
        /// <param name="defaultValue">原值</param>
        public static string GetServer(string key, string defaultValue)
        {
            // The extension form reads the file given, so INITools.IniFileName, which other
            // callers point at their own files, is left as it is.
            string value = INITools.GetValueOfKey(AppPath + "ZW.NET.ini", "SERVER", key);
            return value == "" ? defaultValue : value;
        }

        /// <summary>
        /// 获取应用路径
        /// </summary>
        /// <returns>结果路径</returns>
        public static string GetCurrentPath()
        {
            return Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetModules()[0].FullyQualifiedName);
        }

        /// <summary>
        /// 获取应用名
        /// </summary>
        /// <returns>应用名</returns>
        public static string GetAppName()
        {
            // Module name includes the extension, e.g. "ZW.NET.dll", not a full path.
            return Assembly.GetExecutingAssembly().GetModules()[0].Name;
        }
    }
}
