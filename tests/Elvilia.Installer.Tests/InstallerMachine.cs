using System;
using System.IO;
using Elvilia.Tests.Backend;

namespace Elvilia.Installer.Tests
{
    /// <summary>
    /// What the installer meets on a user's machine: msiexec (the stand-in, first on PATH), a backend
    /// serving Data/files on a port of its own, and an add-in folder whose loader manifest points there.
    /// </summary>
    public sealed class InstallerMachine : IDisposable
    {
        private readonly SecondBackend _backend;

        public InstallerMachine()
        {
            var here = Path.GetDirectoryName(typeof(InstallerMachine).Assembly.Location);
            var root = SecondBackend.RepositoryRoot;
            Environment.SetEnvironmentVariable("PATH", Path.Combine(root, "stubs", "msiexec", "bin", "Debug", "net48")
                                                       + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            _backend = new SecondBackend(String.Format("--files \"{0}\"", Path.Combine(here, "Data", "files")));
            _backend.Start();
            var port = _backend.Port;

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
            _backend.Dispose();
            Directory.Delete(AppFolder, true);
        }
    }
}
