using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using AddinExpress.MSO;
using Elvilia.Office.Outlook.Addin.Presentation;
using Microsoft.Office.Interop.Outlook;
using Xunit;
using static Elvilia.Office.Outlook.Addin.Tests.AddinTests;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Office.Outlook.Addin.Tests
{
    /// <summary>
    /// The add-in's jobs for the user's account: the feedback mail and the trial's course.
    /// </summary>
    public class AccountTests
    {
        [Fact]
        public void FeedbackOpensAMailToTheFeedbackAddressWithTheLogsZipped()
        {
            SignIn();
            Run((module, explorer) =>
            {
                ((ADXRibbonButton)Control(module, "FeedbackButton")).Click(explorer);

                var mail = (MailItemClass)module.OutlookApp.ActiveInspector().CurrentItem;
                Assert.Equal("outlook-feedback@vendor.example", mail.Recipients.Cast<Recipient>().Single().Name);
                Assert.Contains("Elvilia", mail.Subject);
                Assert.Contains(((AttachmentsClass)mail.Attachments).Cast<AttachmentClass>(), a => a.FileName.EndsWith(".zip"));
            });
        }

        [Fact]
        public void ATrialUserIsToldTheDaysLeftAndWhenItEndsOnlyPurchaseAndSignOutRemain()
        {
            var email = SignIn().User.Email;
            Admin("users/" + email + "/trial", new { days_ago = 12 });
            Run((module, explorer) =>
            {
                AddinTests.WaitFor(() => BannerTexts().Any(t => Regex.IsMatch(t, @"^You have [1-3] days left in your Elvilia trial")));
                SettleSubscriptions();

                // The backend pushes the trial's end, and the add-in takes the user afresh.
                Admin("users/" + email + "/trial", new { days_ago = 20 });
                AddinTests.WaitFor(() => Control(module, "PurchaseButton").GetVisible(explorer));
                Assert.True(Control(module, "LapsedLogoutButton").GetVisible(explorer));
                Assert.False(Control(module, "ElviliaMenu").GetVisible(explorer));
                Assert.False(Control(module, "TemplatesExplorerButton").GetVisible(explorer));
            });
        }

        [Fact]
        public void APushedContractChangeAsksTheUserToRestartOutlook()
        {
            var email = SignIn().User.Email;
            Run((module, explorer) =>
            {
                AddinTests.WaitFor(() => BannerTexts().Any(t => t.Contains("days left")));
                SettleSubscriptions();

                Admin("users/" + email + "/paid");
                AddinTests.WaitFor(() => BannerTexts().Any(t => t.StartsWith("Please restart Outlook")));
            });
        }

        // The sign-in work runs twice at a start with a signed-in user, and each run subscribes to the
        // push channel afresh; a message pushed between the two is not delivered. A moment after the
        // banner both have subscribed.
        private static void SettleSubscriptions()
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            AddinTests.WaitFor(() => watch.Elapsed > System.TimeSpan.FromSeconds(2));
        }

        internal static System.Collections.Generic.IEnumerable<string> BannerTexts()
        {
            return System.Windows.Forms.Application.OpenForms.OfType<GeneralNotificationBar>()
                .SelectMany(f => f.Controls.OfType<Label>()).Select(l => l.Text);
        }
    }
}
