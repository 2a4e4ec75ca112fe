using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Elvilia.Contexts;
using Elvilia.Helpers;
using Elvilia.Office.Outlook.Addin.Services;

namespace Elvilia.Office.Outlook.Addin.Contexts.Update
{
    /// <summary>
    /// Reads the loader manifest, asks MsiService for a newer applicable MSI, and runs the external
    /// installer to apply it.
    /// </summary>
    public sealed class MsiUpdateContext : UpdateContext
    {
        /// <summary>
        /// Manifest context
        /// </summary>
        public AdxLoaderManifestContext ManifestContext { get; private set; }

        /// <summary>
        /// Manifest contents from last manifest read
        /// </summary>
        private AdxLoaderManifest _loaderManifest;

        /// <summary>
        /// Service used to interact with Elvilia msi
        /// </summary>
        public MsiService MsiService { get; private set; }

        /// <summary>
        /// Name of the MSI from latest manifest
        /// </summary>
        private string _newMsiFileName;

        /// <summary>
        /// Indicates if the installation supports in place upgrade
        /// </summary>
        private bool _inPlaceUpgrade;

        /// <summary>
        /// Version to install
        /// </summary>
        private string _newVersion;

        /// <summary>
        /// This value comes from the manifest read by the last check. It is null before the first
        /// check, or when the manifest has no MSI config.
        /// </summary>
        public override string CurrentVersion
        {
            get
            {
                if (_loaderManifest == null)
                {
                    return null;
                }
                if (_loaderManifest.MsiConfig == null)
                {
                    return null;
                }
                return _loaderManifest.MsiConfig.Version;
            }
        }

        public MsiUpdateContext(Func<IObservable<long>> updateTimer, Func<IObservable<long>> updateFailTimer,
            RunUpdateContext runUpdate, MsiService msiService, AdxLoaderManifestContext manifestContext)
            : base(updateTimer, updateFailTimer, runUpdate)
        {
            MsiService = msiService;
            ManifestContext = manifestContext;
        }

        /// <summary>
        /// Checks for the latest update.
        /// </summary>
        /// <returns>New update exists</returns>
        public override bool NewerVersionExists()
        {
            // The results are stored in fields so that RunUpdate uses the values from the most
            // recent check.
            return CheckForMsiUpdates(out _newVersion, out _newMsiFileName, out _inPlaceUpgrade);
        }

        /// <summary>
        /// Checks version of Elvilia in manifest
        /// against the latest published version info.
        /// </summary>
        /// <param name="newVersion">Latest version</param>
        /// <param name="newMsiFileName">MSI file</param>
        /// <param name="inPlaceUpgrade">Installations supports in place upgrade</param>
        /// <returns>True if there is newer version of Elvilia.</returns>
        private bool CheckForMsiUpdates(out string newVersion, out string newMsiFileName, out bool inPlaceUpgrade)
        {
            newMsiFileName = null;
            newVersion = null;
            inPlaceUpgrade = false;

            // The manifest is reread on every check, so manifest changes apply to the next round.
            _loaderManifest = ManifestContext.ReadManifest();
            // A missing MsiConfig or installation URL means auto update is disabled. This returns
            // false rather than throwing.
            var installationUrl = _loaderManifest.MsiConfig != null ? _loaderManifest.MsiConfig.InstallationUrl : null;
            if (installationUrl == null)
            {
                Logger.Error("Loader manifest specifies auto update is disabled");
                return false;
            }
            var infoFile = _loaderManifest.MsiConfig.VersionInfoFileName;
            // Relative Uri resolution treats a base ending in "app/" differently from one ending
            // in "app". The first keeps "app" and appends the file name. The second replaces "app"
            // with the file name.
            var infoUri = new Uri(new Uri(installationUrl), infoFile).ToString();

            // This is outside the try block, so a null or malformed version makes the caller's
            // catch handle the exception.
            var currentVersion = new Version(CurrentVersion);
            try
            {
                var info = MsiService.GetLatestApplicableUpdate(infoUri, currentVersion);
                if (info == null)
                {
                    return false;
                }

                string version = info.Version;
                string fileName = info.FileName;

                // Missing fields are thrown as an error and caught below. The error is logged and
                // the check reports no update.
                if (version == null || fileName == null)
                {
                    throw new InvalidOperationException("Parsed version info was malformatted");
                }

                newVersion = version;
                newMsiFileName = fileName;
                inPlaceUpgrade = info.InPlaceUpgrade;
                return true;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error while checking for MSI updates", ex);
                return false;
            }
        }

        protected override int RunUpdate()
        {
            try
            {
                // Returning 2 makes CheckNewerVersion stop scheduling further checks.
                if (AssemblyHelpers.ShadowAssemblyDirectory == null)
                {
                    Logger.Warn("Shadow copy failed, so MSI update is disabled for this runtime.");
                    return 2;
                }
                var installerPath = Path.Combine(AssemblyHelpers.ExecutingAssemblyDirectory(false), "Elvilia.Installer.exe");
                var verifyPath = AssemblyHelpers.ExecutingAssemblyDirectory(true);

                // The installer receives its arguments in a fixed order: update, version, MSI file
                // name, verify path, and the in-place flag as "True" or "False". Each argument is
                // quoted.
                var argumentString = string.Join(" ", new[] {"update",
                                                 _newVersion,
                                                 _newMsiFileName,
                                                 TrimPath(verifyPath),
                                                 _inPlaceUpgrade.ToString()}.Select(EscapeCmdArg));
                
                Logger.Info("Starting updater with argument string: {0}", argumentString);
                var exitCode = RunUpdateContext.ExecuteUpdate(installerPath, argumentString);
                if (exitCode == 0)
                {
                    IsUpdated = true;
                }
                return exitCode;
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Error executing msi update", ex);
                // Code 4 is not 0, 1 or 2, so the caller retries it on the fail timer.
                return 4;
            }
        }

        // Trailing backslashes in the argument cause issues when passed to the installer, so trim them (except for root folder)
        private string TrimPath(string path)
        {
            // Don't trim paths like X:\ where X is a drive
            if (path.EndsWith(@":\"))
            {
                // "C:" without the backslash would mean the current directory on that drive, not
                // its root.
                return path;
            }
            // For example, "C:\dir\" becomes "C:\dir"; the leading backslashes of a share path stay.
            return path.TrimEnd('\\');
        }

        // Embedded quotes (and the backslashes before them) and trailing backslashes are escaped so an argument cannot
        // split into several or swallow its closing quote.
        private string EscapeCmdArg(string arg)
        {
            // Examples: a"b becomes "a\"b", a\"b becomes "a\\\"b", C:\ becomes "C:\\", and null becomes "".
            var escaped = Regex.Replace(arg ?? string.Empty, @"(\\*)""", @"$1$1\""");
            escaped = Regex.Replace(escaped, @"(\\+)$", "$1$1");
            return string.Format("\"{0}\"", escaped);
        }
    }
}
