// Stand-in for Redemption, the MAPI library of the host program, which cannot be had here.
// Messages, their recipients and address entries, and item collections, each over the same object
// of the Outlook stand-in's store: what is changed here shows there, and the other way round.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Microsoft.Office.Interop.Outlook;

namespace Redemption
{
    public interface RDOMail : IRDOMail
    {
    }

    public interface RDOAppointmentItem : RDOMail
    {
        DateTime StartUTC { get; }

        DateTime EndUTC { get; }

        bool AllDayEvent { get; }
    }

    public interface RDORecipients : IRDORecipients
    {
    }

    public interface RDORecipient : IRDORecipient
    {
    }

    public interface RDOAddressEntry
    {
        /// <summary>The SMTP address, also for an Exchange (EX) entry.</summary>
        string SMTPAddress { get; }

        string Type { get; }

        string Name { get; }
    }

    public interface RDOItems : IEnumerable
    {
        /// <summary>A new message in the folder: "IPM.Note" or rdoItemType.olMailItem (the default) for mail, "IPM.Appointment" or olAppointmentItem for an appointment.</summary>
        RDOMail Add(object Type = null);

        /// <summary>
        /// The items meeting one comparison of a date property with a quoted local time, as in
        /// "[ReceivedTime] >= 'yyyy-MM-dd HH:mm:ss'" (ReceivedTime or SentOn; =, &lt;&gt;, &lt;, &lt;=, &gt;, &gt;=).
        /// </summary>
        RDOItems Restrict(string Filter);

        MAPITable MAPITable { get; }
    }

    public interface MAPITable
    {
        /// <summary>The columns the table reads; kept, but every property stays readable.</summary>
        string Columns { get; set; }
    }

    public class RDOItemsClass : RDOItems
    {
        private const int InvalidArgument = unchecked((int)0x80070057);
        private static readonly Regex Comparison = new Regex(@"^\s*\[(\w+)\]\s*(>=|<=|<>|=|>|<)\s*'([^']*)'\s*$");

        private readonly MAPIFolderClass _folder;
        private readonly ItemClass[] _items;

        internal RDOItemsClass(MAPIFolderClass folder, System.Collections.Generic.IEnumerable<ItemClass> items)
        {
            _folder = folder;
            _items = items.ToArray();
            MAPITable = new MAPITableClass();
        }

        public int Count
        {
            get { return _items.Length; }
        }

        public MAPITable MAPITable { get; }

        /// <summary>
        /// Only mail and appointments can be made here; any other message class or rdoItemType
        /// throws E_INVALIDARG. Redemption's Add takes other message classes as well, such as
        /// contacts or tasks. The new item is moved into the folder but is not added to this
        /// collection's own array.
        /// </summary>
        public RDOMail Add(object Type = null)
        {
            var kind = RDOSessionClass.IsMissing(Type) ? "IPM.Note" : Type as string ?? ((rdoItemType)Convert.ToInt32(Type)).ToString();
            OlItemType itemType;
            if (kind == "IPM.Note" || kind == nameof(rdoItemType.olMailItem))
                itemType = OlItemType.olMailItem;
            else if (kind == "IPM.Appointment" || kind == nameof(rdoItemType.olAppointmentItem))
                itemType = OlItemType.olAppointmentItem;
            else
                throw new COMException("This store makes mail and appointments only, not " + kind + ".", InvalidArgument);

            var item = (ItemClass)_folder.Session.Application.CreateItem(itemType);
            item.Move(_folder);
            return RDOMailClass.Wrap(item);
        }

        /// <summary>
        /// Only one comparison of ReceivedTime or SentOn with a quoted time is understood here, for
        /// example "[SentOn] &lt; '2020-01-02 08:00:00'". Any other filter throws, including a
        /// combination with AND or OR, another property, or a time that the invariant culture
        /// cannot parse. Redemption's Restrict takes general Outlook-style and SQL-style filters.
        /// </summary>
        public RDOItems Restrict(string Filter)
        {
            var match = Comparison.Match(Filter ?? string.Empty);
            Func<ItemClass, DateTime> property = null;
            if (match.Success && string.Equals(match.Groups[1].Value, "ReceivedTime", StringComparison.OrdinalIgnoreCase))
                property = item => item.ReceivedTime;
            else if (match.Success && string.Equals(match.Groups[1].Value, "SentOn", StringComparison.OrdinalIgnoreCase))
                property = item => item.SentOn;
            if (property == null ||
                !DateTime.TryParse(match.Groups[3].Value, CultureInfo.InvariantCulture, DateTimeStyles.None, out var value))
                throw new COMException("This store cannot restrict by \"" + Filter + "\".", InvalidArgument);

            Func<int, bool> test;
            switch (match.Groups[2].Value)
            {
                case "=": test = order => order == 0; break;
                case "<>": test = order => order != 0; break;
                case "<": test = order => order < 0; break;
                case "<=": test = order => order <= 0; break;
                case ">": test = order => order > 0; break;
                default: test = order => order >= 0; break;
            }
            return new RDOItemsClass(_folder, _items.Where(item => test(property(item).CompareTo(value))));
        }

        public IEnumerator GetEnumerator()
        {
            return _items.Select(RDOMailClass.Wrap).ToArray().GetEnumerator();
        }
    }

    public class MAPITableClass : MAPITable
    {
        internal MAPITableClass()
        {
        }

        public string Columns { get; set; }
    }

    public class RDOMailClass : RDOMail
    {
        internal RDOMailClass(ItemClass item)
        {
            Item = item;
        }

