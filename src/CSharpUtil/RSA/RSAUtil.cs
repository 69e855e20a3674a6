using System;
using System.IO;
using System.Linq;
using System.Text;
using CSharpUtil.Net;

namespace CSharpUtil.RSA
{
    public static class RSAUtil
    {
        /// <summary>
        /// PEM 文件中的 Base64 正文, 即 RSAHelper 使用的密钥文本.
        /// </summary>
        public static string ReadKeyFile(string keyFileName)
        {
            return string.Concat(File.ReadAllLines(keyFileName).Where(l => !l.StartsWith("-----")).Select(l => l.Trim()));
        }

        /// <summary>
        /// 用私钥文件(PKCS#1 PEM, 1024位)给内容的UTF-8字节签名, 返回 Base64.
        /// </summary>
        public static string RSASign(string content, string privKeyFileName)
        {
            return Convert.ToBase64String(RSAHelper.priSign(Encoding.UTF8.GetBytes(content), ReadKeyFile(privKeyFileName)));
        }
    }
}
