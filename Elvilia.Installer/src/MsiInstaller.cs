/*
 * Wraps a single msiexec run. It builds the command line from a UI level, a mode, the package path
 * and cleaned extra properties, starts msiexec, waits for it to exit and maps the exit code to an
 * InstallResult. InstalledVersion is read from a per-user registry value on every access. Execute
 * checks it first, skipping an install when an equal or newer version is registered and an
 * uninstall when a newer one is. Exceptions inside Execute are logged and reported as OtherError
 * instead of being thrown.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using NLog;

namespace Elvilia.Installer
{
    public class MsiInstaller : IInstaller
    {
        /// <summary>
        /// Per-user key whose "Version" value records the installed MSI version.
        /// </summary>
        private const string RegistryKey = @"Software\Elvilia\Elvilia for Outlook";
        /// <summary>
        /// Win32 ShowWindow command for minimizing a window.
        /// </summary>
        private const int SW_MINIMIZE = 6;

        private static Logger _logger;

        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        public MsiInstaller(InstallMode mode, InstallUI ui, string msiPath, string extraProperties, Version version)
        {
            _mode = mode;
            _ui = ui;
            _msiPath = msiPath;
            // Cleaned once at construction; the string must not be null, because Regex.Replace
            // throws ArgumentNullException on null input.
            _extraProperties = CleanExtraProperties(extraProperties);
            _version = version;
            // -1 means msiexec has not reported an exit code yet. It stays -1 if Execute returns
            // on the null-process path.
            ExitCode = -1;
        }

        public int ExitCode { get; private set; }
        public InstallResult Result { get; private set; }

        public Version InstalledVersion
        {
            // Not cached: every read goes to the registry, so after msiexec finishes it reflects
            // the new state.
            get
            {
                try
                {
                    using (var subKey = Registry.CurrentUser.OpenSubKey(RegistryKey))
                    {
                        if (subKey == null)
                        {
                            return null;
                        }
                        var version = (string) subKey.GetValue("Version");
                        // A key without a Version value gives null, and Version.Parse(null)
                        // throws. That case and any malformed value are caught below and reported
                        // as null.
                        return Version.Parse(version);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error(String.Format("Error occurred while reading MSI registry key {0}", RegistryKey), e);
                    return null;
                }
            }
        }

        private readonly InstallMode _mode;
        private readonly InstallUI _ui;
        private readonly string _msiPath;
        private readonly string _extraProperties;
        private readonly Version _version;

        public InstallResult Execute()
        {
            try
            {
                var installedVersion = InstalledVersion;
                Logger.Info("Installed version: {0}", installedVersion);

                if ((installedVersion != null && installedVersion >= _version && _mode == InstallMode.Install)
                    || (installedVersion > _version && _mode == InstallMode.Uninstall))
                {
                    Logger.Info("Higher or equal MSI version already installed.");
                    Result = InstallResult.AlreadyInstalled;
                    ExitCode = (int) MsiError.ERROR_PRODUCT_VERSION;
                    return Result;
                }

                // Produces, for example, /qn /i "C:\temp\pkg.msi" A="1". Only the package path is
                // quoted here, so the extra properties must already carry their own quoting.
                var arguments = String.Format(@"{0} {1} ""{2}"" {3}",
                                              EncodeInstallUI(_ui), EncodeMode(_mode), _msiPath, _extraProperties);

                Logger.Info(@"Executing msi package {0} with arguments ""{1}""", _msiPath, arguments);

                var psi = new ProcessStartInfo
                {
                    FileName = "msiexec.exe",
                    Arguments = arguments,
                    UseShellExecute = false
                };

                using (var process = Process.Start(psi))
                {
                    // If no process is started, this returns OtherError directly, with ExitCode
                    // still -1.
                    if (process == null)
                    {
                        Logger.Error("Process was null");
                        return InstallResult.OtherError;
                    }

                    // Only the Basic UI shows progress windows; Silent shows none.
                    if (_ui == InstallUI.Basic)
                    {
                        MinimizeInstallationWindows(process);
                    }
                    // Blocks the calling thread until msiexec exits.
                    process.WaitForExit();

                    ExitCode = process.ExitCode;
                    Result = DecodeExitCode(process.ExitCode);

                    if (Result != InstallResult.Success)
                    {
                        Logger.Error("MSI installation failed. {0}. Error code: {1}", Result, process.ExitCode);
                    }
                    else
                    {
                        Logger.Info("MSI installation succeeded.");
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Uncaught exception during Execute", e);
                Result = InstallResult.OtherError;
            }
            return Result;
        }

        [DllImport("user32.dll", EntryPoint = "ShowWindow")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        private void MinimizeInstallationWindows(Process installerProc)
        {
            try
            {
                // Waits until the new msiexec is idle so its window exists. It then minimizes the
                // main window of every process named msiexec, including any that were already
                // running. A failure, such as no window existing, is only logged.
                installerProc.WaitForInputIdle();
                var processes = Process.GetProcessesByName("msiexec");
                for (var i = 0; i < processes.Length; i++)
                {
                    ShowWindow(processes[i].MainWindowHandle, SW_MINIMIZE);
                }
            }
            catch (Exception e)
            {
                Logger.Error("Uncaught exception while hiding installation window", e);
            }
        }

        private string EncodeMode(InstallMode mode)
        {
            return mode == InstallMode.Install ? "/i" : "/x";
        }

        private InstallResult DecodeExitCode(int exitCode)
        {
            // A reboot-required success still counts as Success, and any code not listed falls
            // through to OtherError.
            var msiExitCode = (MsiError) exitCode;
            switch (msiExitCode)
            {
                case MsiError.ERROR_SUCCESS:
                case MsiError.ERROR_SUCCESS_REBOOT_REQUIRED:
                    return InstallResult.Success;
                // An install already running in another msiexec is reported the same way as a
                // version conflict.
                case MsiError.ERROR_INSTALL_ALREADY_RUNNING:
                case MsiError.ERROR_PRODUCT_VERSION:
                    return InstallResult.AlreadyInstalled;
                case MsiError.ERROR_INSTALL_PACKAGE_REJECTED:
                    return InstallResult.PrivilegeError;
                default:
                    return InstallResult.OtherError;
            }
        }

        private string EncodeInstallUI(InstallUI ui)
        {
            switch (ui)
            {
                case InstallUI.Basic:
                    return "/qb!";
                case InstallUI.Full:
                    return "/qf";
                case InstallUI.Silent:
                    return "/qn";
            }
            // Any value outside the three handled ones yields null, which String.Format renders as
            // an empty string.
            return null;
        }

        private string CleanExtraProperties(string rawProperties)
        {
            // Gives properties without a value (X= at the end or before whitespace) an explicit empty value X=""
            var valueMatcher = new Regex(@"([a-zA-Z0-9]+)=(?:\z|\s)");
            // Example: "A=1 B= C=" becomes "A=1 B="" C="" ". Each match consumes the following
            // whitespace or the end of the string, and the replacement adds back one trailing
            // space.
            return valueMatcher.Replace(rawProperties, (Match m) => String.Format("{0}=\"\" ", m.Groups[1]));
        }
    }
}
