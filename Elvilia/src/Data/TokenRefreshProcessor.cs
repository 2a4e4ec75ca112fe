using System;
using Elvilia.Helpers;
using Ninject;
using Elvilia.Data.Settings;

namespace Elvilia.Data
{

    /// <summary>
    /// This service is responsible for refreshing the user's OAuth token in the background. Any operation
    /// can refresh the token given that it was close to expiring - this background service's job is to make
    /// sure the token is never allow to expire.
    /// 
    /// The service controls how often its background checks are triggered using the value returned
    /// to the SettingsManager when a refresh is completed. It will return the expires_in for the new token
    /// (in seconds) - this service will then set its interval to half that value. Using this strategy
    /// the service will always refresh well in advance of the threshold configured in SettingsManager.
    /// </summary>
    public class TokenRefreshProcessor : BackgroundProcessor
    {
        /// <summary>
        /// Seconds until the next refresh; null until an expires_in is known.
        /// </summary>
        private int? _currentInterval;

        [Inject]
        public SettingsManager SettingsManager { get; set; }

        public override TimeSpan? Interval
        {
            get
            {
                // Seeded once from the stored token. Example: expires_in 3600 gives an 1800 s
                // interval. With no refresh token or no expiry it stays null, and the worker never
                // starts.
                if (_currentInterval == null)
                {
                    // initial interval is derived from refreshing right away to establish expires_in
                    var currentOAuth = SettingsManager.User.OAuth;
                    if (currentOAuth != null && currentOAuth.RefreshToken != null)
                    {
                        if (currentOAuth.ExpiresIn != null)
                        {
                            // Integer division in seconds; an odd value rounds down.
                            _currentInterval = currentOAuth.ExpiresIn.Value/2;
                        }
                    }
                }
                return _currentInterval != null ? TimeSpan.FromSeconds(_currentInterval.Value) : null;
            }
        }

        public override void Process()
        {
            // default to failure, set to success once a new token is returned
            var success = false;
            try
            {
                var newOAuth = SettingsManager.RefreshOAuth();
                if (newOAuth != null)
                {
                    success = true;
                    // A new token without an expiry sets the interval to null, which ends the
                    // timer chain after this run.
                    _currentInterval = newOAuth.ExpiresIn == null ? null : newOAuth.ExpiresIn.Value/2;
                }
            }
            catch (Exception ex)
            {
                // always reset to false, exceptions aren't failures of refresh (no OAuth)
                success = false;
                Logger.Error(ex);
            }
            finally
            {
                // Example: after repeated failures 1800 becomes 900, then 450, and so on down to
                // 60, so retries come sooner.
                if (!success && _currentInterval != null)
                {
                    // on failure, increase frequency by half (60 second minimum). We don't want to
                    // skip refreshing in the event this is the result of a temporary outage.
                    _currentInterval = Math.Max(_currentInterval.Value/2, 60);
                }
            }
        }
    }
}
