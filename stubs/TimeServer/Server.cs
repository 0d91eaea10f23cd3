// Replacement of worldclockapi.com's time service: an HTTP server on a loopback port that answers
// any GET (also a proxied one, "GET http://worldclockapi.com/... HTTP/1.1") with
// {"currentFileTime": <now as a Windows file time, UTC>}. The game's URL stays; a run sets
// http_proxy=http://127.0.0.1:<port> so that the request reaches this server.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace TimeServer
{
    public sealed class Server : IDisposable
    {
        private readonly TcpListener _listener;

        public int Port { get; }

        // Port 0 takes a free one.
        public Server(int port)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _listener.Start();
            Port = ((IPEndPoint)_listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        private void Accept()
        {
            while (true)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (SocketException) { return; }
                catch (ObjectDisposedException) { return; }
                ThreadPool.QueueUserWorkItem(_ => Answer(client));
            }
        }

        private static void Answer(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? "";
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                    bool isGet = requestLine.StartsWith("GET ", StringComparison.Ordinal);
                    string body = isGet ? "{\"currentFileTime\": " + DateTime.UtcNow.ToFileTimeUtc() + "}" : "";
                    string status = isGet ? "200 OK" : "405 Method Not Allowed";
                    byte[] response = Encoding.ASCII.GetBytes(
                        $"HTTP/1.1 {status}\r\nContent-Type: application/json\r\nContent-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                    stream.Write(response, 0, response.Length);
                }
                catch (IOException) { }
            }
        }

        public void Dispose() => _listener.Stop();
    }

    public static class Program
    {
        // dotnet run --project stubs/TimeServer -- [port]
        public static void Main(string[] args)
        {
            var server = new Server(args.Length > 0 ? int.Parse(args[0]) : 8089);
            Console.WriteLine($"Time server on http://127.0.0.1:{server.Port} (set http_proxy=http://127.0.0.1:{server.Port})");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
