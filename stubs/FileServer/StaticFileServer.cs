// Stand-in for the servers that the programs download from, which can't be had here: the update
// feed and the drivers' setup archive. Serves the files of one folder over HTTP on 127.0.0.1. A request's path names the file under the folder; a query, when there is
// one, is added to the file name after an underscore (.../updates?status=beta is the file
// .../updates_status=beta). Run: mono Stubs.FileServer.exe FOLDER PORT
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace Stubs.FileServer
{
    public sealed class StaticFileServer : IDisposable
    {
        private readonly string folder;
        private readonly HttpListener listener = new HttpListener();

        public StaticFileServer(string folder, int port)
        {
            this.folder = folder;
            this.Address = $"http://127.0.0.1:{port}/";
            this.listener.Prefixes.Add(this.Address);
            this.listener.Start();
            new Thread(this.Serve) { IsBackground = true }.Start();
        }

        public string Address { get; }

        public static void Main(string[] args)
        {
            using (var server = new StaticFileServer(args[0], int.Parse(args[1])))
            {
                Console.WriteLine($"Serving {args[0]} at {server.Address}; Enter stops.");
                Console.ReadLine();
            }
        }

        private void Serve()
        {
            while (this.listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = this.listener.GetContext();
                }
                catch (Exception ex) when (ex is HttpListenerException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                Uri url = context.Request.Url;
                string name = Uri.UnescapeDataString(url.AbsolutePath).TrimStart('/') + (url.Query.Length > 1 ? "_" + url.Query.Substring(1) : "");
                string path = Path.Combine(this.folder, name.Replace('/', Path.DirectorySeparatorChar));
                using (HttpListenerResponse response = context.Response)
                {
                    if (!File.Exists(path))
                    {
                        response.StatusCode = 404;
                        continue;
                    }
                    byte[] body = File.ReadAllBytes(path);
                    response.ContentLength64 = body.Length;
                    response.OutputStream.Write(body, 0, body.Length);
                }
            }
        }

        public void Dispose()
        {
            this.listener.Close();
        }
    }
}
