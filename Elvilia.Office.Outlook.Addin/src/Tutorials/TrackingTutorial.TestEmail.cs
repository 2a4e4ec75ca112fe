using Microsoft.Office.Interop.Outlook;

namespace Elvilia.Office.Outlook.Addin.Tutorials
{
    public partial class TrackingTutorial
    {
        /// <summary>
        /// Kept so the mail's event hooks live as long as the tutorial.
        /// </summary>
        private MailItem _testEmail;

        /// <summary>
        /// Opens a tracked test mail, ready to send, to the address the fake open event later
        /// names. Sending it moves the tutorial on; closing it unsent cancels.
        /// </summary>
        private void CreateTestEmail()
        {
            _testEmail = (MailItem)AddinModule.OutlookApp.CreateItem(OlItemType.olMailItem);
            _testEmail.Recipients.Add("test@example.com");
            _testEmail.Subject = "Test";
            _testEmail.HTMLBody = "<html><body><p>This is a test email sent with Elvilia tracking.</p></body></html>";

            var testEmailEvents = (ItemEvents_10_Event)_testEmail;
            testEmailEvents.Send += OnTestEmailSend;
            testEmailEvents.Close += OnTestEmailClose;

            _testEmail.Display(false);
        }
    }
}
