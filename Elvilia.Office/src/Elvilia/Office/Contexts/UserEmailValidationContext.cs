/*
 * Completes email validation when a welcome mail for this installation appears in Outlook. It
 * watches two sources: a change of the explorer selection, and new-mail arrival, which passes a
 * comma-separated list of entry IDs. Each mail goes through three subject checks in turn: the
 * welcome text, the installation token and a VALID token. Only when all three pass does completion
 * start, as a background task through WaitForValidationEmail, and a continuation logs any failure
 * and reports HTTP errors to the user.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Ninject;
using Ninject.Extensions.Logging;
using Elvilia.Contexts;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Office.Presentation;
using Elvilia.Office.Properties;
using Elvilia.Office.Wrappers;
using Elvilia.Services;
using Exception = System.Exception;
using HttpException = System.Web.HttpException;

namespace Elvilia.Office.Contexts
{
    public partial class UserEmailValidationContext : ContextBase
    {
        private readonly object _tryCompleteValidationLock = new object();

        [Inject]
        public Application Application { get; set; }
        public TimeSpan Timeout { get; set; }
        public string InstallationToken { get; set; }
        public string Email { get; set; }
        public string Username { get; set; }
        [Inject]
        public UserService UserService { get; set; }

        public string ValidationToken { get; private set; }
        public ElviliaModel.OAuthModel OAuth { get; private set; }

        public MessageBoxPresenter MessageBoxPresenter { get; set; }

        private TaskCompletionSource<bool> UserCreationComplete { get; set; }
        [Inject]
        public IExplorerWrapper Explorer { get; set; }

        /// <summary>
        /// Creates an instance of UserEmailValidationContext.
        /// </summary>
        public UserEmailValidationContext()
        {
            Timeout = new TimeSpan(0, 5, 0); // default timeout is 5 minutes
            MessageBoxPresenter = new MessageBoxPresenter();
        }

        public void Explorer_OnSelectionChange()
        {
            // Exceptions are logged rather than passed back to the event source.
            try
            {
                var mail = Explorer.GetSelectedMailItem();

                if (mail != null)
                {
                    var validationToken = GetValidationToken(mail);

                    if (validationToken != null)
                    {
                        TryCompleteValidation(validationToken);
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp);
            }
        }

        private void TryCompleteValidation(string validationToken)
        {
            // ContinueWith without options runs the reporter whether the task succeeded or failed;
            // it does nothing when there was no exception.
            Task.Factory.StartNew("complete email validation", () => WaitForValidationEmail(validationToken))
                .ContinueWith(ReportValidationErrors());
        }

        private Action<Task> ReportValidationErrors()
        {
            return task =>
            {
                if (task.Exception != null)
                {
                    Logger.Error(task.Exception);
                    // Every inner exception is marked handled, so the aggregate is not rethrown.
                    // Only an HttpException with a status other than 403 shows a message: a 500
                    // shows the web error text with 500, while a 403 shows nothing.
                    task.Exception.Flatten().Handle(exception =>
                    {
                        var httpException = exception as HttpException;

                        if (httpException != null)
                        {
                            var status = httpException.GetHttpCode();
                            if (status != (int)HttpStatusCode.Forbidden)
                            {
                                MessageBoxPresenter.Show(string.Format(Resources.WebErrorMessageFormat, status));
                            }
                        }

                        return true;
                    });
                }
            };
        }

        public void OnNewMailEx(string entryIdCollection)
        {
            try
            {
                // An ID whose lookup throws a COMException is logged and skipped, as is any item
                // that is not a MailItem, and the remaining IDs are still processed.
                var entryIds = entryIdCollection.Split(',');
                foreach (var entryId in entryIds)
                {
                    MailItem mail = null;
                    try
                    {
                        mail = Application.Session.GetItemFromID(entryId) as MailItem;
                    }
                    catch (COMException exp)
                    {
                        Logger.Warn(exp);
                    }

                    if (mail != null)
                    {
                        var validationToken = GetValidationToken(mail);

                        if (validationToken != null)
                        {
                            TryCompleteValidation(validationToken);
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                Logger.Error(exp);
            }
        }

        private string GetValidationToken(MailItem mail)
        {
            // Returns null unless the subject has the welcome text and this installation's token,
            // and a VALID token can be read from it.
            if (IsValidationEmail(mail) && HasInstallationToken(mail))
            {
                string token = null;

                if (TryGetValidationToken(mail, out token))
                {
                    return token;
                }
            }

            return null;
        }

        internal bool IsValidationEmail(MailItem mail)
        {
            if (mail == null)
                throw new ArgumentNullException("mail");

            // Contains compares case-sensitively, and the trailing space is part of the required
            // text.
            return !string.IsNullOrEmpty(mail.Subject)
                   && mail.Subject.Contains("Welcome to Elvilia! ");
        }

        internal bool HasInstallationToken(MailItem mail)
        {
            if (mail == null)
                throw new ArgumentNullException("mail");

            // InstallationToken goes into the pattern unescaped; the \s*? allows any whitespace
            // between INSTALL: and the token, and the match may be anywhere in the subject.
            var installationRegEx = string.Format("INSTALL:\\s*?{0}", InstallationToken);
            return !string.IsNullOrEmpty(mail.Subject)
                   && Regex.Match(mail.Subject, installationRegEx, RegexOptions.Multiline).Success;
        }

        internal bool TryGetValidationToken(MailItem mail, out string validationToken)
        {
            if (mail == null)
                throw new ArgumentNullException("mail");

            if (!string.IsNullOrEmpty(mail.Subject))
            {
                // The pattern needs a literal space after any optional whitespace, so VALID: ab12
                // and VALID:  ab12 both give ab12, while VALID:ab12 does not match; only letters
                // and digits are captured.
                var match = Regex.Match(mail.Subject, "VALID:\\s*? ([A-Za-z0-9]+)", RegexOptions.Multiline);

                if (match.Success)
                {
                    validationToken = match.Groups[1].Value;
                    return true;
                }
            }

            validationToken = null;
            return false;
        }
    }
}
