// Stand-in for the native toolbar host: the servers that a run reaches through the host's proxy. An HTTP server
// on 127.0.0.1 (a free port) answers http://appfiles.example/ with the files of the storage folder, or 404, and
// records the metrics pings sent to http://metrics.example/. Any other host gets 404.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ToolbarHost
{
    public sealed class AppFileServer : IDisposable
    {
        private readonly string folder;
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly List<string> metricsPings = new List<string>();

        internal AppFileServer(string folder)
        {
            this.folder = folder;
            listener.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port + "/");
            new Thread(Accept) { IsBackground = true, Name = "AppFileServer" }.Start();
        }

        /// <summary>
        /// Raised on the server's thread with the address of each metrics ping.
        /// </summary>
        public event Action<string> MetricsPing;

        public Uri Address { get; private set; }

        public IList<string> MetricsPings
        {
            get
            {
                lock (metricsPings)
                {
                    return metricsPings.ToList();
                }
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException || ex is InvalidOperationException)
                {
                    return;
                }

                ThreadPool.QueueUserWorkItem(_ => Answer(client));
            }
        }

        private void Answer(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                var reader = new StreamReader(stream, Encoding.ASCII);
                string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                string host = null;
                string header;
                while (!string.IsNullOrEmpty(header = reader.ReadLine()))
                {
                    if (header.StartsWith("Host:", StringComparison.OrdinalIgnoreCase))
                    {
                        host = header.Substring(5).Trim();
                    }
                }

                Uri address;
                byte[] body = null;
                if (request.Length == 3 && Uri.TryCreate(request[1], UriKind.Absolute, out address) ||
                    request.Length == 3 && host != null && Uri.TryCreate("http://" + host + request[1], UriKind.Absolute, out address))
                {
                    body = Serve(address);
                }

                string status = body == null ? "404 Not Found" : "200 OK";
                byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: " + (body == null ? 0 : body.Length) + "\r\nConnection: close\r\n\r\n");
                stream.Write(head, 0, head.Length);
                if (body != null)
                {
                    stream.Write(body, 0, body.Length);
                }
            }
        }

        private byte[] Serve(Uri address)
        {
            if (address.Host == "metrics.example")
            {
                lock (metricsPings)
                {
                    metricsPings.Add(address.OriginalString);
                }

                Action<string> ping = MetricsPing;
                if (ping != null)
                {
                    ping(address.OriginalString);
                }

                return new byte[0];
            }

            string[] segments = Uri.UnescapeDataString(address.AbsolutePath).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
            if (address.Host != "appfiles.example" || segments.Length == 0 || segments.Any(s => s == ".."))
            {
                return null;
            }

            string file = Path.Combine(new[] { folder }.Concat(segments).ToArray());
            return File.Exists(file) ? File.ReadAllBytes(file) : null;
        }
    }
}
