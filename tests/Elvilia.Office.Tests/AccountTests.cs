/*
 * Tests how Outlook accounts are sorted into "gmail", "exchange" and "other", how a welcome mail
 * completes sign-up, and when logs are uploaded. Discovery runs on accounts added to a new Outlook
 * session, with MX answers taken from a dictionary through MailExchangers instead of the network.
 * The sign-up tests hand UserEmailValidationContext a delivered welcome mail and poll until both
 * the user and the validation token are set. CountedUserService and ShownMessages record what the
 * validation does, so the wrong-code case can be waited for and checked. The log test turns on the
 * server's upload flag between two runs of LogUploadMonitorContext.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Office.Contexts;
using Elvilia.Office.Contexts.AccountDiscovery;
using Elvilia.Office.Extensions;
using Elvilia.Office.Presentation;
using Elvilia.Office.Wrappers;
using Elvilia.Services;
using Microsoft.Office.Interop.Outlook;
using NLog;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Office.Tests
{
    public class AccountTests
    {
        [Fact]
        public void AccountsAreToldApartByTheirServers()
        {
            var session = new ApplicationClass().Session;
            // With no MX answers the server decides: a Gmail IMAP host gives "gmail", an Office
            // 365 host "exchange", any other host "other", and an olOtherAccount whose service is
            // GSync gives "gmail".
            session.AddAccount("Gmail", "ann@mail.test", OlAccountType.olImap).IncomingServer = "imap.gmail.com";
            session.AddAccount("Office 365", "bob@contoso.test", OlAccountType.olPop3).IncomingServer = "outlook.office365.com";
            session.AddAccount("Own server", "cat@example.test", OlAccountType.olImap).IncomingServer = "mail.example.test";
            session.AddAccount("G Suite", "dan@corp.test", OlAccountType.olOtherAccount).ServiceName = "GSync";

            var accounts = Discover().Accounts;

            Assert.Equal(new Dictionary<string, string>
            {
                { "ann@mail.test", "gmail" }, { "bob@contoso.test", "exchange" }, { "cat@example.test", "other" }, { "dan@corp.test", "gmail" }
            }, accounts);
        }

        [Fact]
        public void MailExchangersOutweighTheServerName()
        {
            var session = new ApplicationClass().Session;
            session.AddAccount("Hosted by Google", "eve@brand.test", OlAccountType.olImap).IncomingServer = "mail.brand.test";
            session.AddAccount("Hosted by Microsoft", "flo@firm.test", OlAccountType.olImap).IncomingServer = "imap.gmail.com";

            // The MX of brand.test is Google mail and that of firm.test an Office 365 protection
            // host, so each account is classed by its MX record even where its incoming server
            // says otherwise.
            var accounts = Discover(new Dictionary<string, string> { { "brand.test", "aspmx.l.google.com" }, { "firm.test", "firm-test.mail.protection.outlook.com" } }).Accounts;

            Assert.Equal("gmail", accounts["eve@brand.test"]);
            Assert.Equal("exchange", accounts["flo@firm.test"]);
        }

        [Fact]
        public void AnExchangeMailboxCountsAsOffice365ByItsAutodiscoverOrItsProxy()
        {
            var session = new ApplicationClass().Session;
            // A fresh temporary folder holds the OST paths and the Autodiscover file, so files
            // left by an earlier run are not found.
            var folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            // The RPC-over-HTTP settings of the session are those of its first Exchange account.
            Exchange(session, "hal@proxied.test", folder, "mail.proxied.test").ProxyServer = "outlook.office365.com";
            Exchange(session, "fay@hosted.test", folder, "mail.hosted.test");
            Exchange(session, "gus@onpremises.test", folder, "mail.onpremises.test");
            // A mailbox used online has no OST file; another's folder has gone.
            Exchange(session, "ivy@online.test", folder, "mail.online.test").DeliveryStore.FilePath = "";
            Exchange(session, "jo@moved.test", Path.Combine(folder, "gone"), "mail.moved.test");
            // The Autodiscover response names fay as a Microsoft Online user and lies in the
            // folder of the OST files, so it marks only fay. Gus shares the folder but is not
            // named in it, ivy has no OST path and jo's folder was never created, so all three
            // stay "other".
            File.WriteAllText(Path.Combine(folder, "5f1c - Autodiscover.xml"),
                "<Autodiscover xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/responseschema/2006\">" +
                "<Response xmlns=\"http://schemas.microsoft.com/exchange/autodiscover/outlook/responseschema/2006a\">" +
                "<User><AutoDiscoverSMTPAddress>fay@hosted.test</AutoDiscoverSMTPAddress></User>" +
                "<Account><MicrosoftOnline>True</MicrosoftOnline></Account></Response></Autodiscover>");

            var accounts = Discover().Accounts;

            Assert.Equal(new Dictionary<string, string>
            {
                { "hal@proxied.test", "exchange" }, { "fay@hosted.test", "exchange" }, { "gus@onpremises.test", "other" },
                { "ivy@online.test", "other" }, { "jo@moved.test", "other" }
            }, accounts);
        }

        [Fact]
        public void AWelcomeMailArrivingFinishesTheSignUp()
        {
            var email = NewEmail();
            var code = SignInPageCode(email);
            var settings = SignedOut();
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("New user", email, OlAccountType.olImap);
            var context = new UserEmailValidationContext { Application = outlook, UserService = new UserService(), Email = email, InstallationToken = InstallTokenHelper.GenerateInstallToken() };
            var mail = WelcomeMail(outlook, context.InstallationToken, code);

            // Calls the handler the way Outlook's NewMailEx event would, with the entry id of the
            // delivered welcome mail.
            context.OnNewMailEx(mail.EntryID);

            // The context sets the token last, after the user update.
            WaitFor(() => settings.User?.Email == email && context.ValidationToken != null);
            Assert.Equal(code, context.ValidationToken);
            Assert.True(settings.IsUserAuthenticated);
        }

        [Fact]
        public void AWrongCodeLeavesTheUserSignedOutUntilTheRightMailIsSelected()
        {
            var email = NewEmail();
            var code = SignInPageCode(email);
            var settings = SignedOut();
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("New user", email, OlAccountType.olImap);
            var explorer = outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox).GetExplorer();
            // Counts calls to PostValidate, failed ones included, because a refused code changes
            // nothing else the test could wait on.
            var attempts = new CountedUserService();
            var shown = new ShownMessages();
            var context = new UserEmailValidationContext
            {
                Application = outlook, UserService = attempts, Email = email, InstallationToken = InstallTokenHelper.GenerateInstallToken(),
                Explorer = new ExplorerSelection(explorer), MessageBoxPresenter = shown
            };

            // The code in this subject was not issued by the backend, so validation is refused and
            // the user stays signed out.
            explorer.AddToSelection(WelcomeMail(outlook, context.InstallationToken, "A0B1C2D3"));
            context.Explorer_OnSelectionChange();
            WaitFor(() => attempts.Attempts == 1);
            Assert.NotEqual(email, settings.User?.Email);
            Assert.Null(context.ValidationToken);

            // Clearing first leaves only the right mail selected for GetSelectedMailItem to
            // return.
            explorer.ClearSelection();
            explorer.AddToSelection(WelcomeMail(outlook, context.InstallationToken, code));
            context.Explorer_OnSelectionChange();

            // The context sets the token last, after the user update.
            WaitFor(() => settings.User?.Email == email && context.ValidationToken != null);
            Assert.Equal(code, context.ValidationToken);
            // The server refuses a wrong code with 403, which is not put to the user.
            Assert.Empty(shown.Messages);
        }

        [Fact]
        public void LogsAreUploadedOnlyWhileTheServerAsksForThem()
        {
            var settings = SignIn();
            // Starting with no upload time lets the null check after the first run show that
            // nothing was uploaded.
            settings.Preferences.LastLogUpload = null;
            LogManager.GetCurrentClassLogger().Info("a line to upload");
            // Flushing makes sure the logged line is written to the log file before the monitor
            // looks for logs.
            LogManager.Flush();
            var monitor = new LogUploadMonitorContext
            {
                SettingsManager = settings,
                UploadLogsContext = new UploadLogsContext
                {
                    UploadService = new UploadService { User = settings.User, Preferences = settings.Preferences },
                    CopyEventLogsContext = new CopyEventLogsContext()
                }
            };
            // Counts uploads in the "logs" bucket whose key holds this user's email, so uploads
            // for other users are left out.
            Func<int> uploads = () => Get("/_admin/uploads").Count(u => (string)u["bucket"] == "logs" && ((string)u["key"]).Contains(settings.User.Email));

            monitor.Execute();
            Assert.Equal(0, uploads());
            Assert.Null(settings.Preferences.LastLogUpload);

            // Turns on outlook_upload_logs for this user on the server; UpdateUser is called
            // before the second run so the changed flag can reach the settings the monitor reads.
            Admin("users/" + settings.User.Email + "/availabilities", new { outlook_upload_logs = true });
            settings.UpdateUser();
            monitor.Execute();

            Assert.NotEqual(0, uploads());
            Assert.NotNull(settings.Preferences.LastLogUpload);
        }

        /// <summary>
        /// Discovery as the program runs it, on the Outlook profile started last; MX records come
        /// from the table given (none for other domains) instead of the network.
        /// </summary>
        private static OutlookAccountsModel Discover(Dictionary<string, string> mailExchangers = null)
        {
            return new GetOutlookAccountsContext
            {
                AutoDContext = new AutoDiscoverContext(),
                DnsHelper = new MailExchangers(mailExchangers ?? new Dictionary<string, string>())
            }.GetOutlookAccounts();
        }

        /// <summary>
        /// An Exchange account whose cached mailbox (OST) lies in the folder given.
        /// </summary>
        private static AccountClass Exchange(NameSpaceClass session, string email, string folder, string server)
        {
            var account = session.AddAccount(email, email, OlAccountType.olExchange);
            account.ExchangeMailboxServerName = server;
            // The mailbox file is the email plus .ost inside the given folder; the third test
            // changes only this folder or clears this path to vary the outcome.
            account.DeliveryStore.FilePath = Path.Combine(folder, email + ".ost");
            return account;
        }

        private static MailItemClass WelcomeMail(ApplicationClass outlook, string installToken, string code)
        {
            var mail = (MailItemClass)outlook.CreateItem(OlItemType.olMailItem);
            // The code after VALID: is the value the sign-up tests expect back as the context's
            // ValidationToken, and the install token is the context's own.
            mail.Subject = string.Format("Welcome to Elvilia! INSTALL:{0} VALID: {1}", installToken, code);
            mail.Sender = outlook.Session.ResolveAddress("Elvilia <welcome@elvilia.test>");
            // Returns the delivered item, whose EntryID the first sign-up test passes to
            // OnNewMailEx and which the second test adds to the selection.
            return mail.Deliver(outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        /// <summary>
        /// Answers MX lookups from the given domain table instead of DNS.
        /// </summary>
        private class MailExchangers : DnsHelper
        {
            private readonly Dictionary<string, string> _hosts;

            public MailExchangers(Dictionary<string, string> hosts)
            {
                _hosts = hosts;
            }

            public override IEnumerable<MxRecord> GetMxRecords(string host)
            {
                // A domain in the table gets one record naming its exchanger; any other domain
                // gets an empty array.
                return _hosts.TryGetValue(host, out var exchanger) ? new[] { new MxRecord(exchanger, 10) } : new MxRecord[0];
            }
        }

        /// <summary>
        /// The add-in's explorer wrapper, as far as the validation reads it.
        /// </summary>
        private class ExplorerSelection : IExplorerWrapper
        {
            public ExplorerSelection(Explorer explorer)
            {
                Inner = explorer;
            }

            public Explorer Inner { get; }

            public bool IsTrackEmailToggleButtonPressed { get; set; }

            public MailItem GetSelectedMailItem()
            {
                // Reads the selection through the Explorer extension, so whatever the test adds
                // with AddToSelection is what the validation sees.
                return Inner.GetSelectedMailItem();
            }
        }

        private class CountedUserService : UserService
        {
            public int Attempts;

            public override ElviliaModel.OAuthModel PostValidate(string email, string validationToken, string username = null)
            {
                // The count rises in finally, so a call that throws, as a refused code may, still
                // counts; Interlocked keeps the increment whole if the validation runs off the
                // test thread.
                try
                {
                    return base.PostValidate(email, validationToken, username);
                }
                finally
                {
                    Interlocked.Increment(ref Attempts);
                }
            }
        }

        private class ShownMessages : MessageBoxPresenter
        {
            public readonly List<string> Messages = new List<string>();

            public override void Show(string message)
            {
                // The lock guards the list, since Show could be called from the validation's
                // thread while the test reads Messages.
                lock (Messages) Messages.Add(message);
            }
        }
    }
}
