/*
 * Sends mail-merge messages through Outlook when a "mailmerge.changed" message or a poll triggers
 * it. Execute claims the next campaign stage for this install token and stops when there is none
 * or its status is "NO_DATA". Otherwise it picks the Outlook account matching the user's address,
 * shows a progress window and times ProcessNextStage. ProcessNextStage pulls pages of messages
 * until none remain, sends each as a MailItem and posts a sent or failed record per row back to
 * the service. A failed send is recorded as a failure for that row and processing goes on; a
 * failed post stops the stage. The same locked flag as for event notifications prevents
 * overlapping runs.
 */
using Microsoft.Office.Interop.Outlook;
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Models.MailMerge;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Extensions;
using Elvilia.Office.Helpers;
using Elvilia.Office.Presentation;
using Elvilia.Services;
using Exception = System.Exception;

namespace Elvilia.Office.Contexts
{
    public class ProcessMailMergeContext : PubnubMessageHandlerContext
    {
        private static readonly object _alreadyProcessingLock = new object();
        private bool _isAlreadyProcessing;

        private readonly HashSet<String> _pubnubMessages = new HashSet<String> { "mailmerge.changed" };

        [Inject]
        public LocalPreferences Preferences { get; set; }

        [Inject]
        public Dispatcher Dispatcher { get; set; }

        [Inject]
        public Measure Measure { get; set; }

        public override HashSet<string> PubnubMessages
        {
            get { return _pubnubMessages; }
        }

        public override bool IsAlreadyProcessing
        {
            get { return _isAlreadyProcessing; }
        }

        public override bool AllowsPolling
        {
            get { return true; }
        }

        /// <summary>
        /// Once found, the account is kept for later runs, because SetSendingAccount searches only
        /// while this is null.
        /// </summary>
        public Account SendUsingAccount { get; set; }

        [Inject]
        public Microsoft.Office.Interop.Outlook.Application Application { get; set; }

        [Inject]
        public MailMergeService MailMergeService { get; set; }

        /// <summary>
        /// Holds the window created by ProgressWindowProvider for the current run; UpdateProgress
        /// writes to it, and the using block disposes it.
        /// </summary>
        public IProgressWindow ProgressWindow { get; protected set; }

        [Inject]
        public Func<IProgressWindow> ProgressWindowProvider { get; set; }

        [Inject]
        public UserModel User { get; set; }

        public override void Execute()
        {
            lock (_alreadyProcessingLock)
            {
                if (_isAlreadyProcessing)
                {
                    return;
                }

                _isAlreadyProcessing = true;
            }

            Logger.Info("Processing mail merges");

            // Claiming happens before the try/finally, so the no-data path below clears the flag
            // itself.
            var nextStage = TryClaimNextStage();
            if (nextStage == null || nextStage.Status == "NO_DATA")
            {
                Logger.Info("No mail merges found");
                _isAlreadyProcessing = false;
                return;
            }

            try
            {
                SetSendingAccount();

                Helpers.ProgressWindowHelper.Dispatcher = Dispatcher;

                using (ProgressWindow = ProgressWindowProvider())
                {
                    ProgressWindow.Title = "Elvilia Mail Merge";
                    ProgressWindow.DisableTitleBarControls();
                    ProgressWindow.BeginShowDialog();

                    try
                    {
                        Logger.Info("Processing next mail merge stage id='{0}'", nextStage.CampaignStageId);
                        Measure.Time(() => ProcessNextStage(nextStage));
                        Logger.Info("Finished processing next mail merge stage");
                    }
                    catch (AggregateException e)
                    {
                        // The blocking .Result calls wrap service failures in AggregateException;
                        // Flatten unrolls nested ones so each inner exception is logged
                        // separately.
                        MessageBox.Show(Elvilia.Office.Properties.Resources.GenericErrorMessage, "Elvilia");

                        foreach (var exception in e.Flatten().InnerExceptions)
                        {
                            Logger.Warn(exception);
                        }
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show(Elvilia.Office.Properties.Resources.GenericErrorMessage, "Elvilia");

                        Logger.Warn(e);
                    }
                }
            }
            finally
            {
                _isAlreadyProcessing = false;
            }
        }

        private void SetSendingAccount()
        {
            if (User == null || SendUsingAccount != null)
            {
                return;
            }

            var userMailbox = User.Email;
            // Addresses are compared without regard to case and the first match wins. With no
            // match SendUsingAccount stays null, and Send leaves the item's account unset.
            foreach (Account account in Application.Session.Accounts)
            {
                if (account != null && String.Equals(account.GetEmailAddress(), userMailbox, StringComparison.OrdinalIgnoreCase))
                {
                    SendUsingAccount = account;
                    return;
                }
            }

            Logger.Warn("Could not find Outlook account matching current Elvilia user. Using default sending account.");
        }

        public ProcessMailMergeContext()
        {
        }

        private ClaimNextStage TryClaimNextStage()
        {
            try
            {
                // Blocks on the service call; any failure is logged as a warning and null is
                // returned, which Execute treats as no data.
                return MailMergeService.ClaimNextStage(Preferences.InstallToken).Result;
            }
            catch (Exception exception)
            {
                Logger.Warn("Could not claim next stage", exception);
            }
            return null;
        }

