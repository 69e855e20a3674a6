using System;
using System.IO;
using System.Text;

namespace pelsara.CSharpUtil
{
    /// <summary>
    /// 检测当前文本文件的编码状态
    /// </summary>
    public class TxtFileEncoding
    {
        public TxtFileEncoding()
        { }

        /// <summary>
        /// 通过给定的文件流，判断文件的编码类型
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetEncoding(string fileName)
        {
            // Encoding.Default on .NET Framework is the system ANSI code page.
            return GetEncoding(fileName, Encoding.Default);
        }

        /// <summary>
        /// 通过给定的文件流，判断文件的编码类型
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetEncoding(FileStream stream)
        {
            return GetEncoding(stream, Encoding.Default);
        }

        /// <summary>
        /// 通过给定的文件路径，读取文件的二进制数据，判断文件的编码类型
        /// </summary>
        /// <param name="fileName">文件路径</param>
        /// <param name="defaultEncoding">默认编码类型</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetEncoding(string fileName, System.Text.Encoding defaultEncoding)
        {
            // Opened for reading only, so a read-only file, or one others hold open for reading,
            // can be read; a missing file throws.
            using (FileStream fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                return GetEncoding(fs, defaultEncoding);
            }
        }

        /// <summary>
        /// 通过给定的文件流，判断文件的编码类型
        /// </summary>
        /// <param name="stream">文件流</param>
        /// <param name="defaultEncoding">默认编码类型</param>
        /// <returns>文件的编码类型</returns>
        public static System.Text.Encoding GetEncoding(FileStream stream, Encoding defaultEncoding)
        {
            Encoding targetEncoding = defaultEncoding;
            // For a null stream or one under 2 bytes, the default is returned and nothing is read.
            if (stream != null && stream.Length >= 2)
            {
                //保存文件流的前4个字节
                byte byte1 = 0;
                byte byte2 = 0;
                byte byte3 = 0;
                byte byte4 = 0;

                //保存当前Seek位置
                long origPos = stream.Seek(0, SeekOrigin.Current);

                stream.Seek(0, SeekOrigin.Begin);

                // The stream must be readable and seekable.
                int nByte = stream.ReadByte();
                byte1 = Convert.ToByte(nByte);
                byte2 = Convert.ToByte(stream.ReadByte());
                // Bytes past the end of the file stay 0.
                if (stream.Length >= 3)
                {
                    byte3 = Convert.ToByte(stream.ReadByte());
                }
                if (stream.Length >= 4)
                {
                    byte4 = Convert.ToByte(stream.ReadByte());
                }

                //根据文件流的前4个字节判断Encoding
                //Unicode {0xFF, 0xFE};
                //BE-Unicode {0xFE, 0xFF};
                //UTF8 = {0xEF, 0xBB, 0xBF};
                if (byte1 == 0xFE && byte2 == 0xFF)//UnicodeBe
                {
                    targetEncoding = Encoding.BigEndianUnicode;
                }
                // FF FE means Unicode (UTF-16 LE) unless the third byte is FF, and FF FE 00 00
                // still counts as Unicode. With no BOM, including UTF-8 without one, the default
                // is returned.
                if (byte1 == 0xFF && byte2 == 0xFE && byte3 != 0xFF)//Unicode
                {
                    targetEncoding = Encoding.Unicode;
                }
                if (byte1 == 0xEF && byte2 == 0xBB && byte3 == 0xBF)//UTF8
                {
                    targetEncoding = Encoding.UTF8;
                }

                //恢复Seek位置       
                stream.Seek(origPos, SeekOrigin.Begin);
            }
            return targetEncoding;
        }
    }
}
