/*
 * Wraps Deflate and GZip from System.IO.Compression to turn byte arrays, streams and UTF-8 strings
 * into compressed bytes or Base64 text and back, all in memory. Each method puts a MemoryStream
 * around the input or output, pushes the data through a DeflateStream or GZipStream, and returns
 * the buffer as a new array. MaxDataLenght is the rule they share. Deflate checks the input length
 * before compressing, and InFlate(Stream) and GZipDecode count decompressed bytes as they arrive
 * and throw DataTooLargeException once the count passes the cap, so a small compressed payload
 * cannot grow into an unbounded buffer. zb64encode and zb64decode pair Deflate with InFlate over
 * UTF-8 and Base64.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace CSharpUtil.Net
{
    /// <summary>  
    /// Compress class provide Gzip or deflate stream compress
    /// </summary>  
    public static class CompressUtil
    {
        /// <summary>
        /// Thrown by every size check when input or decompressed output passes MaxDataLenght; it
        /// carries only a fixed message and no sizes.
        /// </summary>
        public class DataTooLargeException : Exception
        {
            public DataTooLargeException()
                : base("传入的数据过大(不接受超过1M的数据)!")
            {
            }
        }

        /// <summary>
        /// Size cap in bytes used by every check: 1024 * 1024 * 10 = 10,485,760. A length equal to
        /// it passes, and one byte more throws.
        /// </summary>
        private const int MaxDataLenght = 1024 * 1024 * 10;//此处最大数据大小可以小一些，比如1M(如果服务器性能过手够好，这可以放大一些)

        /// <summary>  
        /// Deflate流压缩  
        /// </summary>  
        /// <param name="data"></param>  
        /// <param name="compressMode"></param>  
        /// <returns></returns>  
        public static byte[] Deflate(byte[] data, CompressionMode compressMode = CompressionMode.Compress)
        {
            //加上大数据处理，防止攻击(人为的加如大数据块，造成服务器宕机)
            if (data.Length > MaxDataLenght)
            {
                throw new DataTooLargeException();
            }
            byte[] result = null;
            using (MemoryStream mStream = new MemoryStream())
            {
                // leaveOpen is true, so disposing the DeflateStream at the end of this block
                // flushes its final block into mStream without closing mStream, which is still
                // read below; reading inside this block would miss the tail of the compressed
                // data.
                using (DeflateStream dStream = new DeflateStream(mStream, compressMode, true))
                {
                    dStream.Write(data, 0, data.Length);
                }
                mStream.Position = 0;
                result = mStream.ToArray();
            }
            return result;
        }

        /// <summary>  
        /// Deflate流解压  
        /// </summary>  
        /// <param name="data"></param>  
        /// <returns></returns>  
        public static byte[] InFlate(byte[] data)
        {
            // Wraps the array in a stream and delegates, so the byte overload and the stream
            // overload share the same size cap.
            using (MemoryStream mStream = new MemoryStream(data))
            {
                return InFlate(mStream);
            }
        }

        /// <summary>  
        /// Deflate流解压到字符  
        /// </summary>  
        /// <param name="data"></param>  
        /// <param name="encoder"></param>  
        /// <returns></returns>  
        public static string InFlate(byte[] data, Encoding encoder)
        {
            // The decoded text goes through a StreamReader, which follows a byte order mark at the
            // start of the inflated bytes in preference to encoder.
            byte[] inflated;
            using (MemoryStream mStream = new MemoryStream(data))
            {
                inflated = InFlate(mStream);
            }
            using (MemoryStream rStream = new MemoryStream(inflated))
            {
                using (StreamReader reader = new StreamReader(rStream, encoder))
                {
                    return reader.ReadToEnd();
                }
            }
        }

        /// <summary>  
        /// Deflate流式解压  
        /// </summary>  
        /// <param name="sm"></param>  
        /// <returns></returns>  
        public static byte[] InFlate(Stream sm)
        {
            using (MemoryStream mStrem = new MemoryStream())
            {
                // leaveOpen is true, so sm stays open after decompression and remains the caller's
                // to dispose.
                using (DeflateStream dStream = new DeflateStream(sm, CompressionMode.Decompress, true))
                {
                    byte[] data = new byte[1024];
                    int len;
                    long total = 0;
                    // Reads in 1,024-byte chunks and checks the running total before each write.
                    // For example, with 10,485,000 bytes already written, a full chunk makes
                    // 10,486,024, which is over 10,485,760, so it throws before that chunk is
                    // stored.
                    while ((len = dStream.Read(data, 0, data.Length)) > 0)
                    {
                        total += len;
                        if (total > MaxDataLenght)
                        {
                            throw new DataTooLargeException();
                        }
                        mStrem.Write(data, 0, len);
                    }
                    return mStrem.ToArray();
                }
            }
        }

        /// <summary>  
        /// Deflate氏压缩再base64编码  
        /// </summary>  
        /// <param name="data"></param>  
        /// <returns></returns>  
        public static string zb64encode(string data)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(data);
            // Text goes through UTF-8, then Deflate, then Base64; zb64decode undoes the three
            // steps in reverse order.
            return Convert.ToBase64String(Deflate(buffer, CompressionMode.Compress));
        }

        /// <summary>  
        /// 先Deflate流解压再base64解码  
        /// </summary>  
        /// <param name="data"></param>  
        /// <returns></returns>  
        public static string zb64decode(string data)
        {
            return Encoding.UTF8.GetString(InFlate(Convert.FromBase64String(data)));
        }

        /// <summary>  
        /// byte转字符
        /// </summary>  
        /// <param name="data"></param>  
        /// <returns></returns>  
        private static string Bytes2Str(byte[] data)
        {
            return Encoding.UTF8.GetString(data);
        }

        /// <summary>  
        /// byte转字符
        /// </summary>  
        /// <param name="data"></param>  
        /// <returns></returns>  
        private static byte[] Str2Bytes(string str)
        {
            return Encoding.UTF8.GetBytes(str);
        }

        /// <summary>
        /// GZip压缩
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] GZipEncode(string content)
        {
            return GZipEncode(Str2Bytes(content));
        }

        /// <summary>
        /// GZip压缩
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] GZipEncode(byte[] bytes)
        {
            using (MemoryStream writeMS = new MemoryStream())
            {
                using (GZipStream gzipStream = new GZipStream(writeMS, CompressionMode.Compress, true))
                {
                    gzipStream.Write(bytes, 0, bytes.Length);
                    // The GZipStream is closed before ToArray so its final block and trailer are
                    // written; leaveOpen keeps writeMS readable after that close.
                    gzipStream.Close();
                    gzipStream.Dispose();
                    var result = writeMS.ToArray();
                    writeMS.Close();
                    return result;
                }
            }
        }
        /// <summary>
        /// GZip解压
        /// </summary>
        /// <param name="content"></param>
        /// <returns></returns>
        public static byte[] GZipDecode(byte[] bytes)
        {
            using (MemoryStream writeMS = new MemoryStream())
            {
                using (MemoryStream sourceMS = new MemoryStream(bytes))
                {
                    using (GZipStream gzipStream = new GZipStream(sourceMS, CompressionMode.Decompress))
                    {
                        int count = 0;
                        int totalCount = 0;
                        // Reads up to 1,048,576 bytes per call. The running total is checked
                        // against the cap before each write, as in InFlate, and the loop ends
                        // after the read that returns 0.
                        byte[] tempBytes = new byte[1048576];
                        do
                        {
                            count = gzipStream.Read(tempBytes, 0, tempBytes.Length);
                            totalCount += count;
                            if (totalCount > MaxDataLenght)
                            {
                                throw new DataTooLargeException();
                            }
                            writeMS.Write(tempBytes, 0, count);
                        } while (count > 0);
                        gzipStream.Close();
                        gzipStream.Dispose();
                        var result = writeMS.ToArray();
                        sourceMS.Close();
                        return result;
                    }
                }
            }
        }
    }
}
