/*
 * Helpers for the output side of a flush: minifying JSON text, writing the client configuration as
 * a text file and as an MD5-prefixed byte file, and posting one signed model to the server. Each
 * writer does nothing unless its JsonConfig switch is on. When no output directory is set, a
 * writer falls back to codegen/json or codegen/bytes under the base directory. MakeRequest builds
 * and signs the parameters, sets the proxy on the shared HttpHelper instance and posts
 * synchronously, so the task it returns is already complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using CSharpUtil.Net;
using FlushingConfigs.Utils;
using Newtonsoft.Json;

namespace FlushingConfigs
{
    public static class FlushHelp
    {
        /// <summary>
        /// 去掉字符串以外的空白.
        /// </summary>
        public static string JsMin(string json)
        {
            var sb = new StringBuilder(json.Length);
            // inString and escaped let an escaped quote such as \" stay inside the string, and
            // whitespace is dropped only outside strings. Example: { "a b" : 1 } becomes {"a
            // b":1}.
            bool inString = false, escaped = false;
            foreach (char c in json)
            {
                if (inString)
                {
                    if (escaped) escaped = false;
                    else if (c == '\\') escaped = true;
                    else if (c == '"') inString = false;
                }
                else if (char.IsWhiteSpace(c)) continue;
                else if (c == '"') inString = true;
                sb.Append(c);
            }
            return sb.ToString();
        }

        static string OutDir(string dir, string sub)
        {
            // A null or empty dir selects codegen/<sub> under the base directory; any other value
            // is used as given.
            return string.IsNullOrEmpty(dir) ? AppDomain.CurrentDomain.BaseDirectory + "/codegen/" + sub : dir;
        }

        /// <summary>
        /// Gen_Json 时把客户端配置写成 Json_OutDir 下的 ClientJson.txt.
        /// </summary>
        public static void WriteJsonFile(string body)
        {
            if (!JsonConfig.Ins.Gen_Json) return;
            string dir = OutDir(JsonConfig.Ins.Json_OutDir, "json");
            CodeGen.VerifyFolder(dir);
            File.WriteAllText(Path.Combine(dir, FlushData.JsonFileName), body, new UTF8Encoding(false));
        }

        /// <summary>
        /// Gen_Bytes 时写 Bytes_OutDir 下的 ClientJson.bytes: 先是正文UTF-8字节的16字节MD5, 后面是正文的UTF-8字节.
        /// </summary>
        public static void WriteJsonBytes(string body)
        {
            if (!JsonConfig.Ins.Gen_Bytes) return;
            string dir = OutDir(JsonConfig.Ins.Bytes_OutDir, "bytes");
            CodeGen.VerifyFolder(dir);
            byte[] data = Encoding.UTF8.GetBytes(body);
            using (var md5 = MD5.Create())
            using (var fs = File.Create(Path.Combine(dir, Path.ChangeExtension(FlushData.JsonFileName, "bytes"))))
            {
                // The fixed 16-byte MD5 prefix lets a reader split at offset 16 and check the
                // hash, as the tests do.
                fs.Write(md5.ComputeHash(data), 0, 16);
                fs.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// 把一个模型签名后压缩上传. 返回时请求已完成; 失败时返回错误文本, 不抛异常.
        /// </summary>
        public static Task<string> MakeRequest(string url, string prikey, string key, string data, string clientVersion, FlushDataType dataType)
        {
            try
            {
                var parms = new Dictionary<string, string>
                {
                    { "key", key }, { "data", data }, { "ver", clientVersion }, { "type", dataType.ToString() }
                };
                // The sign covers key, data, ver and type before sign itself is added, so the
                // receiver must remove sign before verifying.
                parms["sign"] = HttpHelper.Sign(parms, prikey);

                var proxy = JsonConfig.Ins.proxy;
                // A fresh WebProxy is assigned even when proxying is off. It replaces whatever
                // proxy a previous call left on the shared instance.
                var webProxy = new WebProxy();
                if (proxy != null && proxy.useProxy)
                {
                    // int.Parse throws on a malformed port, and the catch below returns that
                    // message as the result.
                    webProxy = new WebProxy(proxy.proxyHost, int.Parse(proxy.proxyPort));
                    if (proxy.proxyNeedAccount)
                        webProxy.Credentials = new NetworkCredential(proxy.proxyUserName, proxy.proxyPwd);
                }
                HttpHelper.Instance.Proxy = webProxy;
                return Task.FromResult(HttpHelper.Instance.PostDeflate(url, JsonConvert.SerializeObject(parms), Encoding.UTF8));
            }
            catch (Exception ex)
            {
                return Task.FromResult(ex.Message);
            }
        }
    }
}
