using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Newtonsoft.Json;
using NLog;
using Elvilia.Data.Models;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Services;
using ElviliaModel = Elvilia.Data.Models.ElviliaModel;

namespace Elvilia.Data.Settings
{
    /// <summary>
    ///     This class is responsible for storing and retrieving settings for the current user of this app.
    /// </summary>
    public class SettingsManager
    {
        public TokenService TokenService;

        /// <summary>
        ///     The key to store the user's info with.
        /// </summary>
        private const string UserDatabaseKey = "user";
        /// <summary>
        ///     The key to store availability info with.
        /// </summary>
        private const string AvailabilitiesDatabaseKey = "availabilities";
        /// <summary>
        ///     A holder for the instance (singleton)
        /// </summary>
        private static SettingsManager _instance;

        /// <summary>
        /// The 'Elvilia folder' path containing the local database and other application data.
        /// </summary>
        public static readonly string FolderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\" + ConfigurationManager.AppSettings["ApplicationFolderName"];

        /// <summary>
        ///     The path to the salt file where this singletons unique key & iv originate.
        /// </summary>
        private static readonly string SaltFile = Path.Combine(FolderPath, "salt"); // %APPDATA%/Elvilia/salt on windows

        /// <summary>
        ///     Useful for development/debugging if you would rather use the installed database.
        /// </summary>
        private static readonly string UseLocalDbFile = Path.Combine(FolderPath, "uselocal");

        /// <summary>
        ///     This class should be constructed from the Instance.
        /// </summary>
        protected SettingsManager()
        {
            // The order matters: the folder must exist before the salt file is read or written,
            // and the salt must be loaded before the encrypted user record can be decrypted.
            InitializeDirectory();
            InitializeSalt();
            InitializeElviliaUser();
            InitializeAvailabilities();
        }

        /// <summary>
        /// Ensures the Elvilia directory in Application Data exists.
        /// </summary>
        private static void InitializeDirectory()
        {
            // Ensure the folder exists
            var saltFileInfo = new FileInfo(SaltFile);
            if (saltFileInfo.Directory != null)
            {
                saltFileInfo.Directory.Create();
            }
        }

        /// <summary>
        ///     The singleton object to use.
        /// </summary>
        public static SettingsManager Instance
        {
            // Not thread-safe: two first callers can each build a separate instance, and the last
            // one assigned wins.
            get { return _instance ?? RefreshSettings(); }
        }

        /// <summary>
        /// Recreates the SettingsManager (deserializes user objects, etc.)
        /// </summary>
        /// <returns>The new Instance.</returns>
        public static SettingsManager RefreshSettings()
        {
            // Replaces the singleton; anyone holding the old instance keeps stale data and its
            // event subscribers.
            return _instance = new SettingsManager();
        }

        /// <summary>
        ///     A shortcut to the user model.
        /// </summary>
        public ElviliaModel.UserModel User
        {
            get
            {
                // Reads through Instance rather than this, so an instance that has been replaced
                // still reports the current singleton's user.
                var instance = Instance;

                return instance.ElviliaModel != null
                    ? instance.ElviliaModel.User
                    : null;
            }
        }

        /// <summary>
        ///     returns the authorization header, or null if the user is not authenticated.
        /// </summary>
        public NameValueCollection AuthorizationHeader
        {
            get
            {
                var user = Instance.User;
                // Returns null rather than a header whose token is empty.
                if (user == null || user.OAuth == null || String.IsNullOrEmpty(user.OAuth.AccessToken))
                    return null;
                return new NameValueCollection
                           {
                               {"AUTHORIZATION", String.Format("Bearer {0}", Instance.User.OAuth.AccessToken)}
                           };
            }
        }

        /// <summary>
        ///     Gets the salt.
        /// </summary>
        public byte[] Salt { get; private set; }

        /// <summary>
        ///     The object that encapsulates the elvilia user.
        /// </summary>
        public ElviliaModel ElviliaModel { get; set; }

        /// <summary>
        ///     The object that encapsulates the user availabilities.
        /// </summary>
        public AvailabilitiesModel AvailabilitiesModel { get; set; }

        public event EventHandler<UserModelUpdatedEventArgs> UserModelUpdated; 

        /// <summary>
        ///     Gets whether there is enough information to say the user is authenticated to perform api calls.
        /// </summary>
        public bool IsUserAuthenticated
        {
            get
            {
                // Only checks that a user record exists, not that its OAuth token is present or
                // unexpired.
                return !(User == null);
            }
        }

