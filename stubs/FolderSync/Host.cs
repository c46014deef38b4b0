// The FolderSync stand-in's own web server: Mono's ASP.NET (System.Web.Hosting) runs
// FolderSync.asmx, fed by an HttpListener. Debian's xsp4 does not start on Mono 6.8.
// Usage: FolderSync.exe <folder of revisions> [prefix, default http://localhost:8731/]
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Web;
using System.Web.Hosting;

namespace FolderSync
{
    public class Host : MarshalByRefObject
    {
        public static void Main(string[] args)
        {
            Start(args[0], args.Length > 1 ? args[1] : "http://localhost:8731/");
            Console.WriteLine("FolderSync stand-in serves " + Path.GetFullPath(args[0]));
            Thread.Sleep(Timeout.Infinite);
        }

        // Serves FolderSync.asmx from this program's folder, with the revisions of the given folder.
        public static void Start(string folder, string prefix)
        {
            Environment.SetEnvironmentVariable("FOLDERSYNC_DIR", Path.GetFullPath(folder));
            string root = AppDomain.CurrentDomain.BaseDirectory;
            string location = typeof(Host).Assembly.Location;
            // ASP.NET looks for the service class in the .dll files of bin/
            Directory.CreateDirectory(Path.Combine(root, "bin"));
            File.Copy(location, Path.Combine(root, "bin", Path.GetFileNameWithoutExtension(location) + ".dll"), true);
            Host host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", root);
            host.Listen(prefix);
        }

        /// <summary>
        /// Returning null gives the Host that ASP.NET's domain creates an unlimited lifetime.
        /// MarshalByRefObject's default instead gives it a lease that runs out when it is left
        /// idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        // Runs in ASP.NET's application domain.
        public void Listen(string prefix)
        {
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(prefix);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    HttpRuntime.ProcessRequest(new ListenerWorkerRequest(listener.GetContext()));
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }

    // Hands one HttpListener request to ASP.NET and its answer back.
    internal class ListenerWorkerRequest : SimpleWorkerRequest
    {
        private readonly HttpListenerContext context;
        private readonly byte[] body;
        private readonly MemoryStream output = new MemoryStream();

        public ListenerWorkerRequest(HttpListenerContext context)
            : base(context.Request.Url.AbsolutePath.TrimStart('/'), context.Request.Url.Query.TrimStart('?'), TextWriter.Null)
        {
            this.context = context;
            MemoryStream input = new MemoryStream();
            context.Request.InputStream.CopyTo(input);
            body = input.ToArray();
        }

        public override string GetHttpVerbName()
        {
            return context.Request.HttpMethod;
        }

        public override string GetKnownRequestHeader(int index)
        {
            return context.Request.Headers[GetKnownRequestHeaderName(index)];
        }

        public override string[][] GetUnknownRequestHeaders()
        {
            string[][] headers = new string[context.Request.Headers.Count][];
            for (int i = 0; i < headers.Length; i++)
            {
                headers[i] = new string[] { context.Request.Headers.GetKey(i), context.Request.Headers.Get(i) };
            }
            return headers;
        }

        public override byte[] GetPreloadedEntityBody()
        {
            return body;
        }

        public override bool IsEntireEntityBodyIsPreloaded()
        {
            return true;
        }

        public override void SendStatus(int statusCode, string statusDescription)
        {
            context.Response.StatusCode = statusCode;
        }

        public override void SendKnownResponseHeader(int index, string value)
        {
            if (index == HeaderContentType)
            {
                context.Response.ContentType = value;
            }
        }

        public override void SendResponseFromMemory(byte[] data, int length)
        {
            output.Write(data, 0, length);
        }

        public override void EndOfRequest()
        {
            context.Response.ContentLength64 = output.Length;
            output.WriteTo(context.Response.OutputStream);
            context.Response.Close();
        }
    }
}
