// Stand-in for the receiving program that FlushData.Send uploads to, which is not to be had here.
// Listens on http://127.0.0.1:80/ at the api path, inflates each request, checks its sign with the
// public key, stores the model's data in <dataDir>/<key> and answers "success" deflated, or an error text.
// Usage: mono Receiver.exe <api path> <public key PEM> <data dir>
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using System.Threading;
using CSharpUtil.Net;
using CSharpUtil.RSA;
using Newtonsoft.Json;

public static class Receiver
{
    static void Main(string[] args)
    {
        Start(args[0], args[1], args[2]);
        Console.WriteLine($"receiving at http://127.0.0.1:80{args[0]}, storing in {args[2]}");
        Thread.Sleep(Timeout.Infinite);
    }

    /// <summary>
    /// Starts listening on a background thread; Stop the listener to end it.
    /// </summary>
    public static HttpListener Start(string api, string publicKeyFile, string dataDir)
    {
        string pubKey = RSAUtil.ReadKeyFile(publicKeyFile);
        Directory.CreateDirectory(dataDir);
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:80{api.TrimEnd('/')}/");
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { return; }
                byte[] reply = CompressUtil.Deflate(Encoding.UTF8.GetBytes(Receive(ctx.Request, pubKey, dataDir)));
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            }
        }) { IsBackground = true }.Start();
        return listener;
    }

    static string Receive(HttpListenerRequest request, string pubKey, string dataDir)
    {
        Dictionary<string, string> parms;
        try
        {
            parms = JsonConvert.DeserializeObject<Dictionary<string, string>>(Encoding.UTF8.GetString(CompressUtil.InFlate(request.InputStream)));
        }
        catch (Exception ex)
        {
            return "bad request: " + ex.Message;
        }
        if (parms == null || !parms.TryGetValue("sign", out var sign) || !parms.ContainsKey("key") || !parms.ContainsKey("data"))
            return "bad request: key, data and sign are needed";
        parms.Remove("sign");
        bool signed;
        try
        {
            signed = RSAHelper.pubVerify(Encoding.UTF8.GetBytes(HttpHelper.getQueryString(parms)), Convert.FromBase64String(sign), pubKey);
        }
        catch (FormatException)
        {
            signed = false;
        }
        if (!signed) return "sign error";
        File.WriteAllText(Path.Combine(dataDir, parms["key"]), parms["data"], new UTF8Encoding(false));
        return "success";
    }
}