        public virtual LocalPreferences Preferences
        {
            get { return _preferences ?? (_preferences = new LocalPreferences()); }
        }

        public TrialStatusModel TrialStatusModel { get; set; }

        public virtual GraphApiStatusModel GraphApiStatusModel { get; set; }

        /// <summary>
        /// Gets whether or not the SalesforceClickHoldEnabled mail policiy is enabled for this user
        /// </summary>
        public bool IsSalesforceActivated
        {
            get 
            { 
                // The User access is safe only because HasCrmApiIntegration is false when User is
                // null.
                return HasCrmApiIntegration && User.Preferences != null && User.Preferences.CrmService == "salesforce"; 
            }
        }

        /// <summary>
        /// Gets whether or not the user has access to CRM integration
        /// </summary>
        public bool HasCrmApiIntegration
        {
            get
            {
                if (!IsUserAuthenticated) return false;
                var capabilitySetModel = User.CapabilitySet;
                return capabilitySetModel != null && capabilitySetModel.HasCrmApiIntegration();
            }
        }

        /// <summary>
        /// Gets whether user has linked gmail
        /// </summary>
        public bool IsGmailAuthenticated
        {
            get
            {
                return User != null && (User.MailboxType == "gmail");
            }
        }

        /// <summary>
        /// Gets whether user has linked Microsoft Graph-based account (Outlook 365)
        /// </summary>
        public virtual bool IsMicrosoftGraphAuthenticated
        {
            get
            {
                return User != null && (User.MailboxType == "microsoft_graph");
            }
        }

        /// <summary>
        /// Gets whether user is on the Free plan
        /// </summary>
        public bool IsUserOnFreePlan
        {
            get { return IsUserOnPlan("Free"); }
        }

        /// <summary>
        /// Gets whether user is on the Trial Lapsed plan
        /// </summary>
        public bool IsUserTrialLapsed
        {
            get { return IsUserOnPlan("Lapsed"); }
        }

        /// <summary>
        /// Gets whether user is on the Trial plan
        /// </summary>
        public bool IsUserOnTrialPlan
        {
            get { return IsUserOnPlan("Trial"); }
        }

        private bool IsUserOnPlan(string planName)
        {
            if (!IsUserAuthenticated) return false;
            var capabilitySetModel = User.CapabilitySet;
            // This is a case-insensitive substring match, so a plan name such as "Free Plus" also
            // counts as "Free".
            return capabilitySetModel != null && capabilitySetModel.Name != null && capabilitySetModel.Name.ToLowerInvariant().Contains(planName.ToLowerInvariant());
        }

        /// <summary>
        /// Gets whether or not the user is on a plan that allows email tracking
        /// </summary>
        public bool IsEmailTrackingEnabled
        {
            get { return IsUserAuthenticated && !IsUserTrialLapsed && HasMailTrackingEnabledPolicy; }
        }

        /// <summary>
        /// Gets whether or not the user is on a plan that allows attachment tracking
        /// </summary>
        public bool IsAttachmentTrackingEnabled
        {
            get { return IsUserAuthenticated && !IsUserTrialLapsed && HasMailTrackingEnabledPolicy && HasAttachmentTrackingCapability; }
        }

        /// <summary>
        /// Gets whether or not the user is on a plan that allows link tracking
        /// </summary>
        public bool IsLinkTrackingEnabled
        {
            get { return IsUserAuthenticated && !IsUserTrialLapsed && HasMailTrackingEnabledPolicy && HasLinkTrackingEnabledPolicy; }
        }

        /// <summary>
        /// Gets whether or not the user is on a plan that allows availaiblity insertion
        /// </summary>
        public bool IsInsertAvailabilityEnabled
        {
            get { return IsUserAuthenticated && !IsUserTrialLapsed && HasThisAvailability("find_a_time"); }
        }

        /// <summary>
        /// Gets whether or not the user is on a plan that allows meeting tempaltes
        /// </summary>
        public bool IsMeetingTemplatesEnabled
        {
            get { return IsUserAuthenticated && !IsUserTrialLapsed && HasThisAvailability("meeting_templates"); }
        }

        public bool IsMultiprocessEnabled
        {
            // Unlike the other feature checks, this one ignores the lapsed-trial state; it is
            // still false when no user is signed in.
            get { return HasThisAvailability("yfo_multi_process"); }
        }

