using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Elvilia.Tests.Backend
{
    /// <summary>
    /// A backend stand-in of the test's own, on a free port, that the test can stop and start.
    /// </summary>
    internal sealed class SecondBackend : IDisposable
    {
        private Process _process;

        public SecondBackend()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        public int Port { get; private set; }

        public Uri Address
        {
            get { return new Uri("http://127.0.0.1:" + Port + "/"); }
        }

        public void Start()
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(folder, "Elvilia.sln")))
                folder = Path.GetDirectoryName(folder.TrimEnd('/'));
            _process = Process.Start(new ProcessStartInfo("mono",
                Path.Combine(folder, "stubs/Backend/bin/Debug/net48/Backend.exe") + " --port " + Port)
                { UseShellExecute = false, RedirectStandardOutput = true });

            for (var i = 0; i < 100; i++)
            {
                try
                {
                    new WebClient().DownloadString(Address + "_admin/ping");
                    return;
                }
                catch (WebException)
                {
                    Thread.Sleep(100);
                }
            }
            throw new InvalidOperationException("The second backend did not start.");
        }

        public void Stop()
        {
            _process.Kill();
            _process.WaitForExit();
        }

        public void Dispose()
        {
            if (_process != null && !_process.HasExited)
                Stop();
        }
    }
}
