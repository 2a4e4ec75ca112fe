/*
 * Downloads an MSI package to the temp folder and installs it with the basic UI, which
 * MsiInstaller minimizes. The constructor reads the download base URL, language and custom MSI
 * properties from the manifest in the app folder, then wires the WebClient completion handler.
 * Execute starts the asynchronous download and blocks on an AutoResetEvent until a completion path
 * sets it. After a successful download, the install runs on a separate task, optionally waiting
 * for Outlook to close and restarting it afterwards. Cancelled or failed downloads set exit code
 * 1, 2 or 3, and each completion path deletes the temporary file before setting the event.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using Elvilia.Contexts;

using NLog;

namespace Elvilia.Installer
{
    public class UpdateInstaller : IInstaller
    {
        private static Logger _logger;

        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        /// <summary>
        /// Set by the download-completion handler or by RunInstall; Execute waits on it.
        /// </summary>
        private readonly AutoResetEvent _endEvent = new AutoResetEvent(false);
        private readonly WebClient _client;

        private readonly string _targetPath;
        private readonly Version _version;
        private readonly string _language;
        private readonly string _msiFileName;
        private readonly string _installationUrl;
        private readonly string _msiProperties;
        private readonly bool _inPlaceUpgrade;
        private readonly string _appFolder;
        private readonly AdxLoaderManifest _manifest;
        private readonly AdxLoaderManifestContext _manifestContext;

        public UpdateInstaller(string version, string msiFileName, string appFolder, bool inPlaceUpgrade)
        {
            _client = new WebClient();
            _appFolder = appFolder;
            _manifestContext = new AdxLoaderManifestContext {ManifestFolder = _appFolder};
            _manifest = _manifestContext.ReadManifest();
            _language = _manifest.MsiConfig.Language;
            _installationUrl = _manifest.MsiConfig.InstallationUrl;
            _version = Version.Parse(version);
            _msiFileName = msiFileName;
            _inPlaceUpgrade = inPlaceUpgrade;
            // Each custom property becomes Name="Value" and the pairs are joined by spaces, so
            // properties A=1 and B=x y give A="1" B="x y". A null list gives an empty string.
            _msiProperties = _manifest.MsiConfig.CustomProperties == null 
                        ? String.Empty 
                        : String.Join(" ", _manifest.MsiConfig.CustomProperties.Select(p => String.Format("{0}=\"{1}\"", p.Name, p.Value)));
            // The temp-folder path is both the download target and the package that MsiInstaller
            // installs, and Cleanup deletes it afterwards.
            _targetPath = Path.Combine(Path.GetTempPath(), _msiFileName);

            // Enables visual styles before any MessageBox this class shows.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            WireEvents();
        }

        public InstallResult Result { get; private set; }
        public int ExitCode { get; private set; }
        public Version InstalledVersion { get; private set; }

        public InstallResult Execute()
        {
            StartDownload();
            // Blocks the caller until a completion path sets the event, so Cancel has to be called
            // from another thread.
            _endEvent.WaitOne();
            return Result;
        }

        public void Cancel()
        {
            // CancelAsync makes the completion handler run with Cancelled set, which gives exit
            // code 1.
            _client.CancelAsync();
        }

        private void WireEvents()
        {
            _client.DownloadFileCompleted += (o, args) =>
                {
                    if (args.Cancelled)
                    {
                        Logger.Warn("Update download cancelled");
                        Result = InstallResult.Cancelled;
                        ExitCode = 1;
                        Cleanup();
                        _endEvent.Set();
                    }
                    else if (args.Error != null)
                    {
                        Result = InstallResult.OtherError;
                        Cleanup();
                        // Cleanup runs before the failure dialog, so the partial file is already
                        // deleted while the user reads the message.
                        HandleFailedDownload(args.Error);
                        _endEvent.Set();
                    }
                    else
                    {
                        // Runs the install on a task instead of inside the WebClient completion
                        // callback; Execute stays blocked until RunInstall sets the event.
                        Task.Factory.StartNew(RunInstall);
                    }
                };
        }

        private void RunInstall()
        {
            string outlookExePath = null;
            // An in-place upgrade skips the close-Outlook prompt, so outlookExePath stays null and
            // Outlook is not restarted.
            if (!_inPlaceUpgrade)
            {
                outlookExePath = WaitForOutlookToClose();
            }
            RunMsiExec();
            // Restart Outlook if we closed it
            if (outlookExePath != null)
            {
                RestartOutlook(outlookExePath);
            }
            Cleanup();
            _endEvent.Set();
        }

        private void RunMsiExec()
        {
            var installer = new MsiInstaller(InstallMode.Install, InstallUI.Basic, _targetPath, _msiProperties, _version);
            // If an equal or newer version is registered, this returns AlreadyInstalled without
            // running msiexec. That result reaches the generic failure branch below, with the
            // product-version error code as ExitCode.
            Result = installer.Execute();
            if (Result == InstallResult.Success)
            {
                InstalledVersion = installer.InstalledVersion;
                // Reboot-required runs also decode to Success, so they report 0 as well.
                ExitCode = 0;
            }
            else if (Result == InstallResult.PrivilegeError)
            {
                ExitCode = 2;
                Fail("MSI installation failed due to insufficient permissions.");
            }
            else
            {
                ExitCode = installer.ExitCode;
                Fail("MSI installation failed.");
            }
        }

        private string WaitForOutlookToClose()
        {
            Logger.Info("Waiting for outlook to close");

            string outlookExePath = null;

            Process process;
            // Loops until no OUTLOOK process remains. The dialog offers only OK, so the user must
            // close Outlook before the install can go on.
            while ((process = Process.GetProcessesByName("OUTLOOK").FirstOrDefault()) != null)
            {
                string message = null;
                try
                {
                    // Grab the process exe path so we can restart outlook
                    outlookExePath = process.MainModule.FileName;
                    message = "Please close Outlook in order to update Elvilia. " +
                              "Outlook will restart when the installation is finished.";

                }
                catch
                {
                    // Reading MainModule can throw; the message then leaves out the restart
                    // promise, though a path captured on an earlier pass of the loop is kept.
                    message = "Please close Outlook in order to update Elvilia.";
                }
                finally
                {
                    MessageBox.Show(message, "Elvilia - Close Outlook", MessageBoxButtons.OK,
                                    MessageBoxIcon.Exclamation);
                }
            }

            return outlookExePath;
        }

        private void RestartOutlook(string outlookExePath)
        {
            try
            {
                Process.Start(outlookExePath);
            }
            catch (Exception e)
            {
                Logger.Warn(string.Format("Could not start outlook from path \"{0}\"", outlookExePath), e);
            }
        }

        private void StartDownload()
        {
            var downloadUrl = _installationUrl + _language + "/" + _version + "/" + _msiFileName;
           
            Logger.Info("Downloading MSI package from {0}", downloadUrl);
            // Returns at once; the outcome arrives in the DownloadFileCompleted handler wired in
            // the constructor.
            _client.DownloadFileAsync(new Uri(downloadUrl), _targetPath);
        }

        private void Cleanup()
        {
            Logger.Info("Deleting temporary files");
            // Any deletion error is swallowed, so cleanup never stops the end event from being
            // set.
            try { File.Delete(_targetPath); } catch { }
        }

        private void HandleFailedDownload(Exception error)
        {
            // Custom network error from WebClient wrapping the socket error
            var socketException = error.InnerException as System.Net.Sockets.SocketException;
            if (socketException != null)
            {
                var code = socketException.SocketErrorCode;
                // Access denied at the socket level gets exit code 2, the same code used for an
                // MSI privilege error, along with a network-policy message.
                if (code == System.Net.Sockets.SocketError.AccessDenied)
                {
                    // Custom error code
                    ExitCode = 2;
                    Fail(error.ToString(), "Your network policies prevented Elvilia from being updated. Contact your IT to get permission to download MSI install packages.");
                    return;
                }
            }
                
            // Default to 3
            ExitCode = 3;
            Fail(error);
        }

        public void Fail(Exception ex)
        {
            Fail(ex.ToString());
        }

        /// <summary>
        /// The overloads all lead to the two-argument form. The exception text or error message
        /// goes to the log, and the user sees the generic support message unless a specific one is
        /// passed.
        /// </summary>
        public void Fail(string errorMessage)
        {
            Fail(errorMessage, "Could not update Elvilia. Please contact support.");
        }

        public void Fail(string errorMessage, string popUpMessage)
        {
            try { Logger.Error(errorMessage); }
            catch { /* We don't care */ }

            // Blocks the calling thread until the user dismisses it, so the caller sets the end
            // event only after that.
            MessageBox.Show(popUpMessage);
        }
    }
}
