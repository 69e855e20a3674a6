using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
namespace CSharpUtil.Net
{
    public class RSAHelper
    {
        public RSAHelper()
        {
        }

        /// <summary>
        /// Reads key parts from fixed byte offsets in the Base64-decoded key, so only input with
        /// exactly this layout works. Type 0 reads all the private parts and needs at least 609
        /// decoded bytes (545 + 64). Any other type reads only the modulus and exponent and needs
        /// 162 (159 + 3). Shorter input throws IndexOutOfRangeException.
        /// </summary>
        public static RSAParameters getKeyPara(String hashKey, int type)
        {
            RSAParameters rsaPara = new RSAParameters();
            byte[] ebuf = Convert.FromBase64String(hashKey);
            // These sizes fix the key at a 128-byte (1024-bit) modulus, with 64-byte primes and
            // CRT values.
            int modu_len = 128;
            int exponent_len = 3;
            int d_len = 128;
            int p_len = 64;
            int q_len = 64;
            int dp_len = 64;
            int dq_len = 64;
            int inverse_len = 64;
            byte[] modu_buf = new byte[modu_len];
            byte[] exponent_buf = new byte[exponent_len];
            byte[] d_buf = new byte[d_len];
            byte[] p_buf = new byte[p_len];
            byte[] q_buf = new byte[q_len];
            byte[] dp_buf = new byte[dp_len];
            byte[] dq_buf = new byte[dq_len];
            byte[] inverse_buf = new byte[inverse_len];
            if (type == 0) 
            {
                for (int i = 0; i < modu_len; i++)
                {
                    modu_buf[i] = ebuf[11 + i];
                }
                rsaPara.Modulus = modu_buf;
                for (int i = 0; i < exponent_len; i++)
                {
                    exponent_buf[i] = ebuf[141 + i];
                }
                rsaPara.Exponent = exponent_buf;
                for (int i = 0; i < d_len; i++)
                {
                    d_buf[i] = ebuf[147 + i];
                }
                rsaPara.D = d_buf;
                for (int i = 0; i < p_len; i++)
                {
                    p_buf[i] = ebuf[278 + i];
                }
                rsaPara.P = p_buf;
                for (int i = 0; i < q_len; i++)
                {
                    q_buf[i] = ebuf[345 + i];
                }
                rsaPara.Q = q_buf;
                for (int i = 0; i < dp_len; i++)
                {
                    dp_buf[i] = ebuf[412 + i];
                }
                rsaPara.DP = dp_buf;
                for (int i = 0; i < dq_len; i++)
                {
                    dq_buf[i] = ebuf[478 + i];
                }
                rsaPara.DQ = dq_buf;
                for (int i = 0; i < inverse_len; i++)
                {
                    inverse_buf[i] = ebuf[545 + i];
                }
                rsaPara.InverseQ = inverse_buf;
            }
            else 
            {
                for (int i = 0; i < modu_len; i++)
                {
                    modu_buf[i] = ebuf[29 + i];
                }
                rsaPara.Modulus = modu_buf;
                for (int i = 0; i < exponent_len; i++)
                {
                    exponent_buf[i] = ebuf[159 + i];
                }
                rsaPara.Exponent = exponent_buf;
            }
            return rsaPara;
        }
        public static byte[] pubEncrypt(string data, string key)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            RSAParameters rsaPara = getKeyPara(key, 1);
            rsa.ImportParameters(rsaPara);
            byte[] src = Encoding.UTF8.GetBytes(data);
            // false selects PKCS#1 v1.5 padding, so at most 117 bytes of UTF-8 (128 - 11) fit in
            // one call. The result is 128 bytes.
            byte[] crypt = rsa.Encrypt(src, false);
            return crypt;
        }
        public static byte[] priSign(byte[] data, string key)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(getKeyPara(key, 0));
            SHA1 sha = SHA1.Create();
            // A SHA-1 digest with a PKCS#1 v1.5 signature, 128 bytes long.
            byte[] src_sign = rsa.SignData(data, sha);
            return src_sign;
        }
        public static bool pubVerify(byte[] data, byte[] sign, string priKey)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            // Despite the parameter name, only the modulus and exponent are read (type 1).
            rsa.ImportParameters(getKeyPara(priKey, 1));
            bool flag = rsa.VerifyData(data, SHA1.Create(), sign);
            return flag;
        }
        public static string priDecrypt(string data, string priKey)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(getKeyPara(priKey, 0));
            // data is the Base64 text of what pubEncrypt returns, with the same PKCS#1 v1.5 padding.
            byte[] src = rsa.Decrypt(Convert.FromBase64String(data), false);
            return Encoding.UTF8.GetString(src);
        }
    }
}