        /// <summary>
        /// Gets whether or not the user's policies allow email tracking
        /// </summary>
        public bool HasMailTrackingEnabledPolicy
        {
            get
            {
                // Throws NullReferenceException if the user has no Policies object; the policy
                // checks below do the same.
                return IsUserAuthenticated && (!User.Policies.HideTracking);
            }
        }

        public bool HasCrmIntegrationEnabledPolicy
        {
            get { return IsUserAuthenticated && (!User.Policies.HideCrmIntegration); }
        }

        public bool HasMailMergeEnabledPolicy
        {
            get { return IsUserAuthenticated && (!User.Policies.HideCampaigns); }
        }

        /// <summary>
        /// Gets whether the user's policies allow link tracking
        /// </summary>
        public bool HasLinkTrackingEnabledPolicy
        {
            get { return IsUserAuthenticated && (!User.Policies.HideLinkTracking); }
        }

        public bool HasShowSalesforceClickToCallEnabledPolicy
        {
            get { return IsUserAuthenticated && (User.Policies.ShowSalesforceClickToCall); }
        }

        /// <summary>
        /// Gets whether the user's plan has attachment tracking enabled
        /// </summary>
        public bool HasAttachmentTrackingCapability
        {
            get
            {
                if (!IsUserAuthenticated) return false;
                var capabilitySetModel = User.CapabilitySet;
                return capabilitySetModel != null && capabilitySetModel.IsAttachmentTrackingEnabled();
            }
        }

        /// <summary>
        /// Gets whether the user's plan has mail merge campaigns enabled
        /// </summary>
        public bool HasMailMergeCapability
        {
            get
            {
                if (!IsUserAuthenticated) return false;
                var capabilitySetModel = User.CapabilitySet;
                return capabilitySetModel != null && capabilitySetModel.HasMailMergeCapability();
            }
        }

        /// <summary>
        /// Gets whether the user's plan has for a given available feature
        /// </summary>
        public virtual bool HasThisAvailability(string availabilityName)
        {
            if (!IsUserAuthenticated) return false;
            var availabilityModel = AvailabilitiesModel;
            return availabilityModel != null && availabilityModel.HasAvailability(availabilityName);
        }

        /// <summary>
        ///     Useful for automatically determining if this is a production build or not. If there is an issue
        ///     with the settings, this will retrieve true, which means we should use the production database.
        /// </summary>
        public static bool IsProduction
        {
            get { return !IsTest && !IsDebug; }
        }

        /// <summary>
        ///     Used to determine if it's running in test mode or not.
        /// </summary>
        public static bool IsTest
        {
            get
            {
                bool isTest;
                // Missing or unparseable settings read as false, so with bad configuration
                // IsProduction is true.
                return bool.TryParse(ConfigurationManager.AppSettings["IsTest"], out isTest) && isTest;
            }
        }

        /// <summary>
        ///     Used to determine if it's running in debug mode or not.
        /// </summary>
        public static bool IsDebug
        {
            get
            {
                bool isDebug;
                return bool.TryParse(ConfigurationManager.AppSettings["IsDebug"], out isDebug) && isDebug;
            }
        }

        /// <summary>
        ///     Used to determine if it's running in diagnostic mode or not.
        /// </summary>
        public static bool IsDiagnostic
        {
            get
            {
                bool isDiag;
                return bool.TryParse(ConfigurationManager.AppSettings["IsDiagnostic"], out isDiag) && isDiag;
            }
        }

        /// <summary>
        ///     Used to determine if it's running in unit test mode or not.
        /// </summary>
        public static bool IsUnitTest
        {
            get
            {
                bool isUnitTest;
                return bool.TryParse(ConfigurationManager.AppSettings["IsUnitTest"], out isUnitTest) && isUnitTest;
            }
        }

        /// <summary>
        ///     Used to determine if the database is local or installed.
        /// </summary>
        public static bool UseLocalDbDirectory
        {
            get
            {
                bool useLocalDb;
                bool.TryParse(ConfigurationManager.AppSettings["UseLocalDbDirectory"], out useLocalDb);
                // When the config flag is set, a marker file is created, and from then on the
                // local database stays selected even if the flag is later removed.
                if (useLocalDb && !File.Exists(UseLocalDbFile))
                {
                    File.Create(UseLocalDbFile).Dispose();
                }
                return useLocalDb || File.Exists(UseLocalDbFile);
            }
        }

        private static Logger Logger
        {
            get { return LogManager.GetCurrentClassLogger(); }
        }