        private void ProcessNextStage(ClaimNextStage nextStage)
        {
            // The same stage id is requested each time; the loop ends when the service returns
            // null, null Messages or an empty list.
            var page = MailMergeService.GetNextMessages(nextStage.CampaignStageId).Result;
            // The progress window starts at the page's total with nothing done, or at zero when no
            // page came back.
            UpdateProgress(page == null ? 0 : page.MessagesTotal, 0, nextStage.CampaignName);

            while (page != null && page.Messages != null && page.Messages.Any())
            {
                foreach (var mailMergeMessageMetadata in page.Messages)
                {
                    try
                    {
                        var sentMessage = Send(mailMergeMessageMetadata.Message);
                        // Row and stage id are attached after sending so the posted record points
                        // to the right row.
                        sentMessage.Row = mailMergeMessageMetadata.Row;
                        sentMessage.CampaignStageId = nextStage.CampaignStageId;
                        var success = SetSentMessage(sentMessage);

                        // Break the loop if we could not set the sent message.
                        if (!success)
                        {
                            // Returning abandons the remaining rows and pages, but the finally
                            // block still updates progress for this row.
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        // FormatException comes from Send and AddRecipient for missing or invalid
                        // addresses and is only a warning; anything else is an error. The failure
                        // record carries the exception message and its stack trace in SmtpLog.
                        if (e is FormatException)
                        {
                            Logger.Warn(e);
                        }
                        else
                        {
                            Logger.Error(e);
                        }

                        var sentMessage = new SentMailMergeMessageModel
                        {
                            Row = mailMergeMessageMetadata.Row,
                            CampaignStageId = nextStage.CampaignStageId,
                            FailureMessage = e.Message,
                            SmtpLog = e.StackTrace,
                        };

                        var success = SetSentMessage(sentMessage);

                        // Break the loop if we could not set the sent message.
                        if (!success)
                        {
                            return;
                        }
                    }
                    finally
                    {
                        // Progress uses Row as the count done: a total of 50 at Row 10 shows 40
                        // remaining and a bar at 0.2.
                        UpdateProgress(page.MessagesTotal, mailMergeMessageMetadata.Row, nextStage.CampaignName);
                    }
                }

                page = MailMergeService.GetNextMessages(nextStage.CampaignStageId).Result;
            }
        }

        private SentMailMergeMessageModel Send(MailMergeMessage message)
        {
            // An empty To list throws before any Outlook item is created.
            if (!message.To.Any())
            {
                throw new FormatException("Mail Merge emails require a To address -- probably a blank email in the CSV");
            }

            var mailItem = (MailItem)Application.CreateItem(OlItemType.olMailItem);
            mailItem.Subject = message.Subject;

            if (SendUsingAccount != null)
            {
                mailItem.SendUsingAccount = SendUsingAccount;
            }

            var recipients = mailItem.Recipients;
            foreach (var email in message.To)
            {
                // Every address is checked while being added, so a bad CC or BCC throws after the
                // item exists and it is never sent.
                AddRecipient(recipients, email, (int)OlMailRecipientType.olTo);
            }
            foreach (var email in message.CC)
            {
                AddRecipient(recipients, email, (int)OlMailRecipientType.olCC);
            }
            foreach (var email in message.BCC)
            {
                AddRecipient(recipients, email, (int)OlMailRecipientType.olBCC);
            }

            mailItem.HTMLBody = message.HtmlBody;

            // Conversation fields are read from the item before Send is called.
            var sentMessage = new SentMailMergeMessageModel
            {
                MailstoreId = mailItem.ConversationIndex,
                MailstoreThreadId = mailItem.GetConversationId(),
                MailstoreThreadLevel = mailItem.GetConversationDepth(),
                NormalizedSubject = mailItem.ConversationTopic
            };

            mailItem.Send();

            return sentMessage;
        }

        private static void AddRecipient(Recipients mailItemRecipients, String email, int recipientType)
        {
            if (!Elvilia.Extensions.StringExtensions.IsValidEmailAddress(email))
            {
                // The message includes the rejected address so it appears in the logged failure
                // and the posted FailureMessage.
                throw new FormatException("Mail Merge email address was not a recognized format: " + email);
            }

            var recipient = mailItemRecipients.Add(email);
            // The type is the OlMailRecipientType value passed in as an int.
            recipient.Type = recipientType;
            recipient.Resolve();
        }

        private bool SetSentMessage(SentMailMergeMessageModel sentMessage)
        {
            // Blocks on the post; a non-success status logs the code, shows a message box and
            // returns false, which ends the stage.
            var response = MailMergeService.PostSentMessage(sentMessage).Result;

            if (!response.IsSuccessStatusCode)
            {
                Logger.Error("Post sent_message failed with status code <{0}>", response.StatusCode);
                MessageBox.Show(Elvilia.Office.Properties.Resources.GenericErrorMessage, "Elvilia");
                return false;
            }
            return true;
        }

        private void UpdateProgress(int totalMessages, int currentMessageIndex, string campaignName)
        {
            // Example: total 50 and index 10 give 40 remaining, and the bar value 10/50 = 0.2; a
            // total of 0 gives a value of 0, avoiding a division by zero.
            var messagesRemaining = totalMessages - currentMessageIndex;
            ProgressWindow.Title = String.Format("Elvilia Mail Merge - {0} Emails remaining", messagesRemaining);

            // The title is set directly, while the message inlines are rebuilt through the
            // window's own Dispatcher.
            Safe.Invoke(ProgressWindow.Dispatcher, () =>
            {
                ProgressWindow.ClearMessageInlines();
                ProgressWindow.AddMessageInline(new Run("Mail Merge: "));
                ProgressWindow.AddMessageInline(new Bold(new Run(campaignName)));
                ProgressWindow.AddMessageInline(new LineBreak());
                ProgressWindow.AddMessageInline(new Run(String.Format("{0} Emails remaining", messagesRemaining)));
            });

            var currentMessageNumber = totalMessages - messagesRemaining;

            ProgressWindow.Value = totalMessages == 0
                ? 0
                : (double)currentMessageNumber/totalMessages;
        }
    }
}
