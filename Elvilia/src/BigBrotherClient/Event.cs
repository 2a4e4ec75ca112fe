/*
 * Declares the analytics event names and the common property names as enums. BigBrother.LogEvent
 * sends an Event's ToString() as the "event" value of each record it queues, so each member name
 * here is exactly what the analytics service receives.
 */
namespace Elvilia.BigBrotherClient
{
    /// <summary>
    /// The analytics events the product reports; each goes out under its name.
    /// </summary>
    public enum Event
    {
        /// <summary>
        /// The service gets names, not numbers, so members can be reordered or added, but renaming
        /// one changes the reported event.
        /// </summary>
        Info,
        OutlookError,
        PastOutlookCrashDetected,
        GetStartedClicked,
        UserSignedOut,
        PreferencesOpen,
        Help,
        MyAccount,
        MyReports,
        Referral,
        TrialUpgradeClick,
        FixedPaneActivated,
        FixedPaneDeactivated,
        MessageTracked,
        TrackSend,
        LogSend,
        ComposeTrackingOptionTurnedOn,
        ComposeTrackingOptionTurnedOff,
        TemplateListShown,
        TemplateListSeen,
        TemplateUsed,
        InsertAvailabilityIntoEmailCompose,
        InsertAvailWindowShareBtnClicked,
        MailMergeMenuOpen,
        MailMergeButtonClick,
        CalendarSyncButtonToggled,
        CalendarSyncButtonToggledOff,
        CalendarToSalesforceSyncEmailAdded,
        CalendarToSalesforceSyncEmailNoAdd,
        SalesforceSyncClicked,
        SalesforceObjectsSearch,
        ConvertLeadToWho,
        LogToSalesforce,
        GetClickToCallInSalesforceClicked,
        UserActivatedInlineReplyLogToSalesforce,
        UserDeactivatedInlineReplyLogToSalesforce,
        UserLoggedToSalesforceFromInlineReply,
        UserDidntLogToSalesforceFromInlineReply,
        TutorialRecipientShown,
        TutorialRecipientFilled,
        TutorialRecipientDismissed,
        TutorialSendGlow,
        TutorialTemplateStepShown
    }

    /// <summary>
    /// Property names shared by many events.
    /// </summary>
    public enum EventCommonDetails
    {
        /// <summary>
        /// LogEvent never adds these keys itself. A caller passes them in the properties
        /// dictionary, where they win over same-named default properties.
        /// </summary>
        ActionType,
        Origin,
        SalesforceObjectType,
        Source,
        View
    }
}