        /// <summary>
        ///     This refreshes the user's OAuth info by using their offline OAuth token and ID.
        ///     It also updates the column in the database.
        /// </summary>
        /// <returns>True or false whether it was successful or not.</returns>
        public ElviliaModel.OAuthModel RefreshOAuth()
        {
            try
            {
                if (TokenService == null)
                    TokenService = new TokenService();

                var tokenResponse = TokenService.Refresh();

                // Fields are mutated in place, so existing references to this OAuth object see the
                // new token. Nothing is saved here; callers must call Save to persist it.
                ElviliaModel.User.OAuth.AccessToken = tokenResponse.AccessToken;
                ElviliaModel.User.OAuth.ExpiresIn = tokenResponse.ExpiresIn;

                Logger.Info("Successfully refreshed OAuth access token");

                return ElviliaModel.User.OAuth;
            }
            catch (Exception e)
            {
                Logger.Error("Could not refresh OAuth access token", e);
                return null;
            }
        }

        /// <summary>
        ///     Synchronous version of updating the user.
        /// </summary>
        /// <param name="oAuth">Optional parameter to provide an OAuth object that contains the access token for the user to update</param>
        public void UpdateUser(ElviliaModel.OAuthModel oAuth = null)
        {
            // Throws if no OAuth is passed and no user is signed in.
            oAuth = oAuth ?? User.OAuth;

            var userService = new UserService();
            var availabilityService = new AvailabilityService();
            var mailstoreService = new MailstoreService();

            // The user fetch is the only mandatory one: its failure makes WaitAll throw. The other
            // three return null, which keeps the cached copy.
            var userTask = userService.GetUserObject(oAuth.AccessToken).ContinueWith(task =>
            {
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                    return task.Result;
                
                if (task.Exception != null)
                    throw task.Exception;
                
                throw new OperationCanceledException("User update canceled");
            });

            var availabilityTask = availabilityService.GetAvailabilities(oAuth.AccessToken).ContinueWith(task =>
            {
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                    return task.Result;

                if (task.Exception != null)
                {
                    foreach (var e in task.Exception.InnerExceptions)
                        Logger.Error("Error retrieving availabilities; using cached copy", e);
                }
                else
                    Logger.Error("Availabilities update canceled");

                return null; // This is OK
            });

            var trialStatusTask = userService.GetTrialStatus(oAuth.AccessToken).ContinueWith(task =>
            {
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                    return task.Result;

                if (task.Exception != null)
                {
                    foreach (var e in task.Exception.InnerExceptions)
                        Logger.Error("Error retrieving trial status; using cached copy", e);
                }
                else
                    Logger.Error("Trial status update canceled");

                return null; // This is OK
            });

            var graphApiStatusTask = mailstoreService.GetGraphApiStatus(oAuth.AccessToken).ContinueWith(task =>
            {
                if (task.IsCompleted && !task.IsFaulted && !task.IsCanceled)
                    return task.Result;

                if (task.Exception != null)
                {
                    foreach (var e in task.Exception.InnerExceptions)
                        Logger.Error("Error retrieving Graph API status; using cached copy", e);
                }
                else
                    Logger.Error("Graph API status update canceled");

                return null; // This is OK
            });

            Task.WaitAll(userTask, availabilityTask, trialStatusTask, graphApiStatusTask);
            UpdateUserData(oAuth, userTask.Result, availabilityTask.Result, trialStatusTask.Result, graphApiStatusTask.Result);
        }

        public Task UpdateUserAsync(ElviliaModel.OAuthModel oAuth = null)
        {
            // Passes "updating user" as the state object to a StartNew overload from the project's
            // own extensions.
            return Task.Factory.StartNew("updating user", () => UpdateUser(oAuth));
        }

        public Task UpdateUserData(ElviliaModel.OAuthModel oAuth, string userJson, string availabilitiesJson, TrialStatusResponseModel trialStatusResponse, GraphApiStatusModel graphApiStatusModel)
        {
            ElviliaModel = JsonConvert.DeserializeObject<ElviliaModel>(userJson);

            // OAuth is taken from the caller and not from the server JSON, so the token in use
            // survives the refresh.
            ElviliaModel.User.OAuth = oAuth;

            if (availabilitiesJson != null)
                AvailabilitiesModel = JsonConvert.DeserializeObject<AvailabilitiesModel>(availabilitiesJson);

            if (trialStatusResponse != null)
                TrialStatusModel = trialStatusResponse.TrialStatus;

            if (graphApiStatusModel != null)
                GraphApiStatusModel = graphApiStatusModel; 

            var task = Save();

            // Subscribers are notified before the save finishes, so they may observe data that is
            // not yet persisted.
            TriggerUserModelUpdated();

            return task;
        }

