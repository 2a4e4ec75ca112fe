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
        private readonly string _arguments;
        private Process _process;

        public SecondBackend(string arguments = "")
        {
            _arguments = arguments;
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
        }

        /// <summary>
        /// The checkout's root folder, found upwards from the test assembly.
        /// </summary>
        public static string RepositoryRoot
        {
            get
            {
                var folder = AppDomain.CurrentDomain.BaseDirectory;
                while (!File.Exists(Path.Combine(folder, "Elvilia.sln")))
                    folder = Path.GetDirectoryName(folder.TrimEnd('/'));
                return folder;
            }
        }

        public int Port { get; private set; }

        public void Start()
        {
            var program = Path.Combine(RepositoryRoot, "stubs/Backend/bin/Debug/net48/Backend.exe");
            _process = Process.Start(new ProcessStartInfo("mono", string.Format("\"{0}\" --port {1} {2}", program, Port, _arguments))
                { UseShellExecute = false, RedirectStandardOutput = true });

            // Its first line says it listens; the request log after it is drained and dropped.
            var first = _process.StandardOutput.ReadLine();
            if (first == null || !first.StartsWith("Backend listening"))
                throw new InvalidOperationException("The second backend did not start: " + first);
            var output = _process.StandardOutput;
            new Thread(() => output.ReadToEnd()) { IsBackground = true }.Start();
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
