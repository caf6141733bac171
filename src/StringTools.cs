/*
 * Shared string helpers for the add-in. Left and Right return "" instead of throwing, and the path
 * helpers build on them by locating the last slash or backslash. The rest compute MD5 hex digests
 * of text or files, test and parse numbers with 0 as the fallback, make random block names and
 * bring drawing text into one uniform form.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace ZW.NET
{
    public static class StringTools
    {
        /// <summary>
        /// ASCII码转字符串
        /// </summary>
        /// <param name="asciiCode"></param>
        /// <returns></returns>
        public static string Chr(int asciiCode)
        {
            string strFilter = "";
            // Codes 0–255 map to one character through Latin-1, e.g. 65 gives "A" and 233 gives
            // "é"; anything outside returns "".
            if (asciiCode >= 0 && asciiCode <= 255)
            {
                //ASCII只有0-127，128-255按Latin-1取字符
                Encoding asciiEncoding = Encoding.GetEncoding("ISO-8859-1");
                byte[] byteArray = new byte[] { (byte)asciiCode };
                strFilter = asciiEncoding.GetString(byteArray);
            }
            return strFilter;
        }

        /// <summary>
        /// 计算字符串MD5值
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static string GetMD5(this string str)
        {
            //实例化一个md5对像  
            StringBuilder strBuilder = new StringBuilder();
            // Encoding.Default is the system ANSI code page, so text with non-ASCII characters can
            // hash differently on machines with another code page, while ASCII-only text hashes
            // the same everywhere.
            using (MD5 md5 = MD5.Create())
            {
                // 加密后是一个字节类型的数组，这里要注意编码UTF8/Unicode等的选择  
                byte[] result = md5.ComputeHash(Encoding.Default.GetBytes(str));
                foreach (byte b in result)
                {
                    // "x2" writes two lowercase hex digits per byte, giving a 32-character result.
                    strBuilder.Append(b.ToString("x2"));
                }
            }
            return strBuilder.ToString();
        }

        /// <summary>
        /// 计算文件的 MD5 值
        /// </summary>
        /// <param name="fileName">文件地址</param>
        /// <returns></returns>
        public static string GetFileMD5(this string fileName)
        {
            try
            {
                // FileShare.ReadWrite lets a file that another process holds open for writing
                // still be read and hashed.
                FileStream file = new FileStream(fileName, System.IO.FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                MD5 md5 = new MD5CryptoServiceProvider();
                byte[] retVal = md5.ComputeHash(file);
                file.Close();
                file.Dispose();
                file = null;
                md5 = null;
                StringBuilder sb = new StringBuilder();
                for (int i = 0; i < retVal.Length; i++)
                {
                    sb.Append(retVal[i].ToString("x2"));
                }
                return sb.ToString();
            }
            catch
            {
                // Any failure, such as a missing file or denied access, returns null instead of
                // throwing.
                return null;
            }
        }

        /// <summary>  
        /// 判断字符串是否为数字  
        /// </summary>  
        /// <param name="value">需要判断的字符串</param>  
        /// <returns>true or false</returns>  
        public static bool IsNumeric(this string value)
        {
            // Accepts an optional sign with digits and an optional point, or a point then digits:
            // "12", "-3.", ".5" and "+1.25" pass, while ".", "1e5", "1,000" and "" fail.
            return Regex.IsMatch(value, @"^[+-]?(\d+[.]?\d*|[.]\d+)$");
        }
        /// <summary>
        /// 把字符串转换成int
        /// </summary>
        /// <param name="stringToConvert"></param>
        /// <returns></returns>
        public static int ToInt(this string stringToConvert)
        {
            int i = 0;
            // TryParse leaves 0 in i on failure, so bad or null input returns 0.
            int.TryParse(stringToConvert, out i);
            return i;
        }
        /// <summary>
        /// 把字符串转成double
        /// </summary>
        /// <param name="stringToConvert">需要转换的字符串</param>
        public static double ToDouble(this string stringToConvert)
        {
            double d = 0;
            // Same fallback to 0; parsing follows the current culture's number format.
            double.TryParse(stringToConvert, out d);
            return d;
        }
        public static string Left(this string strLeft, int leftLength)
        {
            string strResult = "";
            try
            {
                // Returns "" for an empty string or a length past the end, e.g. Left("abc", 5) is
                // "" and not "abc"; null input or a negative length throws inside the try and also
                // yields "".
                if (strLeft.Length > 0 && leftLength <= strLeft.Length)
                {
                    strResult = strLeft.Substring(0, leftLength);
                }
            }
            catch
            {

            }
            return strResult;
        }
        public static string Right(this string strRight, int rightLength)
        {
            string strResult = "";
            try
            {
                if (strRight.Length > 0 && rightLength <= strRight.Length)
                {
                    // Takes the last rightLength characters, e.g. Right("abc", 2) is "bc"; edge
                    // cases behave as in Left.
                    strResult = strRight.Substring(strRight.Length - rightLength, rightLength);
                }
            }
            catch 
            {

            }
            return strResult;
        }

        public static string GetShortName(this string fileName)
        {
            string shortName = "";
            if (fileName == null)
            {
                return shortName;
            }

            fileName = fileName.Trim();

            if (fileName == "")
            {
                return shortName;
            }

            // i ends one past the last slash or backslash; for "C:\a\b.dwg" that is 5, so the last
            // 10 - 5 characters give "b.dwg", and a path ending in a separator yields "".
            int i = 0;
            for (int n = 0; n < fileName.Length; n++)
            {
                if (fileName.Substring(n, 1) == @"\" || fileName.Substring(n, 1) == "/")
                {
                    i = n + 1;
                }
            }

            if (i == 0)
            {
                shortName = fileName;
            }
            else
            {
                shortName = Right(fileName, fileName.Length - i);
            }

            return shortName;
        }

        public static string GetMainName(this string fileName)
        {
            string shortName = "";
            if (fileName == null)
            {
                return shortName;
            }

            fileName = fileName.Trim();

            if (fileName == "")
            {
                return shortName;
            }

            int i = 0;
            for (int n = 0; n < fileName.Length; n++)
            {
                if (fileName.Substring(n, 1) == @"\" || fileName.Substring(n, 1) == "/")
                {
                    i = n + 1;
                }
            }

            if (i == 0)
            {
                shortName = fileName;
            }
            else
            {
                shortName = Right(fileName, fileName.Length - i);
            }
            if (shortName == "")
            {
                return shortName;
            }

            // A second pass cuts at the last dot, so "b.tar.gz" becomes "b.tar", a name without a
            // dot stays whole and ".env" becomes "".
            i = 0;
            for (int n = 0; n < shortName.Length; n++)
            {
                if (shortName.Substring(n, 1) == ".")
                {
                    i = n + 1;
                }
            }
            if (i != 0)
            {
                shortName = Left(shortName, i - 1);
            }
            return shortName;
        }

        public static string GetFilePath(this string fileName)
        {
            string filePath = "";
            if (fileName == null)
            {
                return filePath;
            }
            
            fileName = fileName.Trim();

            if (fileName == "")
            {
                return filePath;
            }

            int i = 0;
            for (int n = 0; n < fileName.Length; n++)
            {
                if (fileName.Substring(n, 1) == @"\" || fileName.Substring(n, 1) == "/")
                {
                    i = n + 1;
                }
            }

            if (i == 0)
            {
                return filePath;
            }
            // Keeps everything through the last separator, so "C:\a\b.dwg" gives "C:\a\"; a bare
            // name gives "".
            filePath = StringTools.Left(fileName, i);
            return filePath;
        }

        public static string BLK_NAME()
        {
            // A GUID-based seed keeps names made in quick succession from repeating the same
            // time-seeded sequence.
            int i = new Random(Guid.NewGuid().GetHashCode()).Next(0, 2000000000);

            string hex = Convert.ToString(i, 16).ToUpper();
            // The hex is left-padded with zeros to eight digits, e.g. 255 becomes "A$C000000FF";
            // values below 2,000,000,000 never need more than eight.
            return ("A$C" + "00000000".Substring(0, 8 - hex.Length) + hex);

        }

        /// <summary>
        /// 转成统一格式
        /// </summary>
        /// <param name="strFormat"></param>
        /// <returns></returns>
        public static string FormatString(this string strFormat)
        {
            // Upper-casing runs first, so "%%c" and "%%d" are caught and φ becomes Φ before being
            // mapped back, leaving every phi lowercase; e.g. "%%c20， 1" gives "φ20,1".
            return strFormat.ToUpper().
                Replace("，", ",").
                Replace("；", ";").
                Replace("（", "(").
                Replace("）", ")").
                Replace("Φ", "φ").
                Replace("%%C", "φ").
                Replace("%%D", "°").
                Replace(" ", "").
                Replace("\n", "").
                Replace("\t", "");
        }
    }
}
