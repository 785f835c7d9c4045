// Stands in for the portal's web server: serves files from a folder and records each request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace WebUiServer
{
    public sealed class ServedRequest
    {
        public string Method;
        public string Path;
        public string NativeVersion; // X-IB-Native-Version request header, or null
        public string Cookie;        // Cookie request header, or null
        public string Body;
    }

    public sealed class Server : IDisposable
    {
        private readonly string _root;
        private readonly HttpListener _listener = new HttpListener();
        private Thread _loop;

        public Server(string root, int port, string build)
        {
            _root = System.IO.Path.GetFullPath(root);
            Build = build;
            _listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        // Build version sent in X-IB-Build-Version.
        public string Build { get; }

        // Every request served so far; lock it when reading.
        public List<ServedRequest> Requests { get; } = new List<ServedRequest>();

        public void Start()
        {
            _listener.Start();
            _loop = new Thread(Loop) { IsBackground = true, Name = "WebUiServer" };
            _loop.Start();
        }

        public void Dispose()
        {
            try { _listener.Stop(); _listener.Close(); } catch (ObjectDisposedException) { }
            if (_loop != null && _loop != Thread.CurrentThread) _loop.Join(2000);
        }

        private void Loop()
        {
            while (true)
            {
                HttpListenerContext ctx;
                try { ctx = _listener.GetContext(); }
                catch (Exception) { return; } // listener stopped
                try { Handle(ctx); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            var req = ctx.Request;
            var res = ctx.Response;
            string body;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var path = req.Url.AbsolutePath;
            lock (Requests)
                Requests.Add(new ServedRequest
                {
                    Method = req.HttpMethod,
                    Path = path,
                    NativeVersion = req.Headers["X-IB-Native-Version"],
                    Cookie = req.Headers["Cookie"],
                    Body = body
                });

            res.Headers["X-IB-Build-Version"] = Build;
            // The portal's session cookie, which the web view keeps and the app's own downloads send back.
            if (req.Headers["Cookie"] == null)
                res.Headers["Set-Cookie"] = "PortalSession=" + Guid.NewGuid().ToString("N") + "; Path=/";
            var file = System.IO.Path.GetFullPath(System.IO.Path.Combine(_root, Uri.UnescapeDataString(path).TrimStart('/')));
            byte[] data;
            if (file.StartsWith(_root + System.IO.Path.DirectorySeparatorChar, StringComparison.Ordinal) && File.Exists(file))
            {
                res.StatusCode = 200;
                res.ContentType = ContentType(file);
                if (file.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase))
                    res.Headers["Content-Disposition"] = "attachment; filename=" + System.IO.Path.GetFileName(file);
                data = File.ReadAllBytes(file);
            }
            else
            {
                res.StatusCode = 404;
                res.ContentType = "text/plain; charset=utf-8";
                data = Encoding.UTF8.GetBytes("Not found: " + path);
            }
            Console.WriteLine(req.HttpMethod + " " + path + " " + res.StatusCode);
            res.ContentLength64 = data.Length;
            res.OutputStream.Write(data, 0, data.Length);
            res.Close();
        }

        private static string ContentType(string file)
        {
            switch (System.IO.Path.GetExtension(file).ToLowerInvariant())
            {
                case ".html": return "text/html; charset=utf-8";
                case ".js": return "application/javascript";
                case ".css": return "text/css";
                case ".json": return "application/json";
                case ".pdf": return "application/pdf";
                default: return "application/octet-stream";
            }
        }
    }
}