        /// <summary>The Outlook item this is.</summary>
        public ItemClass Item { get; }

        public string EntryID
        {
            get { return Item.EntryID; }
        }

        public string Subject
        {
            get { return Item.Subject; }
            set { Item.Subject = value; }
        }

        public string Body
        {
            get { return Item.Body; }
            set { Item.Body = value; }
        }

        public string ConversationIndex
        {
            get { return Item.ConversationIndex; }
            set { Item.ConversationIndex = value; }
        }

        public string ConversationTopic
        {
            get { return Item.ConversationTopic; }
            set { Item.ConversationTopic = value; }
        }

        public string HTMLBody
        {
            get { return Item.HTMLBody; }
            set { Item.HTMLBody = value; }
        }

        public DateTime ReceivedTime
        {
            get { return Item.ReceivedTime; }
            set { Item.ReceivedTime = value; }
        }

        public string SenderEmailAddress
        {
            get { return Item.SenderEmailAddress; }
            set { Item.SenderEmailAddress = value; }
        }

        public bool Sent
        {
            get { return Item.Sent; }
            set { Item.Sent = value; }
        }

        public DateTime SentOn
        {
            get { return Item.SentOn; }
            set { Item.SentOn = value; }
        }

        /// <summary>Sends as Outlook does, but without Outlook's ItemSend event.</summary>
        public void Send()
        {
            Item.SendCore(false);
        }

        public RDORecipients Recipients
        {
            get { return new RDORecipientsClass((RecipientsClass)Item.Recipients); }
            set { throw new NotSupportedException("Recipients are changed through the collection here."); }
        }

        public RDOAddressEntry Sender
        {
            get { return Item.Sender is AddressEntryClass entry ? new RDOAddressEntryClass(entry) : null; }
            set { Item.Sender = (value as RDOAddressEntryClass)?.Entry; }
        }

        public RDOAccount Account
        {
            get { return Item.SendUsingAccount is AccountClass account ? RDOAccountClass.Wrap(account) : null; }
            set { Item.SendUsingAccount = (value as RDOAccountClass)?.Account; }
        }

        internal static RDOMailClass Wrap(ItemClass item)
        {
            return item is AppointmentItemClass appointment ? new RDOAppointmentItemClass(appointment) : new RDOMailClass(item);
        }
    }

    public class RDOAppointmentItemClass : RDOMailClass, RDOAppointmentItem
    {
        internal RDOAppointmentItemClass(AppointmentItemClass appointment) : base(appointment)
        {
        }

        public DateTime StartUTC
        {
            get { return ((AppointmentItemClass)Item).StartUTC; }
        }

        public DateTime EndUTC
        {
            get { return ((AppointmentItemClass)Item).EndUTC; }
        }

        public bool AllDayEvent
        {
            get { return ((AppointmentItemClass)Item).AllDayEvent; }
        }
    }

    public class RDORecipientsClass : RDORecipients
    {
        private readonly RecipientsClass _recipients;

        internal RDORecipientsClass(RecipientsClass recipients)
        {
            _recipients = recipients;
        }

        public int Count
        {
            get { return _recipients.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _recipients.Select(recipient => new RDORecipientClass(recipient)).ToArray().GetEnumerator();
        }

        /// <summary>
        /// ShowDialog and ParentWndHandle are ignored, so no dialog ever opens for a name that
        /// cannot be resolved, unlike Redemption, which can show one when ShowDialog is true.
        /// </summary>
        public bool ResolveAll(object ShowDialog, object ParentWndHandle)
        {
            return _recipients.ResolveAll();
        }

        /// <summary>Adds each value as a recipient, all of the Type given (To when left out).</summary>
        public void AddMultiple(ref Array Values, object Type)
        {
            foreach (var value in Values)
            {
                var recipient = _recipients.Add(Convert.ToString(value, CultureInfo.InvariantCulture));
                if (!RDOSessionClass.IsMissing(Type))
                    recipient.Type = Convert.ToInt32(Type);
            }
        }
    }

    public class RDORecipientClass : RDORecipient
    {
        internal RDORecipientClass(RecipientClass recipient)
        {
            Recipient = recipient;
        }

        /// <summary>The Outlook recipient this is.</summary>
        public RecipientClass Recipient { get; }

        public RDOAddressEntry AddressEntry
        {
            get { return Recipient.AddressEntry is AddressEntryClass entry ? new RDOAddressEntryClass(entry) : null; }
        }

        public int Type
        {
            get { return Recipient.Type; }
            set { Recipient.Type = value; }
        }

        public string Name
        {
            get { return Recipient.Name; }
            // Setting Name or Address throws here, whereas Redemption lets both be set on a
            // recipient.
            set { throw new NotSupportedException("A recipient is renamed by adding it anew here."); }
        }

        public string Address
        {
            get { return Recipient.Address; }
            set { throw new NotSupportedException("A recipient is readdressed by adding it anew here."); }
        }

        /// <summary>Null while the recipient is unresolved.</summary>
        public string SMTPAddress
        {
            get { return (Recipient.AddressEntry as AddressEntryClass)?.SmtpAddress; }
        }
    }

    public class RDOAddressEntryClass : RDOAddressEntry
    {
        internal RDOAddressEntryClass(AddressEntryClass entry)
        {
            Entry = entry;
        }

        /// <summary>The Outlook address entry this is.</summary>
        public AddressEntryClass Entry { get; }

        public string SMTPAddress
        {
            get { return Entry.SmtpAddress; }
        }

        public string Type
        {
            get { return Entry.Type; }
        }

        public string Name
        {
            get { return Entry.Name; }
        }
    }
}