        public void TriggerUserModelUpdated()
        {
            if (UserModelUpdated != null)
            {
                var args = new UserModelUpdatedEventArgs()
                               {
                                   NewUserModel = User,
                               };
                UserModelUpdated(this, args);
            }
        }

        public Task Save()
        {
            return Task.Factory.StartNew(() =>  
            {
                DeprecateLocalNotificationsPreference();
                // Only the user record is encrypted with the salt; availabilities are stored
                // without it. A null AvailabilitiesModel is stored as JSON null.
                var userTask = ElviliaModel.SerializeToDatabase(UserDatabaseKey, Salt);
                var availabilitiesTask = AvailabilitiesModel.SerializeToDatabase(AvailabilitiesDatabaseKey);
                Task.WaitAll(userTask, availabilitiesTask);
            });
        }

        private void DeprecateLocalNotificationsPreference()
        {
            // A one-time migration that copies the local notifications flag to the server
            // preference, then marks it as done. The flag is only stored when Preferences is
            // saved, which does not happen here.
            if (!Preferences.LocalNotificationFlagIsDeprecated)
            {
                if(User.Preferences.EventNotifications != Preferences.AreNotificationsEnabled)
                {
                    User.Preferences.EventNotifications = Preferences.AreNotificationsEnabled;
                    var userPrefService = new UserPreferencesService();
                    userPrefService.Update(ElviliaModel.User.Preferences);
                }
                Preferences.LocalNotificationFlagIsDeprecated = true;
            }
        }

        /// <summary>
        ///     Logout by clearing out the database values.
        /// </summary>
        public void Logout()
        {
            ElviliaModel = null;
            AvailabilitiesModel = null;
            TrialStatusModel = null;
            // Empty byte arrays overwrite the stored records. TrialStatusModel is never persisted,
            // so it is only cleared in memory.
            SQLite.Instance.Set(UserDatabaseKey, new byte[0]);
            SQLite.Instance.Set(AvailabilitiesDatabaseKey, new byte[0]);
        }

        #region Private Methods

        private byte[] GenerateEntropy()
        {
            // 128 bits
            var entropy = new byte[16];
            new RNGCryptoServiceProvider().GetBytes(entropy);
            return entropy;
        }

        /// <summary>
        ///     Generate it if it doesn't exist.
        /// </summary>
        private void InitializeSalt()
        {
            // If the salt file is missing, a new salt replaces it, and any user record encrypted
            // with the old salt can no longer be read; loading it then fails and is only logged.
            if (Salt == null && File.Exists(SaltFile))
            {
                LoadSalt();
                return;
            }
            // Need a random salt.
            Salt = GenerateEntropy();
            Logger.Info("Updating user salt");
            File.WriteAllBytes(SaltFile, Salt);
        }

        private void LoadSalt()
        {
            Salt = File.ReadAllBytes(SaltFile);
            Logger.Info("Retrieved user salt");
        }

        /// <summary>
        ///     Gets the user from the db.
        /// </summary>
        private void InitializeElviliaUser()
        {
            try
            {
                ElviliaModel = ElviliaModel.GetFromDatabase(UserDatabaseKey, Salt);
            }
            catch (Exception e)
            {
                Logger.Error("Could not load user info from local database", e);
            }
        }

        /// <summary>
        ///     Gets the availabilities from the db.
        /// </summary>
        private void InitializeAvailabilities()
        {
            try
            {
                AvailabilitiesModel = AvailabilitiesModel.GetFromDatabase(AvailabilitiesDatabaseKey);
            }
            catch (Exception e)
            {
                Logger.Error("Could not load availabilities info from local database", e);
            }
        }

        public void RemoveUserData()
        {
            try
            {
                // Clears the singleton's user but saves this instance's model, which are the same
                // object only when this is the current instance.
                Instance.ElviliaModel.User = null;
                ElviliaModel.SerializeToDatabase(UserDatabaseKey, Salt);
            }
            catch (Exception e)
            {
                Logger.Error("Could not fully remove user data; may be in an inconsistent state", e);
            }
        }

        #endregion

        private LocalPreferences _preferences;
    }

    public class UserModelUpdatedEventArgs : EventArgs
    {
        public Models.ElviliaModel.UserModel NewUserModel { get; set; }
    }
}
