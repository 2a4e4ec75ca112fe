// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// Mail, appointment and meeting items, held in memory. An item lives in no folder until it is
// saved (Drafts, or Calendar for an appointment), moved, delivered or sent (Sent Items). Its
// events (Send, Close, PropertyChange) are raised as Outlook raises them.
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ItemEvents_10_SendEventHandler(ref bool Cancel);

    public delegate void ItemEvents_10_CloseEventHandler(ref bool Cancel);

    public delegate void ItemEvents_10_PropertyChangeEventHandler(string Name);

    /// <summary>
    /// An item's events. The item interfaces extend this one, as in Outlook; since Send and Close
    /// are methods of the items too, code subscribes to those two through this interface.
    /// </summary>
    public interface ItemEvents_10_Event
    {
        /// <summary>Raised by Send before the application's ItemSend; Cancel keeps the item unsent.</summary>
        event ItemEvents_10_SendEventHandler Send;

        /// <summary>Raised when the item's window is closed; Cancel keeps it open.</summary>
        event ItemEvents_10_CloseEventHandler Close;

        /// <summary>Raised with a property's name after it is set.</summary>
        event ItemEvents_10_PropertyChangeEventHandler PropertyChange;
    }

    public interface MailItem : ItemEvents_10_Event
    {
        Application Application { get; }

        string HTMLBody { get; set; }

        /// <summary>The text of the body; setting it replaces the body with that text.</summary>
        string Body { get; set; }

        OlBodyFormat BodyFormat { get; }

        bool ReadReceiptRequested { get; set; }

        bool ReminderSet { get; set; }

        bool Sent { get; }

        string Subject { get; set; }

        Recipients Recipients { get; }

        Account SendUsingAccount { get; set; }

        string ConversationIndex { get; }

        string ConversationID { get; }

        string ConversationTopic { get; }

        string SenderEmailType { get; }

        string SenderEmailAddress { get; }

        AddressEntry Sender { get; }

        DateTime DeferredDeliveryTime { get; }

        Attachments Attachments { get; }

        /// <summary>The item's window, opened if it is not open yet.</summary>
        Inspector GetInspector { get; }

        new void Send();

        new void Close(OlInspectorClose SaveMode);

        /// <summary>Opens the item's window and makes it the active one; Modal is not kept.</summary>
        void Display(object Modal = null);
    }

    public interface AppointmentItem : ItemEvents_10_Event
    {
        string Subject { get; set; }

        Recipients Recipients { get; }

        Inspector GetInspector { get; }

        /// <summary>Whether the appointment is a meeting; setting it raises PropertyChange("MeetingStatus").</summary>
        OlMeetingStatus MeetingStatus { get; set; }
    }

    public interface MeetingItem : ItemEvents_10_Event
    {
        Recipients Recipients { get; }

        /// <summary>The appointment the meeting request was sent for; AddToCalendar is not needed here.</summary>
        AppointmentItem GetAssociatedAppointment(bool AddToCalendar);
    }

    /// <summary>
    /// What mail, appointments and meeting requests share. The body is kept as HTML (Body is its
    /// text); dates are local times, and "none" is 1 January 4501 as in Outlook.
    /// </summary>
    public abstract class ItemClass : ItemEvents_10_Event
    {
        /// <summary>The date Outlook reports for a date that is not set.</summary>
        public static readonly DateTime NoDate = new DateTime(4501, 1, 1);

        private readonly ApplicationClass _application;
        private string _htmlBody = "<html><body></body></html>";
        private string _conversationTopic;
        private string _senderEmailAddress;
        private InspectorClass _inspector;
        private ItemEvents_10_SendEventHandler _send;
        private ItemEvents_10_CloseEventHandler _close;

        internal ItemClass(ApplicationClass application, string messageClass)
        {
            _application = application;
            MessageClass = messageClass;
            Recipients = new RecipientsClass(application.Session, this);
            Attachments = new AttachmentsClass();
            CreationTime = DateTime.Now;
            var conversation = Guid.NewGuid();
            ConversationID = conversation.ToString("N").ToUpperInvariant();
            ConversationIndex = NewConversationIndex(conversation);
        }

        public Application Application
        {
            get { return _application; }
        }

        public NameSpaceClass Session
        {
            get { return _application.Session; }
        }

        /// <summary>The folder the item is in; null until it is saved.</summary>
        public MAPIFolderClass Parent { get; private set; }

        /// <summary>Given when the item first goes into a folder.</summary>
        public string EntryID { get; private set; }

        public string MessageClass { get; }

        public DateTime CreationTime { get; }

        public string Subject { get; set; }

        public OlBodyFormat BodyFormat { get; set; } = OlBodyFormat.olFormatHTML;

        /// <summary>Setting it makes the item an HTML item.</summary>
        public string HTMLBody
        {
            get { return _htmlBody; }
            set
            {
                _htmlBody = value ?? string.Empty;
                BodyFormat = OlBodyFormat.olFormatHTML;
            }
        }

        /// <summary>The text of the HTML body; setting it replaces the body with that text.</summary>
        public string Body
        {
            get { return TextOf(_htmlBody); }
            set { _htmlBody = "<html><body>" + WebUtility.HtmlEncode(value ?? string.Empty).Replace("\r\n", "\n").Replace("\n", "<br>") + "</body></html>"; }
        }

        public Recipients Recipients { get; }

        public Attachments Attachments { get; }

        public string ConversationIndex { get; set; }

        public string ConversationID { get; set; }

        /// <summary>The subject without its RE:/FW: prefixes, unless the conversation set one.</summary>
        public string ConversationTopic
        {
            get { return _conversationTopic ?? Regex.Replace(Subject ?? string.Empty, @"^\s*((re|fw|fwd)\s*:\s*)*", string.Empty, RegexOptions.IgnoreCase); }
            set { _conversationTopic = value; }
        }

        /// <summary>Who the item is from; set by Send, or by a scene for received mail.</summary>
        public AddressEntry Sender { get; set; }

        public string SenderName
        {
            get { return Sender?.Name; }
        }

        /// <summary>The sender entry's address (an Exchange address for an EX sender) unless set here.</summary>
        public string SenderEmailAddress
        {
            get { return _senderEmailAddress ?? Sender?.Address; }
            set { _senderEmailAddress = value; }
        }

        public string SenderEmailType
        {
            get { return Sender?.Type ?? (_senderEmailAddress != null ? "SMTP" : null); }
        }

        public Account SendUsingAccount { get; set; }

        public bool ReadReceiptRequested { get; set; }

        public bool ReminderSet { get; set; }

        public bool Sent { get; set; }

        public DateTime SentOn { get; set; } = NoDate;

        public DateTime ReceivedTime { get; set; } = NoDate;

        public DateTime DeferredDeliveryTime { get; set; } = NoDate;

        /// <summary>The explorer whose reading pane holds the item as an inline reply, or null.</summary>
        public ExplorerClass InlineIn { get; internal set; }

        event ItemEvents_10_SendEventHandler ItemEvents_10_Event.Send
        {
            add { _send += value; }
            remove { _send -= value; }
        }

        event ItemEvents_10_CloseEventHandler ItemEvents_10_Event.Close
        {
            add { _close += value; }
            remove { _close -= value; }
        }

        public event ItemEvents_10_PropertyChangeEventHandler PropertyChange;

        /// <summary>The item's window; the first call opens it (NewInspector), behind the active window.</summary>
        public Inspector GetInspector
        {
            get
            {
                InspectorClass opened = null;
                lock (Session.SyncRoot)
                {
                    if (_inspector == null)
                        opened = _inspector = new InspectorClass(this);
                }
                if (opened != null)
                    _application.Opened(opened);
                return _inspector;
            }
        }

        /// <summary>Opens the item's window and makes it the active one; Modal is not kept.</summary>
        public void Display(object Modal = null)
        {
            GetInspector.Activate();
        }

        /// <summary>Puts an unsaved item into its default folder; a saved item stays where it is.</summary>
        public void Save()
        {
            if (Parent == null)
                Move(DefaultFolder());
        }

        /// <summary>Moves the item (the same object, keeping its EntryID) into the folder.</summary>
        public ItemClass Move(MAPIFolderClass DestFldr)
        {
            if (DestFldr == null)
                throw new ArgumentNullException(nameof(DestFldr));
            lock (Session.SyncRoot)
            {
                Parent?.Remove(this);
                DestFldr.Add(this);
                Parent = DestFldr;
                if (EntryID == null)
                {
                    EntryID = NameSpaceClass.NewId();
                    Session.Register(this);
                }
            }
            return this;
        }

        /// <summary>Moves the item to Deleted Items; from there, or if never saved, it is gone.</summary>
        public void Delete()
        {
            lock (Session.SyncRoot)
            {
                var deleted = Parent?.Store.FindDefaultFolder((int)OlDefaultFolders.olFolderDeletedItems);
                if (Parent != null && deleted != null && Parent != deleted)
                {
                    Move(deleted);
                    return;
                }

                Parent?.Remove(this);
                Parent = null;
                if (EntryID != null)
                    Session.Unregister(this);
            }
        }

        /// <summary>
        /// Closes the item's window after raising the item's Close (which may cancel it); olSave
        /// and olPromptForSave save it, olDiscard keeps the item as it is now.
        /// </summary>
        public void Close(OlInspectorClose SaveMode)
        {
            var cancel = false;
            _close?.Invoke(ref cancel);
            if (cancel)
                return;
            if (SaveMode != OlInspectorClose.olDiscard)
                Save();
            CloseInspector();
        }

        /// <summary>
        /// Raises the item's Send and the application's ItemSend, then sends from SendUsingAccount
        /// (else the default account): every recipient must resolve; the item gets the account's
        /// user as sender, Sent, SentOn and ReceivedTime, its window (or inline reply) closes and
        /// it goes to that mailbox's Sent Items. An appointment sends a meeting request instead
        /// (AppointmentItemClass).
        /// </summary>
        public void Send()
        {
            SendCore(true);
        }

        /// <summary>Sends as Send does; a MAPI session sends without the application's ItemSend.</summary>
        internal virtual void SendCore(bool raiseItemSend)
        {
            if (Sent)
                throw new COMException("The item has already been sent.");
            if (raiseItemSend && (RaiseSend() || _application.RaiseItemSend(this)))
                return;
            if (!((RecipientsClass)Recipients).Any())
                throw new COMException("There must be at least one name or contact group in the To, Cc, or Bcc box.");
            if (!Recipients.ResolveAll())
                throw new COMException("Outlook does not recognize one or more names.");
            var account = (AccountClass)SendUsingAccount ?? Session.DefaultAccount
                          ?? throw new COMException("There is no account to send from.");

            var now = DateTime.Now;
            now = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond));
            SendUsingAccount = account;
            Sender = ((RecipientClass)account.CurrentUser).AddressEntry;
            Sent = true;
            SentOn = now;
            ReceivedTime = now;
            CloseInspector();
            Move(account.DeliveryStore.GetDefaultFolder(OlDefaultFolders.olFolderSentMail));
        }

        internal virtual MAPIFolderClass DefaultFolder()
        {
            var store = (SendUsingAccount as AccountClass)?.DeliveryStore ?? Session.DefaultStore
                        ?? throw new COMException("The profile has no store to save into.");
            return store.GetDefaultFolder(OlDefaultFolders.olFolderDrafts);
        }

        /// <summary>Stores HTML written by the item's editor, leaving the body format as it is.</summary>
        internal void WriteHtmlFromEditor(string html)
        {
            _htmlBody = html ?? string.Empty;
        }

        /// <summary>True when a handler of the item's Send cancelled it.</summary>
        internal bool RaiseSend()
        {
            var cancel = false;
            _send?.Invoke(ref cancel);
            return cancel;
        }

        internal void RaisePropertyChange(string name)
        {
            PropertyChange?.Invoke(name);
        }

        /// <summary>Closes the item's window (raising its Close) or its inline reply.</summary>
        internal void CloseInspector()
        {
            InlineIn?.CloseInlineResponse();
            InspectorClass inspector;
            lock (Session.SyncRoot)
            {
                inspector = _inspector;
                _inspector = null;
            }
            if (inspector == null)
                return;
            inspector.RaiseClose();
            _application.Closed(inspector);
        }

        /// <summary>The inside of the body element of the HTML (all of it when there is none).</summary>
        internal static string BodyContent(string html)
        {
            var start = Regex.Match(html, @"<body\b[^>]*>", RegexOptions.IgnoreCase);
            var from = start.Success ? start.Index + start.Length : 0;
            var to = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
            return html.Substring(from, (to < from ? html.Length : to) - from);
        }

        private static string TextOf(string html)
        {
            var text = Regex.Replace(BodyContent(html), @"<(br|/p|/div|/tr|/li)\b[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<[^>]*>", string.Empty);
            return WebUtility.HtmlDecode(text);
        }

        /// <summary>
        /// A new conversation's index as hex: a reserved byte, five bytes of the time and the
        /// sixteen bytes of the conversation's GUID (so characters 12 to 43 are its ConversationID).
        /// </summary>
        private static string NewConversationIndex(Guid conversation)
        {
            var time = DateTime.UtcNow.ToFileTimeUtc();
            var hex = new StringBuilder("01", 44);
            for (var i = 0; i < 5; i++)
                hex.Append(((byte)(time >> (56 - 8 * i))).ToString("X2"));
            return hex.Append(conversation.ToString("N").ToUpperInvariant()).ToString();
        }
    }

    public class MailItemClass : ItemClass, MailItem
    {
        private static readonly Random ChildBlocks = new Random();

        internal MailItemClass(ApplicationClass application) : base(application, "IPM.Note")
        {
        }

        /// <summary>
        /// Makes the mail a received one in the folder (an Inbox, usually): Sent, with SentOn and
        /// ReceivedTime at the time given (now when left out).
        /// </summary>
        public MailItemClass Deliver(MAPIFolderClass folder, DateTime? receivedTime = null)
        {
            var time = receivedTime ?? DateTime.Now;
            Sent = true;
            SentOn = time;
            ReceivedTime = time;
            Move(folder);
            if (folder.DefaultFolderType == OlDefaultFolders.olFolderInbox)
                ((ApplicationClass)Application).RaiseNewMailEx(EntryID);
            return this;
        }

        /// <summary>
        /// A new, unsaved reply to the sender: "RE: " subject, the same conversation one level
        /// deeper (five more bytes of index), sent from the account whose mailbox holds this mail,
        /// and the original body below a rule.
        /// </summary>
        public MailItemClass Reply()
        {
            var reply = new MailItemClass((ApplicationClass)Application)
            {
                Subject = "RE: " + ConversationTopic,
                ConversationTopic = ConversationTopic,
                ConversationID = ConversationID,
                SendUsingAccount = Parent?.Store.Account ?? SendUsingAccount,
                HTMLBody = "<html><body><div><br></div><hr>" + BodyContent(HTMLBody) + "</body></html>"
            };
            var child = new byte[5];
            lock (ChildBlocks) ChildBlocks.NextBytes(child);
            reply.ConversationIndex = ConversationIndex + BitConverter.ToString(child).Replace("-", string.Empty);

            var from = Sender is AddressEntryClass entry ? entry.SmtpAddress : SenderEmailAddress;
            if (!string.IsNullOrEmpty(from))
                reply.Recipients.Add(from);
            return reply;
        }
    }

    /// <summary>
    /// An appointment; it keeps its body as HTML for its editor. Sending it (with attendees) sends
    /// a meeting request and saves it in the calendar as a meeting.
    /// </summary>
    public class AppointmentItemClass : ItemClass, AppointmentItem
    {
        private OlMeetingStatus _meetingStatus = OlMeetingStatus.olNonMeeting;

        internal AppointmentItemClass(ApplicationClass application) : base(application, "IPM.Appointment")
        {
            var now = DateTime.Now;
            var start = now.Date.AddHours(now.Hour).AddMinutes(now.Minute < 30 ? 30 : 60);
            StartUTC = start.ToUniversalTime();
            EndUTC = start.AddMinutes(30).ToUniversalTime();
        }

        public DateTime StartUTC { get; set; }

        public DateTime EndUTC { get; set; }

        /// <summary>Local time.</summary>
        public DateTime Start
        {
            get { return DateTime.SpecifyKind(StartUTC, DateTimeKind.Utc).ToLocalTime(); }
            set { StartUTC = value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime(); }
        }

        /// <summary>Local time.</summary>
        public DateTime End
        {
            get { return DateTime.SpecifyKind(EndUTC, DateTimeKind.Utc).ToLocalTime(); }
            set { EndUTC = value.Kind == DateTimeKind.Utc ? value : DateTime.SpecifyKind(value, DateTimeKind.Local).ToUniversalTime(); }
        }

        public bool AllDayEvent { get; set; }

        public string Location { get; set; }

        /// <summary>Whether a meeting request has been sent for it.</summary>
        public bool IsMeeting { get; private set; }

        public OlMeetingStatus MeetingStatus
        {
            get { return _meetingStatus; }
            set
            {
                _meetingStatus = value;
                RaisePropertyChange(nameof(MeetingStatus));
            }
        }

        /// <summary>
        /// Makes the appointment a meeting, builds the meeting request (subject, body and the
        /// attendees as they are now) and raises ItemSend with it; unless cancelled, the request
        /// is sent and the appointment saved.
        /// </summary>
        internal override void SendCore(bool raiseItemSend)
        {
            if (MeetingStatus == OlMeetingStatus.olNonMeeting)
                MeetingStatus = OlMeetingStatus.olMeeting;
            var request = new MeetingItemClass((ApplicationClass)Application, this)
            {
                Subject = Subject,
                HTMLBody = HTMLBody,
                SendUsingAccount = SendUsingAccount
            };
            foreach (var attendee in ((RecipientsClass)Recipients).ToArray())
                ((RecipientsClass)request.Recipients).AddCopy(attendee);

            if (raiseItemSend && (RaiseSend() || ((ApplicationClass)Application).RaiseItemSend(request)))
                return;
            request.SendCore(false);
            IsMeeting = true;
            Save();
            CloseInspector();
        }

        internal override MAPIFolderClass DefaultFolder()
        {
            var store = (SendUsingAccount as AccountClass)?.DeliveryStore ?? Session.DefaultStore
                        ?? throw new COMException("The profile has no store to save into.");
            return store.GetDefaultFolder(OlDefaultFolders.olFolderCalendar);
        }
    }

    /// <summary>A meeting request sent for an appointment.</summary>
    public class MeetingItemClass : ItemClass, MeetingItem
    {
        internal MeetingItemClass(ApplicationClass application, AppointmentItemClass appointment)
            : base(application, "IPM.Schedule.Meeting.Request")
        {
            AssociatedAppointment = appointment;
        }

        public AppointmentItemClass AssociatedAppointment { get; }

        public AppointmentItem GetAssociatedAppointment(bool AddToCalendar)
        {
            return AssociatedAppointment;
        }
    }
}
