using System;
using System.Reactive.Linq;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Elvilia.Data.Settings;

namespace Elvilia.Office.Contexts
{
    public partial class UserEmailValidationContext
    {
        /// <summary>
        /// How often the backend is asked whether the new user is ready.
        /// </summary>
        private static readonly TimeSpan CreationPollInterval = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Finishes sign-up with the token of a validation e-mail: trades it for the user's OAuth
        /// tokens, waits (at most Timeout) until the backend has finished creating the user, then
        /// loads the user into the settings. Runs off the UI thread; HTTP errors are thrown as
        /// HttpException for the continuation to show. The same e-mail is usually seen twice (as
        /// new mail and when selected), so once one token has succeeded later calls do nothing.
        /// </summary>
        internal void WaitForValidationEmail(string token)
        {
            lock (_tryCompleteValidationLock)
            {
                if (ValidationToken != null)
                {
                    Logger.Info("Validation already completed; ignoring another validation e-mail");
                    return;
                }

                var oAuth = UserService.PostValidate(Email, token, Username);

                // Completed by the first poll that finds the user created, or failed by the first
                // poll that gets an error.
                UserCreationComplete = new TaskCompletionSource<bool>();
                using (Observable.Timer(TimeSpan.Zero, CreationPollInterval)
                    .Subscribe(_ => PollUserCreation(oAuth.AccessToken)))
                {
                    try
                    {
                        if (!UserCreationComplete.Task.Wait(Timeout))
                        {
                            throw new TimeoutException(string.Format("User creation did not complete within {0}", Timeout));
                        }
                    }
                    catch (AggregateException e)
                    {
                        // Hands on the poll's own error, e.g. the HttpException of a failed call.
                        ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        throw;
                    }
                }

                OAuth = oAuth;
                Logger.Info("Validation e-mail accepted and user created; updating user");
                SettingsManager.Instance.UpdateUser(OAuth);

                // Set last, so that a failed update lets the next sighting of the e-mail try again.
                ValidationToken = token;
            }
        }

        private void PollUserCreation(string accessToken)
        {
            if (UserCreationComplete.Task.IsCompleted)
                return;

            try
            {
                if (UserService.GetUserCreationComplete(accessToken))
                {
                    UserCreationComplete.TrySetResult(true);
                }
            }
            catch (Exception e)
            {
                UserCreationComplete.TrySetException(e);
            }
        }
    }
}
