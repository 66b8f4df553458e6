// Stand-in for the web server that hosts the site (Debian's xsp4 doesn't start under Mono 6.8): an HttpListener on
// 127.0.0.1 that hands each request to ASP.NET's HttpRuntime in the site's AppDomain.
// Usage: mono Launcher.exe <site folder> <port>
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace Launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var host = (AppHost)ApplicationHost.CreateApplicationHost(typeof(AppHost), "/", Path.GetFullPath(args[0]));
            host.Run(int.Parse(args[1]));
        }
    }

    /// <summary>Lives in the site's AppDomain.</summary>
    public class AppHost : MarshalByRefObject
    {
        public override object InitializeLifetimeService() => null;

        public void Run(int port)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + port + "/");
            while (true)
            {
                var context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => HttpRuntime.ProcessRequest(new ListenerWorkerRequest(context)));
            }
        }
    }

    public class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            using (var memory = new MemoryStream())
            {
                context.Request.InputStream.CopyTo(memory);
                body = memory.ToArray();
            }
        }

        public override string GetHttpVerbName() => context.Request.HttpMethod;
        public override string GetRawUrl() => context.Request.RawUrl;
        // The whole path is the file path (Mono's SimpleWorkerRequest keeps only the first segment, so the output
        // cache, keyed by the file path, would answer every URL of the area with the page it cached first).
        public override string GetFilePath() => GetUriPath();
        public override string GetPathInfo() => "";
        public override string GetKnownRequestHeader(int index) => context.Request.Headers[GetKnownRequestHeaderName(index)];
        public override string[][] GetUnknownRequestHeaders() => context.Request.Headers.AllKeys
            .Where(name => GetKnownRequestHeaderIndex(name) < 0)
            .Select(name => new[] { name, context.Request.Headers[name] }).ToArray();
        public override byte[] GetPreloadedEntityBody() => body;
        public override int GetPreloadedEntityBodyLength() => body.Length;
        public override bool IsEntireEntityBodyIsPreloaded() => true;
        /// <summary>
        /// The status description is ignored, so HttpListener sends its standard reason phrase for
        /// the code instead of the one ASP.NET passes.
        /// </summary>
        public override void SendStatus(int statusCode, string statusDescription) => context.Response.StatusCode = statusCode;

        public override void SendKnownResponseHeader(int index, string value)
        {
            switch (index)
            {
                case HeaderContentType: context.Response.ContentType = value; break;
                case HeaderLocation: context.Response.RedirectLocation = value; break;
                // These headers are not copied; HttpListener writes length, chunking and
                // connection headers itself from how the response is sent.
                case HeaderContentLength: case HeaderTransferEncoding: case HeaderConnection: break;
                default: context.Response.Headers.Add(GetKnownResponseHeaderName(index), value); break;
            }
        }

        public override void SendUnknownResponseHeader(string name, string value) => context.Response.Headers.Add(name, value);
        public override void SendResponseFromMemory(byte[] data, int length) => context.Response.OutputStream.Write(data, 0, length);
        public override void SendResponseFromFile(string filename, long offset, long length)
        {
            using (var file = File.OpenRead(filename))
            {
                file.Seek(offset, SeekOrigin.Begin);
                var data = new byte[length];
                file.Read(data, 0, data.Length);
                SendResponseFromMemory(data, data.Length);
            }
        }
        public override void EndOfRequest() => context.Response.Close();
    }
}
