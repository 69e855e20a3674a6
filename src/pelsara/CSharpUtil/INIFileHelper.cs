using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace pelsara.CSharpUtil
{
    /// <summary>
    /// Static wrappers over the kernel32 private-profile functions; every public method returns a
    /// fallback instead of touching a missing file.
    /// </summary>
    public static class INIFileHelper
    {
        /// <summary>
        /// 写入INI 文件
        /// </summary>
        /// <param name="section">项目名称(如 [TypeName] )</param>
        /// <param name="key">键</param>
        /// <param name="val">值</param>
        /// <param name="filePath">文件路径和名称(configFile.ini)</param>
        [DllImport("kernel32")] //返回0表示失败，非0为成功
        private static extern int WritePrivateProfileString(string section, //节点名称
            string key,
            string val,
            string filePath);

        /// <summary>
        /// 读INI文件
        /// </summary>
        [DllImport("kernel32")] //返回取得字符串缓冲区的长度
        private static extern long GetPrivateProfileString(string section, //节点名称
            string key, //键
            string def,
            StringBuilder retVal, //对应值
            int size,
            string filePath);

        /// <summary>
        /// 读INI文件内容到String
        /// </summary>
        /// <param name="section">项目名称(如 [TypeName] )</param>
        /// <param name="key">键</param>
        /// <param name="noText">默认值</param>
        /// <param name="iniFilePath">文件路径和名称(如:configFile.ini)</param>
        public static string ReadIniDataToString(string section, string key, string noText, string iniFilePath)
        {
            // A missing file yields an empty string, not noText, so callers' defaults only apply
            // when the file exists.
            if (File.Exists(iniFilePath))
            {
                // Values longer than 1023 characters come back cut short, since the buffer holds
                // 1024 chars including the terminator.
                StringBuilder temp = new StringBuilder(1024);
                GetPrivateProfileString(section, key, noText, temp, 1024, iniFilePath);
                return temp.ToString();
            }
            else
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// 读INI文件内容到Int
        /// </summary>
        /// <param name="section">项目名称(如 [TypeName] )</param>
        /// <param name="key">键</param>
        /// <param name="iniFilePath">文件路径和名称(如:configFile.ini)</param>
        public static int ReadIniDataToInt32(string section, string key, string iniFilePath)
        {
            int defValue = 0;
            // The default "0" is passed through, so a missing key parses to 0; a missing file
            // gives an empty string, which keeps the default 0.
            string restult = ReadIniDataToString(section, key, defValue.ToString(), iniFilePath);
            // Non-numeric or out-of-range text throws FormatException or OverflowException.
            if (File.Exists(iniFilePath))
                defValue = Convert.ToInt32(restult);
            return defValue;
        }

        /// <summary>
        /// 读INI文件内容到Double
        /// </summary>
        /// <param name="section">项目名称(如 [TypeName] )</param>
        /// <param name="key">键</param>
        /// <param name="iniFilePath">文件路径和名称(如:configFile.ini)</param>
        public static double ReadIniDataToDouble(string section, string key, string iniFilePath)
        {
            double defValue = 0;
            string restult = ReadIniDataToString(section, key, defValue.ToString(), iniFilePath);
            // A missing file gives an empty string, which keeps the default 0.
            if (File.Exists(iniFilePath))
                defValue = Convert.ToDouble(restult);
            return defValue;
        }

        /// <summary>
        /// 读INI文件内容到Bool
        /// </summary>
        /// <param name="section">项目名称(如 [TypeName] )</param>
        /// <param name="key">键</param>
        /// <param name="iniFilePath">文件路径和名称(如:configFile.ini)</param>
        public static bool ReadIniDataToBoolean(string section, string key, string iniFilePath)
        {
            bool defValue = false;
            // A missing key yields "False", and a missing file keeps the default false; anything
            // other than "True" or "False" (case-insensitive) throws FormatException.
            string restult = ReadIniDataToString(section, key, defValue.ToString(), iniFilePath);
            if (File.Exists(iniFilePath))
                defValue = Convert.ToBoolean(restult);
            return defValue;
        }

        /// <summary>
        /// 获取ini配置文件中的节点section列表
        /// </summary>
        /// <param name="iniFile">ini文件路径</param>
        public static List<string> GetAllSectionNameInINIFile(string iniFile)
        {
            List<string> sectionList = new List<string>();
            if (!File.Exists(iniFile))
                return sectionList;

            // Lines are read with the detected file encoding, not the one the Win32 API assumes,
            // so names match what the file holds.
            using (StreamReader sr = new StreamReader(iniFile, TxtFileEncoding.GetEncoding(iniFile)))
            {
                while (!sr.EndOfStream)
                {
                    string lineShow = sr.ReadLine();

                    // Lines of two characters or fewer are skipped, so an empty section "[]" is
                    // never listed.
                    if (lineShow.Length <= 2)
                        continue;

                    // Only lines that start and end with brackets count; leading spaces or a
                    // trailing comment hide the section.
                    if (lineShow[0] == '[' && lineShow[lineShow.Length - 1] == ']')
                    {
                        string tmp = lineShow.Substring(1, lineShow.Length - 2);

                        sectionList.Add(tmp);
                    }
                }
            }

            return sectionList;
        }

        /// <summary>
        /// 写INI文件
        /// </summary>
        /// <param name="Section">项目名称(如 [TypeName] )</param>
        /// <param name="Key">键</param>
        /// <param name="Value">值</param>
        /// <param name="iniFilePath">文件路径和名称(如:configFile.ini)</param>
        public static bool WriteIniData(string Section, string Key, string Value, string iniFilePath)
        {

            // WritePrivateProfileString would create the file; this check keeps writes limited to
            // an existing file and reports false otherwise.
            if (File.Exists(iniFilePath))
            {
                long OpStation = WritePrivateProfileString(Section, Key, Value, iniFilePath);
                if (OpStation == 0)
                {
                    return false;
                }
                return true;
            }
            else
            {
                return false;
            }
        }

    }
}
