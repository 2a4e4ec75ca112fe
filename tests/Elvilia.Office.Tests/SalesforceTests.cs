/*
 * Checks what the Salesforce sidebar contexts send to the embedded Chromium browser for a given
 * mail. Each test signs in, creates or delivers a mail in a new Outlook, gets it as an RDOMail
 * through a Redemption session, and runs a context against a sidebar that has already navigated to
 * the sidebar URL. With LoadApp true, the context loads the page with a POST, and the test reads
 * that request back from the main frame. With LoadApp false, it runs one postMessage script in the
 * loaded page instead, and the test parses the JSON payload out of it.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Elvilia.Config;
using Elvilia.Extensions;
using Elvilia.Office.Contexts.Salesforce;
using Elvilia.Office.Helpers;
using Elvilia.Presentation.Chromium;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Redemption;
using Xilium.CefGlue;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Office.Tests
{
    public class SalesforceTests
    {
        [Fact]
        public void LoggingASentMailLoadsTheSidebarWithACompletedTaskForTheRecipient()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email);
            var mail = (MailItemClass)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = "Pricing";
            mail.Body = "Our prices for next year.";
            // The user is also a recipient, yet the expected ContactEmail is only ada, so the
            // user's own address does not become the contact.
            mail.Recipients.Add(settings.User.Email);
            mail.Recipients.Add("ada@customer.example");
            mail.Send();
            var sidebar = Sidebar();

            // LoadApp true means a page load, not a message into the page.
            new LogToSalesforceContext { LoadApp = true, LogToSalesforceBrowser = sidebar, RDOMail = Rdo(mail) }.Execute();

            var request = sidebar.Browser.GetMainFrame().LastRequest;
            Assert.Equal(UrlConfig.SalesforceSidebarUrl + "#create-message-task", request.Url);
            Assert.Equal("POST", request.Method);
            Assert.Equal("Bearer " + settings.User.OAuth.AccessToken, request.GetHeaderMap()["AUTHORIZATION"]);
            // The page decodes the form field, then the JSON in it once more.
            var task = JObject.Parse(Uri.UnescapeDataString(HttpUtility.ParseQueryString(Body(request))["createTask"]));
            Assert.Equal("ada@customer.example", (string)task["ContactEmail"]);
            Assert.Equal("Message Sync: Pricing", (string)task["Subject"]);
            Assert.Equal("Our prices for next year.", (string)task["Description"]);
            // ActivityDate is the sent date as a three-letter month, a two-digit day and a
            // four-digit year, in the invariant culture.
            Assert.Equal(mail.SentOn.ToString("MMM dd, yyyy", CultureInfo.InvariantCulture), (string)task["ActivityDate"]);
            Assert.Equal("Completed", (string)task["Status"]);
        }

        [Fact]
        public void LoggingAReceivedMailIntoTheLoadedSidebarPostsATaskForTheSender()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email);
            // The sender is a display name with an address; only the address becomes ContactEmail.
            var mail = Received(outlook, "Ada Lovelace <ada@customer.example>", "Question", settings.User.Email);
            var sidebar = Sidebar();

            new LogToSalesforceContext { LoadApp = false, LogToSalesforceBrowser = sidebar, RDOMail = Rdo(mail) }.Execute();

            // Here the whole posted string is unescaped and parsed, and createTask is a property
            // of it rather than a form field.
            var task = JObject.Parse(Uri.UnescapeDataString(PostedMessage(sidebar)))["createTask"];
            Assert.Equal("ada@customer.example", (string)task["ContactEmail"]);
            Assert.Equal("Message Sync: Question", (string)task["Subject"]);
            // The frame is still on the plain sidebar URL, which shows no navigation took place.
            Assert.Equal(UrlConfig.SalesforceSidebarUrl, sidebar.Browser.GetMainFrame().Url);
        }

        [Fact]
        public void TheContactSidebarIsLoadedWithTheParticipantsSenderFirst()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email);
            // ada is both the sender and a recipient; the expected list shows her only once.
            var mail = Received(outlook, "Ada Lovelace <ada@customer.example>", "Question", settings.User.Email, "grace@customer.example", "ada@customer.example");
            var sidebar = Sidebar();
            var context = new ViewOrCreateContactContext { LoadApp = true, SalesforceBrowser = sidebar, RDOMail = Rdo(mail), AccessToken = settings.User.OAuth.AccessToken };

            context.Execute();

            var request = sidebar.Browser.GetMainFrame().LastRequest;
            Assert.Equal(UrlConfig.SalesforceSidebarUrl + "?hasTelephony=true", request.Url);
            Assert.Equal("POST", request.Method);
            Assert.Equal("Bearer " + settings.User.OAuth.AccessToken, request.GetHeaderMap()["Authorization"]);
            Assert.Equal("application/x-www-form-urlencoded", request.GetHeaderMap()["Content-Type"]);
            var form = HttpUtility.ParseQueryString(Body(request));
            // The sender comes first, then the recipients in their order, with ada's second entry
            // dropped.
            Assert.Equal(new[] { "ada@customer.example", settings.User.Email, "grace@customer.example" },
                JArray.Parse(Uri.UnescapeDataString(form["from"])).Select(p => (string)p["email"]));
            Assert.Equal("Ada Lovelace", (string)JArray.Parse(Uri.UnescapeDataString(form["from"]))[0]["name"]);
            // startTime is the context's CurrentDateTime in Unix milliseconds, sent as a form
            // string.
            Assert.Equal(context.CurrentDateTime.UnixTimestampMillis().ToString(), form["startTime"]);
            Assert.Equal("true", form["pushySidebarEnabled"]);
        }

        [Fact]
        public void TheLoadedContactSidebarIsPostedTheParticipantsOfTheSelectedMail()
        {
            var settings = SignIn();
            var outlook = Outlook(settings.User.Email);
            var mail = (MailItemClass)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = "Proposal";
            mail.Recipients.Add("ada@customer.example");
            mail.Recipients.Add("grace@customer.example").Type = (int)OlMailRecipientType.olCC;
            mail.Send();
            var sidebar = Sidebar();
            var context = new ViewOrCreateContactContext { LoadApp = false, SalesforceBrowser = sidebar, RDOMail = Rdo(mail) };

            context.Execute();

            var message = JObject.Parse(PostedMessage(sidebar));
            // For a sent mail the user is the sender, so the list runs user, To, then CC.
            Assert.Equal(new[] { settings.User.Email, "ada@customer.example", "grace@customer.example" }, message["from"].Select(p => (string)p["email"]));
            // In a posted message startTime is a JSON number, so it is compared as a double.
            Assert.Equal(context.CurrentDateTime.UnixTimestampMillis(), (double)message["startTime"]);
        }

        private static ApplicationClass Outlook(string email)
        {
            var outlook = new ApplicationClass();
            outlook.Session.AddAccount("Me", email, OlAccountType.olImap);
            return outlook;
        }

        private static MailItemClass Received(ApplicationClass outlook, string from, string subject, params string[] to)
        {
            var mail = (MailItemClass)outlook.CreateItem(OlItemType.olMailItem);
            mail.Subject = subject;
            mail.Sender = outlook.Session.ResolveAddress(from);
            foreach (var address in to)
                mail.Recipients.Add(address);
            mail.Recipients.ResolveAll();
            return mail.Deliver(outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox));
        }

        /// <summary>
        /// The message as the add-in gets it: through its Redemption session on Outlook's profile.
        /// </summary>
        private static RDOMail Rdo(MailItem mail)
        {
            return (RDOMail)new RDOSessionHelper().RDOSession.GetRDOObjectFromOutlookObject(mail);
        }

        /// <summary>
        /// The sidebar's browser control with its browser created, on the page it showed before.
        /// </summary>
        private static ChromiumBrowserImpl Sidebar()
        {
            var sidebar = new ChromiumBrowserImpl();
            // Creates the browser, so that Browser and its main frame exist before the context
            // runs.
            sidebar.CreateControl();
            sidebar.Navigate(UrlConfig.SalesforceSidebarUrl);
            return sidebar;
        }

        private static string Body(CefRequest request)
        {
            // Single requires exactly one post data element, and the bytes are read as UTF-8.
            return Encoding.UTF8.GetString(request.PostData.GetElements().Single().GetBytes());
        }

        /// <summary>
        /// The data of the one postMessage(data, "*") run in the page.
        /// </summary>
        private static string PostedMessage(ChromiumBrowserImpl sidebar)
        {
            // Matches the whole script: a JSON string literal as the data and "*" as the target
            // origin; Single requires exactly one executed script.
            var call = Regex.Match(sidebar.Browser.GetMainFrame().ExecutedScripts.Single(), "^postMessage\\((\".*\"),\"\\*\"\\);$");
            Assert.True(call.Success);
            // Decoding the literal gives the string the page received, which the tests then parse
            // as JSON.
            return JsonConvert.DeserializeObject<string>(call.Groups[1].Value);
        }
    }
}
