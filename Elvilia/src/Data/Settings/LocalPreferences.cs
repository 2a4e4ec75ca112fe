/*
 * Loads preferences stored under the "preferences" database key when constructed, and stamps a UTC
 * install time the first time none exists, saving and waiting only in that case. Any load or save
 * failure is logged, and the object keeps whatever values it had.
 */
using System;
using System.Threading.Tasks;
using NLog;
using Elvilia.Data.Models;
using Elvilia.Extensions;
using Elvilia.Helpers;

namespace Elvilia.Data.Settings
{
    public class LocalPreferences : LocalPreferencesModel
    {
        public const string DatabaseKey = "preferences";

        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public LocalPreferences()
        {
            try
            {
                this.PopulateFromDatabase(DatabaseKey);
                // The save runs only when an install time was just assigned, so a normal startup
                // does not write.
                if(EnsureInstallTime())
                    Save().Wait();
            }
            catch (Exception e)
            {
                Logger.Error("Could not load preferences info from local database", e);
            }
        }

        public virtual Task Save()
        {
            return this.SerializeToDatabase(DatabaseKey);
        }

        public void GenerateInstallToken()
        {
            InstallToken = InstallTokenHelper.GenerateInstallToken();
            EnsureInstallTime();
            // The returned task is not waited on, so this method returns before the save
            // completes.
            Save();
        }

        /// <summary>
        /// Returns true only when it set a new time, which tells the caller to persist.
        /// </summary>
        private bool EnsureInstallTime()
        {
            if (!InstallTime.HasValue)
            {
                InstallTime = DateTime.UtcNow;
                return true;
            }

            return false;
        }
    }
}
