// Stand-in for the Elvilia backend, which cannot be had here: the front of its listener. Mono's
// HttpListener answers 411 itself to a POST or PUT that states no body length (curl -X POST without
// data) and drops the request, so the public ports relay each connection to the listener on an inner
// port, giving such a request "Content-Length: 0". A relayed connection carries one request.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Elvilia.Stubs.Backend
{
    internal static class Relay
    {
        /// <summary>A loopback port that is free now, for the inner listener.</summary>
        public static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            var port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>Listens on 127.0.0.1:publicPort and hands every request on to the inner port.</summary>
        public static void Start(int publicPort, int innerPort)
        {
            var front = new TcpListener(IPAddress.Loopback, publicPort);
            front.Start();
            new Thread(() =>
            {
                while (true)
                {
                    var client = front.AcceptTcpClient();
                    ThreadPool.QueueUserWorkItem(_ => Pass(client, innerPort));
                }
            }) { IsBackground = true }.Start();
        }

        private static void Pass(TcpClient client, int innerPort)
        {
            try
            {
                using (client)
                using (var inner = new TcpClient("127.0.0.1", innerPort))
                {
                    var from = client.GetStream();
                    var to = inner.GetStream();
                    var head = ReadHead(from);
                    if (head == null) return;
                    var lines = head.Where(l => !HasName(l, "Connection") && !HasName(l, "Host")).ToList();
                    if (!head.Any(l => HasName(l, "Content-Length") || HasName(l, "Transfer-Encoding")))
                        lines.Add("Content-Length: 0");
                    lines.Add("Host: 127.0.0.1:" + innerPort);
                    lines.Add("Connection: close");
                    var bytes = Encoding.ASCII.GetBytes(string.Join("\r\n", lines) + "\r\n\r\n");
                    to.Write(bytes, 0, bytes.Length);
                    Task.Run(() => { try { from.CopyTo(to); } catch (IOException) { } catch (ObjectDisposedException) { } });
                    to.CopyTo(from);
                }
            }
            catch (Exception e) when (e is IOException || e is SocketException || e is ObjectDisposedException)
            {
                // The client or the listener went away; there is nobody left to answer.
            }
        }

        /// <summary>The request line and headers, read up to the blank line; null when the client closed first.</summary>
        private static List<string> ReadHead(Stream from)
        {
            var head = new List<byte>();
            while (head.Count < 4 || head[head.Count - 4] != '\r' || head[head.Count - 3] != '\n' ||
                   head[head.Count - 2] != '\r' || head[head.Count - 1] != '\n')
            {
                var b = from.ReadByte();
                if (b < 0) return null;
                head.Add((byte)b);
            }
            return Encoding.ASCII.GetString(head.ToArray()).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static bool HasName(string line, string name)
        {
            return line.StartsWith(name + ":", StringComparison.OrdinalIgnoreCase);
        }
    }
}
