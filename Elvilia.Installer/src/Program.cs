using System;

using NLog;

namespace Elvilia.Installer
{
    /// <summary>
    /// The installer's command lines, one per mode:
    ///   update version msiFileName appFolder True|False
    ///       the add-in's update: downloads the MSI that the loader manifest in appFolder points at and
    ///       installs it; the last argument says whether it may install while Outlook runs.
    ///   install msiPath version [msiProperties]
    ///   uninstall msiPath version [msiProperties]
    ///       the setup's silent install or uninstall of the MSI beside it.
    /// The process exit code is the installer's: for update 0 = updated, 1 = cancelled, 2 = not permitted
    /// (the add-in stops checking), 3 = download failed, otherwise msiexec's; for install and uninstall a
    /// Windows Installer code (msiexec's, or 1638 when Elvilia is already there, 1603 when the user cancels).
    /// A command line that fits no mode gives ERROR_INVALID_COMMAND_LINE, a run that throws
    /// ERROR_INSTALL_FAILURE.
    /// </summary>
    public static class Program
    {
        private static Logger _logger;

        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        [STAThread]
        public static int Main(string[] args)
        {
            Logger.Info("Installer started with arguments: {0}", String.Join(" ", args));
            try
            {
                var installer = CreateInstaller(args);
                if (installer == null)
                {
                    Logger.Error("Unknown command line");
                    return (int) MsiError.ERROR_INVALID_COMMAND_LINE;
                }

                var result = installer.Execute();
                Logger.Info("Installer finished: {0}, exit code {1}", result, installer.ExitCode);
                return installer.ExitCode;
            }
            catch (Exception e)
            {
                Logger.Error("Installer failed", e);
                return (int) MsiError.ERROR_INSTALL_FAILURE;
            }
        }

        private static IInstaller CreateInstaller(string[] args)
        {
            var mode = args.Length > 0 ? args[0].ToLowerInvariant() : null;
            // Properties are optional; MsiInstaller needs a string, not null.
            var msiProperties = args.Length == 4 ? args[3] : String.Empty;

            if (mode == "update" && args.Length == 5)
            {
                return new UpdateInstaller(args[1], args[2], args[3], Boolean.Parse(args[4]));
            }
            if (mode == "install" && (args.Length == 3 || args.Length == 4))
            {
                return new EmbeddedInstaller(args[1], InstallMode.Install, args[2], msiProperties);
            }
            if (mode == "uninstall" && (args.Length == 3 || args.Length == 4))
            {
                return new EmbeddedInstaller(args[1], InstallMode.Uninstall, args[2], msiProperties);
            }
            return null;
        }
    }
}
