/*
 * Sets up the BigBrother telemetry client for the add-in. The constructor either disables the
 * client by local preference or gives it a buffered consumer backed by a bbclient file in the
 * settings folder. When the client is enabled, Initialize records environment defaults attached to
 * every event and then sends one startup event describing Outlook, the browser, the machine and
 * installed add-ins. It attaches the user's identity at once, or waits for SettingsManager's
 * UserModelUpdated event if no user model is loaded yet. Each stage logs and swallows its own
 * exceptions, so failures do not propagate out of Initialize.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Windows.Forms;
using System.Windows.Threading;
using Newtonsoft.Json;
using NLog;
using Elvilia.BigBrotherClient;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Office.Addin;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Application = Microsoft.Office.Interop.Outlook.Application;

namespace Elvilia.Office.Outlook.Addin.Contexts
{
    [ExcludeFromCodeCoverage]
    public class InitializeBigBrotherContext
    {
        private static NLog.Logger _logger;
        /// <summary>
        /// The logger is created on first use and cached in a static field.
        /// </summary>
        private static NLog.Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }
        private string _applicationVersion;
        /// <summary>
        /// Kept so AddIdentityToBigBrother can remove the same delegate instance it was subscribed
        /// with.
        /// </summary>
        private EventHandler<UserModelUpdatedEventArgs> _addIdentityWhenUserModelUpdated;

        #region Properties

        private BigBrother BigBrother { get; set; }
        private Application Application { get; set; }
        private SettingsManager SettingsManager { get; set; }
        private Dispatcher Dispatcher { get; set; }

        public string ApplicationVersion
        {
            // Falls back to "Unknown version" when the version was never set, so ClientVersion is
            // never null.
            get { return _applicationVersion ?? "Unknown version"; }
            set { _applicationVersion = value; }
        }

        #endregion Properties

        // defaultProps are properties to attach with all events
        // emitted by BigBrotherClient
        private readonly Dictionary<string, object> _defaultProperties = new Dictionary<string, object>();

        /// <summary>
        /// InitializeBigBrotherContext constructor.
        /// </summary>
        /// <param name="bigBrotherClient"></param>
        /// <param name="application">Outlook Application</param>
        /// <param name="settingsManager">Elvilia configuration information</param>
        /// <param name="dispatcher">the executing thread's dispatcher</param>
        public InitializeBigBrotherContext(BigBrother bigBrotherClient, Application application,
            SettingsManager settingsManager, Dispatcher dispatcher)
        {
            BigBrother = bigBrotherClient;
            Application = application;
            SettingsManager = settingsManager;
            Dispatcher = dispatcher;
            // With telemetry disabled, no consumer is attached, and Initialize later skips all
            // work because IsEnabled is false.
            if (SettingsManager.Preferences.BigBrotherDisabled)
            {
                Logger.Info("Disabling BigBrotherClient");
                BigBrother.IsEnabled = false;
            }
            else
            {
                var fileInfo = new FileInfo(SettingsManager.FolderPath);
                fileInfo.Directory.Create();
                // OpenOrCreate opens an existing bbclient file rather than truncating it. The
                // stream is handed to the consumer and is not closed here.
                var fileStream = new FileStream(Path.Combine(SettingsManager.FolderPath, "bbclient"), FileMode.OpenOrCreate);

                BigBrother.Consumer = new BufferedConsumer(fileStream);
            }
        }

        #region public

        public void Initialize()
        {
            try
            {
                if (BigBrother.IsEnabled)
                {
                    InitializeBigBrotherImpl();
                    // With no user model yet, identity is attached later from UserModelUpdated.
                    // InitializeBigBrotherImpl has already set the defaults without identity.
                    if (SettingsManager.ElviliaModel == null)
                    {
                        _addIdentityWhenUserModelUpdated = Safe.Wrap<UserModelUpdatedEventArgs>(
                            (sender, args) => AddIdentityToBigBrother());

                        SettingsManager.UserModelUpdated += _addIdentityWhenUserModelUpdated;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Error encountered initializing BigBrotherClient", e);
            }
        }

        private void InitializeBigBrotherImpl()
        {
            try
            {
                // Version.Parse throws on a malformed version string, and the catch below then
                // skips both the default properties and the startup event.
                var outlookVersion = Version.Parse(Application.Version);

                // stash off some common environment props for reuse
                _defaultProperties["InstallToken"] = SettingsManager.Preferences.InstallToken;
                _defaultProperties["Client"] = "Outlook";
                _defaultProperties["ClientVersion"] = ApplicationVersion;
                _defaultProperties["OfficeMajorVersion"] = outlookVersion.Major;
                _defaultProperties["WindowsMajorVersion"] = EnvironmentHelper.OSVersionString;
                _defaultProperties["Browser"] = "Chromium";

                if (SettingsManager.ElviliaModel != null)
                {
                    AddIdentityToBigBrother();
                }
                else
                {
                    // Without a user, the environment defaults go to the client now so that early
                    // events still carry them.
                    BigBrother.DefaultProperties.AddRange(_defaultProperties);
                    Logger.Info("default_props='{0}'", JsonConvert.SerializeObject(_defaultProperties, Formatting.Indented));
                }

                EmitStartupEvent(outlookVersion);
            }
            catch (Exception e)
            {
                Logger.Error("Error encountered initializing BigBrotherClient", e);
            }
        }

        private void AddIdentityToBigBrother()
        {
            try
            {
                // Detaching first makes the deferred path run at most once, even if the user model
                // updates again or a later step throws.
                SettingsManager.UserModelUpdated -= _addIdentityWhenUserModelUpdated;
                var userModel = SettingsManager.User;

                // add more identity defaults
                _defaultProperties["Email"] = userModel.Email;
                // MailAddress throws on a null or malformed email. The catch then skips Identify
                // and the copy to the client, although Email is already stored locally.
                _defaultProperties["Domain"] = new MailAddress(userModel.Email).Host;
                _defaultProperties["TeamId"] = userModel.Team == null ? null : userModel.Team.Id.ToString();
                _defaultProperties["IsSalesforceActivated"] = userModel.IsSalesforceActivated();

                BigBrother.Identify(SettingsManager.User.Id.ToString());
                // Copies only the keys the client lacks, so defaults added earlier without
                // identity keep their first values. For example, Client is skipped while Email,
                // Domain, TeamId and IsSalesforceActivated are added.
                foreach (var item in _defaultProperties.Where(item => !BigBrother.DefaultProperties.ContainsKey(item.Key)))
                {
                    BigBrother.DefaultProperties.Add(item.Key, item.Value);
                }

                Logger.Info("added identity, default_props='{0}'", JsonConvert.SerializeObject(_defaultProperties, Formatting.Indented));
            }
            catch (Exception e)
            {
                Logger.Error("Error encountered adding identity to BigBrotherClient", e);
            }
        }

        private void EmitStartupEvent(Version outlookVersion)
        {
            try
            {
                var browserName = GetDefaultBrowserName();
                Version browserVersion = null;
                try
                {
                    // The version is read through Safe.Invoke on the Dispatcher, inside its own
                    // try, so a failure leaves browserVersion null instead of cancelling the
                    // event.
                    Safe.Invoke(Dispatcher, () => browserVersion = EnvironmentHelper.GetBrowserVersion());
                }
                catch (Exception e)
                {
                    Logger.Error("Could not get browser version", e);
                }

                // An unknown version is reported as -1 and "Unknown" instead of null.
                int? browserMajorVersion = browserVersion == null ? -1 : browserVersion.Major;
                var browserVersionString = browserVersion == null ? "Unknown" : browserVersion.ToString();

                // InstallType checks for MSI network deployment first, then for network deployment
                // (reported as ClickOnce), and otherwise reports MSI.
                var startupEventProperties = new Dictionary<string, object>
                {
                    {"Action", "Startup"},
                    {"IsTrusted", Application.IsTrusted},
                    {"Profile", Application.DefaultProfileName},
                    {"BrowserMajorVersion", browserMajorVersion},
                    {"BrowserVersion", browserVersionString},
                    {"DefaultBrowser", browserName},
                    {"ProcessBitness", Environment.Is64BitProcess ? "x64" : "x86"},

                    {"InstallType", ElviliaAddinModule.CurrentInstance.IsMSINetworkDeployed()
                        ? "MSINetwork"
                        : ElviliaAddinModule.CurrentInstance.IsNetworkDeployed()
                            ? "ClickOnce"
                            : "MSI"},

                    {"OfficeVersion", outlookVersion.ToString()},

                    {"MonitorCount", SystemInformation.MonitorCount},
                    {"PrimaryMonitorHeight", SystemInformation.PrimaryMonitorSize.Height},
                    {"PrimaryMonitorWidth", SystemInformation.PrimaryMonitorSize.Width},
                    {"VirtualScreenHeight", SystemInformation.VirtualScreen.Size.Height},
                    {"VirtualScreenWidth", SystemInformation.VirtualScreen.Size.Width},
                    {"IsTerminalServicesSession", SystemInformation.TerminalServerSession}
                };
                // Entries from each environment helper are merged into the same dictionary that is
                // sent with the event.
                startupEventProperties.AddRange(EnvironmentHelper.GetProcessorInfo());
                startupEventProperties.AddRange(EnvironmentHelper.GetPrimaryHardDriveInfo());
                startupEventProperties.AddRange(EnvironmentHelper.GetMemoryAndSystemInfo());
                startupEventProperties.AddRange(Application.Session.GetUsageProperties());

                var addInDescriptions = GetAddInDescriptions();
                if (addInDescriptions != null)
                {
                    // The descriptions were read in GetAddInDescriptions, so a COM error while
                    // reading one only leaves the property out.
                    startupEventProperties.Add("AddIns", addInDescriptions.ToList());
                }

                // Logged before sending, so the local log shows what was submitted.
                Logger.Info("startup_props='{0}'", JsonConvert.SerializeObject(startupEventProperties, Formatting.Indented));
                BigBrother.LogEvent(Event.Info, startupEventProperties);
            }
            catch (Exception e)
            {
                Logger.Error("Error encountered emitting startup event", e);
            }
        }

        private string GetDefaultBrowserName()
        {
            BrowserInformation browserInformation = null;
            try
            {
                browserInformation = BrowserInformation.GetDefault();
            }
            catch (Exception e)
            {
                Logger.Error("Could not get default browser info", e);
            }

            // Any failure reading the default browser yields "Unknown".
            return browserInformation == null ? "Unknown" : browserInformation.Name;
        }

        private IEnumerable<string> GetAddInDescriptions()
        {
            try
            {
                // ToList forces every Description to be read inside the try, so a COM error during
                // enumeration is caught here and the whole result becomes null.
                return Application.COMAddIns.Cast<Microsoft.Office.Core.COMAddIn>().Select(addIn => addIn.Description).ToList();
            }
            catch
            {
                return null;
            }
        }

        #endregion public
    }
}
