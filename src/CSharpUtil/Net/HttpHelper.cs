/*
 * Sends HTTP requests through HttpWebRequest and returns the response body as a string. Post sends
 * plain text, while PostDeflate and GetBase64 use CompressUtil to Deflate-compress POST bodies or
 * Base64-encode GET query data. Every request carries the same user agent, keep-alive and this
 * instance's Proxy, so a Proxy set on Instance affects every later request made through it. Sign
 * and getQueryString build a sorted key=value string from a dictionary and pass it, with a key
 * file name, to RSAUtil.RSASign.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using CSharpUtil.RSA;

namespace CSharpUtil.Net
{
    /// <summary>
    /// HTTP基本操作类.
    /// </summary>
    public class HttpHelper
    {
        const string userAgent = @"WebRequest/mail@util.example";

        public HttpHelper()
        {
        }

        private class EncodeException : Exception
        {
            public EncodeException()
                : base("编码")
            {
            }
        }


        /// <summary>
        /// HTTP代理
        /// </summary>
        private IWebProxy mProxy = new WebProxy();

        /// <summary>
        /// The initializer runs once, while mInst is still null, so it always creates the one
        /// shared instance that Instance returns.
        /// </summary>
        static HttpHelper mInst = mInst ?? new HttpHelper();

        /// <summary>
        /// HTTP实例
        /// </summary>
        public static HttpHelper Instance
        {
            get { return mInst; }
        }

        /// <summary>
        /// Each request reads this value when it is created, so a new proxy applies only to
        /// requests created afterwards.
        /// </summary>
        public IWebProxy Proxy
        {
            get
            {
                return mProxy;
            }
            set
            {
                mProxy = value;
            }
        }

        public String Post(string url, string data)
        {
            return mWebRequest(url, data, "POST", Encoding.UTF8);
        }

        #region 封装 System.Net.WebRequest

        /// <summary>
        /// 获取HttpWebRequest
        /// </summary>
        /// <param name="url">访问的url</param>
        /// <returns></returns>
        private HttpWebRequest mGetWebRequest(string url, string method)
        {
            var myReq = (HttpWebRequest)WebRequest.Create(new Uri(url));
            myReq.Method = method;
            myReq.KeepAlive = true;
            myReq.UserAgent = userAgent;
            myReq.Proxy = mProxy;
            return myReq;
        }


        private String mWebRequest(string url, string data, string method, Encoding encode)
        {
            string ret = String.Empty;
            // For GET, data is appended as the raw query string, e.g. url U and data "a=1" give U
            // + "?a=1"; for any other method the url is used as given.
            var reqUrl = method.ToUpper() == "GET" ? url + "?" + data : url;
            HttpWebRequest httpRequest = mGetWebRequest(reqUrl, method);

            if (method.ToUpper() == "POST")
            {
                // Turning off Expect100Continue sends the body with the headers instead of waiting
                // for a 100 Continue reply.
                httpRequest.ServicePoint.Expect100Continue = false;
                try
                {
                    using (Stream stream = httpRequest.GetRequestStream())
                    {
                        byte[] datat = encode.GetBytes(data);
                        stream.Write(datat, 0, datat.Length);
                    }
                }
                catch (Exception)
                {
                    // Any failure while opening or writing the request body comes back as the
                    // string "net fail" instead of an exception, so callers must check the result;
                    // errors from GetResponse below still propagate.
                    return "net fail";
                }
            }
            using (HttpWebResponse myRsep = (HttpWebResponse)httpRequest.GetResponse())
            {
                using (StreamReader sReader = new StreamReader(myRsep.GetResponseStream(), encode))
                {
                    // A status other than 200 returns the status description in place of the body.
                    if (myRsep.StatusCode != HttpStatusCode.OK)
                    {
                        return myRsep.StatusDescription;
                    }
                    ret = sReader.ReadToEnd();
                }
            }
            return ret;
        }

        /// <summary>
        /// 发送HTTP请求
        /// </summary>
        /// <param name="url">访问的url</param>
        public String PostDeflate(string url, string data, Encoding encode)
        {
            return MyWebRequest(url, data, "POST", encode);
        }
        public String GetBase64(string url, string data, Encoding encode)
        {
            return MyWebRequest(url, data, "GET", encode);
        }

        private String MyWebRequest(string url, string data, string method, Encoding encode)
        {
            String ret = string.Empty;
            // GET sends the Base64 of data's bytes in encode as the whole query; for example, "hi"
            // in UTF-8 becomes "?aGk=".
            string reqUrl = method.ToUpper() == "GET" ? url + "?" + Convert.ToBase64String(encode.GetBytes(data)) : url;
            var httpRequest = (HttpWebRequest)WebRequest.Create(new Uri(reqUrl));
            httpRequest.Method = method;
            httpRequest.KeepAlive = true;
            httpRequest.UserAgent = userAgent;
            httpRequest.Proxy = mProxy;

            if (method.ToUpper() == "POST")
            {
                httpRequest.ContentType = "application/octet-stream";
                httpRequest.ServicePoint.Expect100Continue = false;
                using (Stream stream = httpRequest.GetRequestStream())
                {
                    // The body is Deflate-compressed, so data whose encoded bytes exceed
                    // 10,485,760 throws DataTooLargeException before the body is written.
                    byte[] datat = CompressUtil.Deflate(encode.GetBytes(data), CompressionMode.Compress);
                    stream.Write(datat, 0, datat.Length);
                }
            }

            using (HttpWebResponse myRsep = (HttpWebResponse)httpRequest.GetResponse())
            {
                // Responses mirror requests: a GET answer is Base64 text, decoded to bytes and
                // then to a string in encode, and a POST answer is raw Deflate data, inflated
                // under the same size cap.
                if (method.ToUpper() == "GET")
                {
                    using (StreamReader sReader = new StreamReader(myRsep.GetResponseStream(), encode))
                    {
                        ret = encode.GetString(Convert.FromBase64String(sReader.ReadToEnd()));
                    }
                }
                else
                {
                    //因为zipstream 在CloseAndPacket后，必须得读取流否则异步持续读取可能会抛出异常,故在此作一个内置的Http中的解码方式
                    ret = encode.GetString(CompressUtil.InFlate(myRsep.GetResponseStream()));
                }
            }
            return ret;

        }

        #endregion 封装 System.Net.WebRequest

        /// <summary>
        /// Signs the sorted query string of dic; the key file and the signature format are left to
        /// RSAUtil.RSASign.
        /// </summary>
        public static string Sign(IDictionary<string, string> dic, string privKeyFileName)
        {
            string sContent = getQueryString(dic);
            return RSAUtil.RSASign(sContent, privKeyFileName);
        }

        public static string getQueryString(IDictionary<string, string> parameters, bool sorted = true)
        {
            string args = "&";
            // Keys are sorted with the default string comparer, and pairs are joined as key=value
            // with '&' and no escaping. For example, {b:2, a:1} gives "a=1&b=2", and an empty
            // dictionary gives an empty string.
            var parms = sorted ? parameters.OrderBy((kv) => kv.Key).AsEnumerable() : parameters.AsEnumerable();
            return string.Join(args, parms.Select((kv) => kv.Key + "=" + kv.Value).ToArray());
        }
    }
}
