using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Forms;
using Elvilia.Helpers;
using Microsoft.Win32;
using Xunit;

namespace Elvilia.Installer.Tests
{
    public class InstallerTests : IClassFixture<InstallerMachine>, IDisposable
    {
        private const string MsiKey = @"Software\Elvilia\Elvilia for Outlook";
        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\";
        /// <summary>
        /// Every key a test may write; Dispose removes each whole tree, so no test sees values left
        /// by another.
        /// </summary>
        private static readonly string[] TestKeys = { MsiKey, UninstallKey + "ElviliaTestEntry", UninstallKey + "ElviliaTestOther" };

        private readonly InstallerMachine _machine;

        public InstallerTests(InstallerMachine machine)
        {
            _machine = machine;
            // xUnit builds a new instance for each test, so this clears anything an earlier,
            // aborted run left behind before the test starts; Dispose repeats the cleanup
            // afterwards.
            Dispose();
        }

        public void Dispose()
        {
            foreach (var key in TestKeys)
            {
                // The false argument makes a missing key no error, which is the usual case.
                Registry.CurrentUser.DeleteSubKeyTree(key, false);
            }
            // Without this, a failure code set by one theory would reach the msiexec runs of the
            // next test.
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", null);
        }

        [Fact]
        public void TheUpdateDownloadsTheMsiFromTheBackendAndInstallsIt()
        {
            Assert.Equal(0, Update("2.1.0", out var boxes));
            Assert.Equal(0, boxes);
            // A successful update must leave no Elvilia.msi in the temporary folder.
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "Elvilia.msi")));
        }

        [Fact]
        public void AManifestPropertyWithSpacesReachesMsiexecAsOneProperty()
        {
            var manifest = Path.Combine(_machine.AppFolder, "adxloader.dll.manifest");
            var original = File.ReadAllText(manifest);
            File.WriteAllText(manifest, original.Replace("</customProperties>",
                "<AdxLoaderMsiProperty name=\"ARPCOMMENTS\" value=\"Elvilia for Outlook\" /></customProperties>"));
            try
            {
                Assert.Equal(0, Update("2.1.0", out _));
            }
            finally
            {
                // The add-in folder belongs to the class fixture, so the manifest is put back for
                // the tests that follow.
                File.WriteAllText(manifest, original);
            }
        }

        [Theory]
        [InlineData("9.9.9", null, 3)]   // the backend has no such MSI
        [InlineData("2.1.0", "87", 87)]  // msiexec fails with ERROR_INVALID_PARAMETER
        public void AFailedUpdateTellsTheUserAndExitsWithItsCode(string version, string msiexecCode, int exitCode)
        {
            Environment.SetEnvironmentVariable("MSIEXEC_EXIT_CODE", msiexecCode);
            // Both cases show exactly one message box: exit code 3 when the backend has no MSI for
            // the version, otherwise msiexec's own code passed through.
            Assert.Equal(exitCode, Update(version, out var boxes));
            Assert.Equal(1, boxes);
        }

        // A Linux exit status keeps 8 bits, so the codes above 255 cannot come back from the msiexec stand-in.
        [Theory]
        [InlineData(0, InstallResult.Success)]
        [InlineData(3010, InstallResult.Success)]   // installed, a restart completes it
        [InlineData(1618, InstallResult.AlreadyInstalled)]
        [InlineData(1638, InstallResult.AlreadyInstalled)]
        [InlineData(1625, InstallResult.PrivilegeError)]
        [InlineData(1603, InstallResult.OtherError)]
        public void MsiexecCodesMapToResults(int code, InstallResult result)
        {
            // Calls the private decoder directly, so codes above 255 such as 3010 or 1638 are
            // checked without passing through a process exit status.
            var decode = typeof(MsiInstaller).GetMethod("DecodeExitCode", BindingFlags.NonPublic | BindingFlags.Instance);
            var installer = new MsiInstaller(InstallMode.Install, InstallUI.Basic, _machine.Package, "", new Version(2, 1, 0));
            Assert.Equal(result, decode.Invoke(installer, new object[] { code }));
        }

        [Theory]
        [InlineData(InstallMode.Install, "2.1.0", InstallResult.AlreadyInstalled, 1638)]
        [InlineData(InstallMode.Install, "2.2.0", InstallResult.Success, 0)]
        [InlineData(InstallMode.Uninstall, "2.0.0", InstallResult.AlreadyInstalled, 1638)]
        [InlineData(InstallMode.Uninstall, "2.1.0", InstallResult.Success, 0)]
        public void TheInstalledVersionDecidesWhetherMsiexecRuns(InstallMode mode, string version, InstallResult result, int exitCode)
        {
            // With 2.1.0 recorded as installed, installing 2.1.0 or uninstalling 2.0.0 ends with
            // AlreadyInstalled and 1638. Installing 2.2.0 or uninstalling 2.1.0 succeeds with 0.
            SetValues(MsiKey, "Version", "2.1.0");
            var installer = new MsiInstaller(mode, InstallUI.Silent, _machine.Package, "", Version.Parse(version));
            Assert.Equal(result, installer.Execute());
            Assert.Equal(exitCode, installer.ExitCode);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void TheEmbeddedInstallLeavesAnInstalledElviliaAlone(bool clickOnce)
        {
            // Either record is enough: an uninstall entry named Elvilia for Outlook, which stands
            // for the ClickOnce case, or the MSI key's Version value.
            if (clickOnce)
            {
                SetValues(UninstallKey + "ElviliaTestEntry", "DisplayName", "Elvilia for Outlook", "DisplayVersion", "1.0.0.0");
            }
            else
            {
                SetValues(MsiKey, "Version", "2.1.0");
            }
            Assert.Equal(1638, Program.Main(new[] { "install", _machine.Package, "2.1.0" }));
        }

        [Fact]
        public void TheUninstallTellsTheUserOfAClickOnceElviliaItCannotRemove()
        {
            SetValues(UninstallKey + "ElviliaTestEntry", "DisplayName", "Elvilia for Outlook", "DisplayVersion", "1.0.0.0");
            // The installer cannot remove the ClickOnce entry, so the uninstall is expected to
            // show exactly one message box.
            Run(new[] { "uninstall", _machine.Package, "2.1.0" }, out var boxes);
            Assert.Equal(1, boxes);
        }

        // Runs the update as the add-in starts it, closing each message box it shows; returns the exit code.
        private int Update(string version, out int boxes)
        {
            // The arguments are the action, the wanted version, the package's file name, the
            // add-in folder whose manifest points at the fixture's backend, and a final True.
            return Run(new[] { "update", version, "Elvilia.msi", _machine.AppFolder, "True" }, out boxes);
        }

        // Runs the installer with these arguments, closing each message box it shows; returns the exit code.
        private static int Run(string[] args, out int boxes)
        {
            // Main runs on a pool thread, so this thread stays free to find and close the modal
            // boxes that Main opens.
            var run = Task.Run(() => Program.Main(args));
            var closed = new HashSet<Form>();
            var deadline = DateTime.Now.AddMinutes(1);
            // Polls every 100 ms and fails the test after one minute.
            while (!run.Wait(100))
            {
                Assert.True(DateTime.Now < deadline, "the update did not finish");
                // HashSet.Add returns true only for a form not seen before, so each box is closed
                // once and counted once. ToList takes a snapshot before any Close changes
                // OpenForms.
                foreach (var box in Application.OpenForms.Cast<Form>().Where(closed.Add).ToList())
                {
                    // A form must be closed on the thread that owns it, so Close is marshalled
                    // there with Invoke.
                    box.Invoke(new Action(box.Close));
                }
            }
            boxes = closed.Count;
            return run.Result;
        }

        private static void SetValues(string key, params string[] namesAndValues)
        {
            using (var subKey = Registry.CurrentUser.CreateSubKey(key))
            {
                // Names and values come in pairs: each even position holds a name and the next one
                // its string value.
                for (var i = 0; i < namesAndValues.Length; i += 2)
                {
                    subKey.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }
    }
}
