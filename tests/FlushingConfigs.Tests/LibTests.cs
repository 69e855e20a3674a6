/*
 * Exercises the shared helper library directly: INI files, RSA with the stub key files, deflate
 * and gzip with their 10 MiB cap, HTTP calls against an in-process HttpListener, assembly
 * resolution and BOM-based encoding detection. Inputs are mostly temp files written by TempFile,
 * and no database is needed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using CSharpUtil.Net;
using CSharpUtil.RSA;
using pelsara.CSharpUtil;
using Xunit;

namespace FlushingConfigs.Tests
{
    public class LibTests
    {
        /// <summary>
        /// Writes the bytes under a fixed name in the temp folder, replacing any file left by an
        /// earlier run, so each test starts from known content.
        /// </summary>
        static string TempFile(string name, byte[] content)
        {
            string path = Path.Combine(Path.GetTempPath(), name);
            File.WriteAllBytes(path, content);
            return path;
        }

        [Fact]
        public void IniFile_WritesAndReadsBack()
        {
            // The starting file has a comment line, a blank line between sections and spaces
            // around one equals sign, to see how each survives a rewrite.
            string ini = TempFile("flushing_test.ini", Encoding.UTF8.GetBytes("; comment\n[db]\nhost=127.0.0.1\n\n[gen]\nprefix = sm_\n"));
            Assert.True(INIFileHelper.WriteIniData("db", "port", "3306", ini));
            Assert.True(INIFileHelper.WriteIniData("gen", "prefix", "cfg_", ini));
            Assert.True(INIFileHelper.WriteIniData("gen", "rate", "0.5", ini));
            Assert.True(INIFileHelper.WriteIniData("flags", "lua", "True", ini));
            // Existing keys change in place, new keys go at the end of their section ahead of the
            // blank line, the spaced key loses its spaces, and a new section is appended.
            Assert.Equal(new[] { "; comment", "[db]", "host=127.0.0.1", "port=3306", "", "[gen]", "prefix=cfg_", "rate=0.5", "[flags]", "lua=True" }, File.ReadAllLines(ini));

            Assert.Equal("127.0.0.1", INIFileHelper.ReadIniDataToString("db", "host", "none", ini));
            Assert.Equal(3306, INIFileHelper.ReadIniDataToInt32("db", "port", ini));
            Assert.Equal(0.5, INIFileHelper.ReadIniDataToDouble("gen", "rate", ini));
            Assert.True(INIFileHelper.ReadIniDataToBoolean("flags", "lua", ini));
            Assert.Equal(new List<string> { "db", "gen", "flags" }, INIFileHelper.GetAllSectionNameInINIFile(ini));

            // A key missing from its section, or a section missing, gives the default.
            Assert.Equal("none", INIFileHelper.ReadIniDataToString("gen", "host", "none", ini));
            // The numeric readers take no default and give 0 when nothing is found.
            Assert.Equal(0, INIFileHelper.ReadIniDataToInt32("nosection", "port", ini));
            // A missing file is neither read nor created.
            string missing = Path.Combine(Path.GetTempPath(), "flushing_missing.ini");
            Assert.False(INIFileHelper.WriteIniData("db", "port", "1", missing));
            Assert.False(File.Exists(missing));
            // For a missing file the string reader returns an empty string, not the default it was
            // given, unlike the missing-key case above.
            Assert.Equal("", INIFileHelper.ReadIniDataToString("db", "port", "none", missing));
            Assert.Equal(0, INIFileHelper.ReadIniDataToInt32("db", "port", missing));
            Assert.Equal(0, INIFileHelper.ReadIniDataToDouble("gen", "rate", missing));
            Assert.False(INIFileHelper.ReadIniDataToBoolean("flags", "lua", missing));
        }

        [Fact]
        public void Rsa_SignsVerifiesEncryptsAndDecrypts()
        {
            // ReadKeyFile returns key text; RSASign instead takes a key file path, while the
            // RSAHelper calls take the text.
            string pub = RSAUtil.ReadKeyFile(TestDb.PublicKey);
            string pri = RSAUtil.ReadKeyFile(Path.Combine(TestDb.Bin, "../stubs/keys/private.pem"));
            byte[] data = Encoding.UTF8.GetBytes("data=配置&key=item");
            // The signature comes back as Base64, so it is decoded before being checked against
            // the raw UTF-8 bytes of the same string.
            string sign = RSAUtil.RSASign("data=配置&key=item", Path.Combine(TestDb.Bin, "../stubs/keys/private.pem"));
            Assert.True(RSAHelper.pubVerify(data, Convert.FromBase64String(sign), pub));

            byte[] tampered = Convert.FromBase64String(sign);
            tampered[5] ^= 1;
            Assert.False(RSAHelper.pubVerify(data, tampered, pub));
            Assert.False(RSAHelper.pubVerify(Encoding.UTF8.GetBytes("data=配置&key=other"), Convert.FromBase64String(sign), pub));

            // pubEncrypt yields raw bytes while priDecrypt expects Base64, so the round trip
            // converts between them.
            Assert.Equal("明文 text", RSAHelper.priDecrypt(Convert.ToBase64String(RSAHelper.pubEncrypt("明文 text", pub)), pri));
            Assert.ThrowsAny<Exception>(() => RSAHelper.getKeyPara(pub, 0));

            // A key pair whose private DER has other lengths (d here has a leading zero).
            string keys = Path.Combine(TestDb.Bin, "../tests/FlushingConfigs.Tests/keys/");
            string otherSign = RSAUtil.RSASign("data=配置&key=item", keys + "other_private.pem");
            Assert.True(RSAHelper.pubVerify(data, Convert.FromBase64String(otherSign), RSAUtil.ReadKeyFile(keys + "other_public.pem")));
        }

        [Fact]
        public void Compress_RoundTripsAndCapsTheSize()
        {
            // One short phrase repeated 100 times, so deflate clearly shrinks it.
            byte[] text = Encoding.UTF8.GetBytes(string.Concat(Enumerable.Repeat("压缩 data ", 100)));
            byte[] deflated = CompressUtil.Deflate(text);
            Assert.True(deflated.Length < text.Length);
            Assert.Equal(text, CompressUtil.InFlate(deflated));
            Assert.Equal(Encoding.UTF8.GetString(text), CompressUtil.InFlate(deflated, Encoding.UTF8));
            Assert.Equal("压缩 data", CompressUtil.zb64decode(CompressUtil.zb64encode("压缩 data")));
            Assert.Equal(text, CompressUtil.GZipDecode(CompressUtil.GZipEncode(text)));
            Assert.Equal(Encoding.UTF8.GetString(text), Encoding.UTF8.GetString(CompressUtil.GZipDecode(CompressUtil.GZipEncode(Encoding.UTF8.GetString(text)))));

            // 10 MiB is the most it takes in and gives out.
            byte[] big = new byte[1024 * 1024 * 10 + 1];
            // One byte over the cap is refused on input.
            Assert.Throws<CompressUtil.DataTooLargeException>(() => CompressUtil.Deflate(big));
            // Exactly 10 MiB of zeros is accepted and inflates back in full, so the limit is
            // inclusive.
            byte[] bomb = CompressUtil.Deflate(new byte[1024 * 1024 * 10]);
            Assert.Equal(1024 * 1024 * 10, CompressUtil.InFlate(bomb).Length);
            // GZip takes any size in; a gzip member is a 10-byte header, the deflate data, an 8-byte trailer.
            byte[] gzBomb = CompressUtil.GZipEncode(big);
            // Dropping the gzip header and trailer leaves the raw deflate stream of big, which
            // InFlate takes in but which inflates to one byte over the cap.
            byte[] bigBomb = gzBomb.Skip(10).Take(gzBomb.Length - 18).ToArray();
            Assert.Throws<CompressUtil.DataTooLargeException>(() => CompressUtil.InFlate(bigBomb));
            Assert.Throws<CompressUtil.DataTooLargeException>(() => CompressUtil.GZipDecode(gzBomb));
        }

        [Fact]
        public void Http_PostsAndGetsAgainstALocalListener()
        {
            // Binding port 0 lets the system pick a free port, which is read and released so
            // HttpListener can take it.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            string url = $"http://127.0.0.1:{port}/echo/";
            var listener = new HttpListener();
            listener.Prefixes.Add(url);
            listener.Start();
            var requests = new List<string>();
            // The server thread answers one request at a time, prefixing "got " to whatever
            // arrived, in the form each helper method sends and expects.
            var server = new Thread(() =>
            {
                while (true)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { return; }
                    var req = ctx.Request;
                    byte[] body;
                    using (var ms = new MemoryStream()) { req.InputStream.CopyTo(ms); body = ms.ToArray(); }
                    byte[] reply;
                    // The GET branch decodes the Base64 query, the octet-stream branch inflates
                    // the body and deflates the reply, and any other POST is echoed as plain
                    // UTF-8.
                    if (req.HttpMethod == "GET")
                    {
                        // GetBase64 sends the Base64 of the text as the query and reads Base64 back.
                        string text = Encoding.UTF8.GetString(Convert.FromBase64String(req.Url.Query.Substring(1)));
                        reply = Encoding.UTF8.GetBytes(Convert.ToBase64String(Encoding.UTF8.GetBytes("got " + text)));
                    }
                    else if (req.ContentType == "application/octet-stream")
                        reply = CompressUtil.Deflate(Encoding.UTF8.GetBytes("got " + CompressUtil.InFlate(body, Encoding.UTF8)));
                    else
                        reply = Encoding.UTF8.GetBytes("got " + Encoding.UTF8.GetString(body));
                    ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                    ctx.Response.Close();
                }
            }) { IsBackground = true };
            server.Start();
            try
            {
                Assert.Equal("got a=1&b=中", HttpHelper.Instance.Post(url, "a=1&b=中"));
                // PostDeflate must deflate its body, label it octet-stream and inflate the reply.
                Assert.Equal("got 压缩", HttpHelper.Instance.PostDeflate(url, "压缩", Encoding.UTF8));
                Assert.Equal("got 查询", HttpHelper.Instance.GetBase64(url, "查询", Encoding.UTF8));
            }
            finally
            {
                // Closing in finally stops the server thread and frees the port even when an
                // assertion fails.
                listener.Close();
            }
            // With the listener closed nothing answers, and the failure surfaces as WebException.
            Assert.Throws<WebException>(() => HttpHelper.Instance.PostDeflate(url, "x", Encoding.UTF8));

            // By default the keys are sorted, so b then a becomes a=1&b=2.
            Assert.Equal("a=1&b=2", HttpHelper.getQueryString(new Dictionary<string, string> { { "b", "2" }, { "a", "1" } }));
            Assert.Equal("b=2&a=1", HttpHelper.getQueryString(new Dictionary<string, string> { { "b", "2" }, { "a", "1" } }, false));
            Assert.Equal("", HttpHelper.getQueryString(new Dictionary<string, string>()));
        }

        [Fact]
        public void LoadResourceDll_LeavesOtherNamesToTheRuntime()
        {
            CSharpUtil.Net.LoadResourceDll.RegistDLL();
            // Registering twice must not break resolution: a name no resource holds still reaches
            // the runtime, which throws FileNotFoundException.
            LoadResourceDll.RegistDLL();
            Assert.Throws<FileNotFoundException>(() => System.Reflection.Assembly.Load("NoSuchAssembly"));
        }

        [Fact]
        public void TxtFileEncoding_ReadsTheBom()
        {
            Assert.Equal(Encoding.UTF8, TxtFileEncoding.GetEncoding(TempFile("enc_utf8.txt", new byte[] { 0xEF, 0xBB, 0xBF, 0x41 })));
            Assert.Equal(Encoding.Unicode, TxtFileEncoding.GetEncoding(TempFile("enc_le.txt", new byte[] { 0xFF, 0xFE, 0x41, 0x00 })));
            Assert.Equal(Encoding.BigEndianUnicode, TxtFileEncoding.GetEncoding(TempFile("enc_be.txt", new byte[] { 0xFE, 0xFF, 0x00, 0x41 })));
            Assert.Equal(Encoding.ASCII, TxtFileEncoding.GetEncoding(TempFile("enc_none.txt", new byte[] { 0x41, 0x42, 0x43 }), Encoding.ASCII));
            Assert.Equal(Encoding.ASCII, TxtFileEncoding.GetEncoding(TempFile("enc_short.txt", new byte[] { 0xEF }), Encoding.ASCII));
            // A file that another reader holds open, sharing it for reading only.
            string held = TempFile("enc_held.txt", new byte[] { 0xEF, 0xBB, 0xBF, 0x41 });
            // The open handle shares the file for reading only, so GetEncoding can succeed only by
            // opening it for read access alone.
            using (File.Open(held, FileMode.Open, FileAccess.Read, FileShare.Read))
                Assert.Equal(Encoding.UTF8, TxtFileEncoding.GetEncoding(held));
            using (var fs = File.OpenRead(TempFile("enc_pos.txt", new byte[] { 0xFF, 0xFE, 0xFF, 0x00 })))
            {
                // GetEncoding also takes an open stream; this one is moved past its first byte
                // before the call.
                fs.Seek(1, SeekOrigin.Begin);
                // FF FE FF is not read as UTF-16, and the stream's position is kept.
                Assert.Equal(Encoding.ASCII, TxtFileEncoding.GetEncoding(fs, Encoding.ASCII));
                Assert.Equal(1, fs.Position);
            }
        }
    }
}
