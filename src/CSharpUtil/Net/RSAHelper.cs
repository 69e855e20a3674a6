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
        /// The length of the DER element at pos; pos moves past its tag and length to its content.
        /// </summary>
        static int derLength(byte[] der, ref int pos)
        {
            pos++;
            int len = der[pos++];
            if (len > 0x80)
            {
                int n = len - 0x80;
                for (len = 0; n > 0; n--)
                    len = len << 8 | der[pos++];
            }
            return len;
        }

        /// <summary>
        /// Copies the DER INTEGER at pos into buf, right-aligned without its leading zero, and
        /// moves pos past it.
        /// </summary>
        static void derInteger(byte[] der, ref int pos, byte[] buf)
        {
            int len = derLength(der, ref pos);
            int skip = Math.Max(len - buf.Length, 0);
            Array.Copy(der, pos + skip, buf, buf.Length - len + skip, len - skip);
            pos += len;
        }

        /// <summary>
        /// Reads key parts by walking the Base64-decoded DER. Type 0 reads all the private parts of
        /// a PKCS#1 RSAPrivateKey. Any other type reads only the modulus and exponent of a
        /// SubjectPublicKeyInfo. Truncated input throws IndexOutOfRangeException.
        /// </summary>
        public static RSAParameters getKeyPara(String hashKey, int type)
        {
            RSAParameters rsaPara = new RSAParameters();
            byte[] ebuf = Convert.FromBase64String(hashKey);
            int pos = 0;
            derLength(ebuf, ref pos);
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
                // Past the version.
                int skip = derLength(ebuf, ref pos);
                pos += skip;
                derInteger(ebuf, ref pos, modu_buf);
                rsaPara.Modulus = modu_buf;
                derInteger(ebuf, ref pos, exponent_buf);
                rsaPara.Exponent = exponent_buf;
                derInteger(ebuf, ref pos, d_buf);
                rsaPara.D = d_buf;
                derInteger(ebuf, ref pos, p_buf);
                rsaPara.P = p_buf;
                derInteger(ebuf, ref pos, q_buf);
                rsaPara.Q = q_buf;
                derInteger(ebuf, ref pos, dp_buf);
                rsaPara.DP = dp_buf;
                derInteger(ebuf, ref pos, dq_buf);
                rsaPara.DQ = dq_buf;
                derInteger(ebuf, ref pos, inverse_buf);
                rsaPara.InverseQ = inverse_buf;
            }
            else 
            {
                // Past the algorithm, then into the bit string, past its unused-bits byte, and into
                // its sequence.
                int skip = derLength(ebuf, ref pos);
                pos += skip;
                derLength(ebuf, ref pos);
                pos++;
                derLength(ebuf, ref pos);
                derInteger(ebuf, ref pos, modu_buf);
                rsaPara.Modulus = modu_buf;
                derInteger(ebuf, ref pos, exponent_buf);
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
        public static bool pubVerify(byte[] data, byte[] sign, string pubKey)
        {
            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            rsa.ImportParameters(getKeyPara(pubKey, 1));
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
