/*
 * Runs one silent MSI install or uninstall of a local package, choosing the path from the
 * InstallMode given at construction. An install stops early if an uninstall entry with a parseable
 * ClickOnce version exists or if the registry records an equal or newer MSI version. Otherwise it
 * keeps prompting until Outlook is closed, starts a separate monitor process and hands the work to
 * MsiInstaller. An uninstall runs msiexec only when the registered MSI version exactly equals the
 * given one; otherwise it looks for a ClickOnce install and asks the user to remove it by hand.
 * Result, ExitCode and InstalledVersion are read by callers after Execute returns.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows.Forms;
using Elvilia.Helpers;

using NLog;

namespace Elvilia.Installer
{
    public class EmbeddedInstaller : IInstaller
    {
        /// <summary>
        /// The {0} placeholder receives the install type; Install fills it with "installmsi" and
        /// opens the result only after a successful install.
        /// </summary>
        private const string SuccessUrl = "http://www.elvilia.example/outlook/thanks" +
                                          "?utm_source=outlook&utm_medium=app&install_type={0}";

        private static Logger _logger;
        /// <summary>
        /// Fetched on first access and then reused from the static field.
        /// </summary>
        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        private readonly string _msiFileName;
        private readonly InstallMode _mode;
        private readonly Version _version;
        private readonly string _msiProps;
        /// <summary>
        /// Replaced with a new MsiInstaller on each Install or Uninstall call, and null until one
        /// of them runs.
        /// </summary>
        private MsiInstaller _msiInstaller;
        /// <summary>
        /// Filled by Install before ValidateInstall reads it, and read again by Uninstall when no
        /// matching MSI version is registered.
        /// </summary>
        private Version _installedClickOnceVersion;

        public EmbeddedInstaller(string msiFileName, InstallMode mode, string version, string msiProps)
        {
            _msiFileName = msiFileName;
            _mode = mode;
            // Version.Parse throws on a malformed string such as "1.2.x", so a bad version
            // argument fails here rather than in Execute.
            _version = Version.Parse(version);
            _msiProps = msiProps;
        }

        public InstallResult Result { get; private set; }
        public int ExitCode { get; private set; }
        public Version InstalledVersion { get; private set; }

        public InstallResult Execute()
        {
            // Every mode other than Install takes the uninstall path.
            if (_mode == InstallMode.Install)
            {
                return Install();
            }
            return Uninstall();
        }

        private InstallResult Install()
        {
            Logger.Info("Starting MSI installation");
            _msiInstaller = new MsiInstaller(InstallMode.Install, InstallUI.Silent, _msiFileName, _msiProps, _version);

            _installedClickOnceVersion = GetInstalledClickOnceVersion();

            // When ValidateInstall returns false it has already set Result and ExitCode.
            if (!ValidateInstall()) { return Result; }

            if (!WaitForOutlookToClose())
            {
                // A cancelled close-Outlook prompt is reported with the generic MSI
                // install-failure code, so the caller sees a nonzero exit.
                ExitCode = (int) MsiError.ERROR_INSTALL_FAILURE;
                Result = InstallResult.Cancelled;
                return Result;
            }

            // The monitor starts only after every check has passed and Outlook is closed, just
            // before msiexec runs.
            StartInstallMonitor();

            // MsiInstaller.Execute checks the registered version again, then blocks until msiexec
            // exits.
            var msiResult = _msiInstaller.Execute();

            if (msiResult == InstallResult.Success)
            {
                Result = msiResult;
                ExitCode = _msiInstaller.ExitCode;
                Process.Start(String.Format(SuccessUrl, "installmsi"));

            }
            else if (msiResult == InstallResult.AlreadyInstalled)
            {
                Logger.Info("MSI already installed");
                Result = msiResult;
                ExitCode = _msiInstaller.ExitCode;
                MessageBox.Show("Elvilia is already installed. If you are having issues, " +
                                "please uninstall Elvilia through the Control Panel and run " +
                                "this installer again.");
            }
            else if (msiResult == InstallResult.PrivilegeError || msiResult == InstallResult.OtherError)
            {
                // Both branches set the same Result and ExitCode; they differ only in the log
                // text, which notes whether an earlier MSI version is still registered.
                if (_msiInstaller.InstalledVersion != null)
                {
                    Logger.Info("MSI installed failed, but an earlier MSI installation is present. Contact administrator in case MSI privileges have been revoked.");
                    Result = msiResult;
                    ExitCode = _msiInstaller.ExitCode;
                }
                else
                {
                    Logger.Info("MSI install failed.");
                    Result = msiResult;
                    ExitCode = _msiInstaller.ExitCode;
                }
            }
            return Result;
        }

        private InstallResult Uninstall()
        {
            Logger.Info("Starting MSI uninstallation");
            _msiInstaller = new MsiInstaller(InstallMode.Uninstall, InstallUI.Silent, _msiFileName, _msiProps, _version);

            // Set before the uninstall runs, so a failed or skipped uninstall still reports what
            // is registered.
            InstalledVersion = _msiInstaller.InstalledVersion;
            if (_msiInstaller.InstalledVersion == _version)
            {
                var result = _msiInstaller.Execute();
                Result = result;
                ExitCode = _msiInstaller.ExitCode;

                if (result == InstallResult.Success)
                {
                    // Cleared on success, so callers see that nothing is left installed.
                    InstalledVersion = null;
                }
                else if (result == InstallResult.AlreadyInstalled
                         || result == InstallResult.PrivilegeError
                         || result == InstallResult.OtherError)
                {
                    MessageBox.Show("Elvilia could not be uninstalled. " +
                                    "Please manually uninstall through Add/Remove " +
                                    "programs in the Control Panel.");
                }
            }
            else
            {
                _installedClickOnceVersion = GetInstalledClickOnceVersion();
                // Without a matching MSI registration, the ClickOnce version becomes the reported
                // InstalledVersion, or null when none is found.
                InstalledVersion = _installedClickOnceVersion;
                if (_installedClickOnceVersion != null)
                {
                    MessageBox.Show("Elvilia could not be uninstalled. " +
                                    "Please manually uninstall through Add/Remove " +
                                    "programs in the Control Panel.");
                }
            }

            return Result;
        }

        private bool ValidateInstall()
        {
            // A ClickOnce install blocks the MSI install whatever the versions are.
            if (_installedClickOnceVersion != null)
            {
                ExitCode = (int) MsiError.ERROR_PRODUCT_VERSION;
                Result = InstallResult.AlreadyInstalled;
                return false;
            }

            var msiVersion = _msiInstaller.InstalledVersion;
            Logger.Info("Installed MSI version: {0}", msiVersion);

            if (msiVersion != null && msiVersion >= _version)
            {
                Logger.Info("Higher or equal MSI version already installed.");
                Result = InstallResult.AlreadyInstalled;
                ExitCode = (int) MsiError.ERROR_PRODUCT_VERSION;
                return false;
            }
            return true;
        }

        private Version GetInstalledClickOnceVersion()
        {
            Version clickOnceVersion = null;
            try
            {
                // Looks the entry up by display name. A missing entry or an unparseable version
                // leaves the result null, because Version.TryParse sets its out value to null on
                // failure.
                var info = UninstallInfo.Find("Elvilia for Outlook");
                if (info != null)
                {
                    Version.TryParse(info.Version, out clickOnceVersion);
                }
            }
            catch (Exception e)
            {
                // Lookup errors are logged and treated as no ClickOnce install, so the MSI install
                // goes on.
                Logger.Error("Exception occurred while finding ClickOnce install info", e);
            }

            return  clickOnceVersion;
        }

        // Returns false if outlook is open and the user cancels
        private bool WaitForOutlookToClose()
        {
            Logger.Info("Waiting for outlook to close");
            // Checked again after every OK click, so the dialog repeats until no OUTLOOK process
            // is left; only Cancel leaves early.
            while (Process.GetProcessesByName("OUTLOOK").Any())
            {
                var result = MessageBox.Show("Please close Outlook in order to install Elvilia.",
                                             "Elvilia - Close Outlook", MessageBoxButtons.OKCancel,
                                             MessageBoxIcon.Exclamation);
                if (result == DialogResult.Cancel)
                {
                    return false;
                }
            }

            return true;
        }

        private void StartInstallMonitor()
        {
            // The returned Process is discarded, so the monitor runs alongside msiexec and its
            // outcome is never checked.
            Process.Start(new ProcessStartInfo
            {
                FileName = "meltebex.exe", 
                Arguments = "msi"
            });
        }
    }
}
