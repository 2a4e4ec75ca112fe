using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace Elvilia.Installer.Tests
{
    /// <summary>
    /// What the installer meets on a user's machine: msiexec (the stand-in, first on PATH), a backend
    /// serving Data/files on a port of its own, and an add-in folder whose loader manifest points there.
    /// </summary>
    public sealed class InstallerMachine : IDisposable
    {
        private readonly Process _backend;

        public InstallerMachine()
        {
            var here = Path.GetDirectoryName(typeof(InstallerMachine).Assembly.Location);
            var root = here;
            while (!File.Exists(Path.Combine(root, "Elvilia.sln")))
            {
                root = Path.GetDirectoryName(root);
            }
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "msiexec", "bin", "Debug", "net48")
                                                       + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            var port = ((IPEndPoint) free.LocalEndpoint).Port;
            free.Stop();
            _backend = Process.Start(new ProcessStartInfo("mono", String.Format("\"{0}\" --port {1} --files \"{2}\"",
                Path.Combine(root, "stubs", "Backend", "bin", "Debug", "net48", "Backend.exe"), port, Path.Combine(here, "Data", "files")))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Its first line says it listens; the request log after it is drained and dropped.
            Assert.StartsWith("Backend listening", _backend.StandardOutput.ReadLine());
            new Thread(() => _backend.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();

            AppFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(AppFolder);
            File.WriteAllText(Path.Combine(AppFolder, "adxloader.dll.manifest"),
                File.ReadAllText(Path.Combine(here, "Data", "app", "adxloader.dll.manifest")).Replace(":5055/", ":" + port + "/"));
            Package = Path.Combine(here, "Data", "files", "en", "2.1.0", "Elvilia.msi");
        }

        public string AppFolder { get; private set; }

        public string Package { get; private set; }

        public void Dispose()
        {
            _backend.Kill();
            Directory.Delete(AppFolder, true);
        }
    }
}
