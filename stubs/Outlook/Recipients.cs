// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// The recipients of an item. A recipient is added as typed and resolves against the profile's
// address book, or as an SMTP address.
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface Recipients : IEnumerable
    {
        int Count { get; }

        /// <summary>Adds an unresolved recipient of type 1 (To, or a required attendee).</summary>
        Recipient Add(string Name);

        /// <summary>Resolves every recipient; true when all of them resolved.</summary>
        bool ResolveAll();
    }

    public interface Recipient
    {
        /// <summary>An OlMailRecipientType (or meeting attendee kind) as its number.</summary>
        int Type { get; set; }

        bool Resolved { get; }

        bool Resolve();

        /// <summary>As typed until resolved, then the address entry's name.</summary>
        string Name { get; }

        /// <summary>Null until resolved, then the address entry's address.</summary>
        string Address { get; }

        /// <summary>Null until resolved.</summary>
        AddressEntry AddressEntry { get; }

        void Delete();
    }

    public class RecipientsClass : Recipients, IEnumerable<RecipientClass>
    {
        private readonly NameSpaceClass _session;
        private readonly List<RecipientClass> _recipients = new List<RecipientClass>();

        internal RecipientsClass(NameSpaceClass session, ItemClass item)
        {
            _session = session;
            Parent = item;
        }

        /// <summary>The item the recipients belong to.</summary>
        public ItemClass Parent { get; }

        public int Count
        {
            get { lock (_session.SyncRoot) return _recipients.Count; }
        }

        /// <summary>One-based, as in Outlook.</summary>
        public RecipientClass this[int index]
        {
            get
            {
                lock (_session.SyncRoot)
                {
                    if (index < 1 || index > _recipients.Count)
                        throw new COMException("Array index out of bounds.");
                    return _recipients[index - 1];
                }
            }
        }

        public Recipient Add(string Name)
        {
            var recipient = new RecipientClass(_session, this, Name);
            lock (_session.SyncRoot) _recipients.Add(recipient);
            return recipient;
        }

        public bool ResolveAll()
        {
            var all = true;
            foreach (var recipient in this)
                all &= recipient.Resolve();
            return all;
        }

        public IEnumerator<RecipientClass> GetEnumerator()
        {
            lock (_session.SyncRoot) return ((IEnumerable<RecipientClass>)_recipients.ToArray()).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>Adds a recipient as the other one stands: typed text, type and resolution.</summary>
        internal void AddCopy(RecipientClass other)
        {
            var recipient = new RecipientClass(_session, this, other.Name) { Type = other.Type };
            recipient.ResolvedTo(other.AddressEntry as AddressEntryClass);
            lock (_session.SyncRoot) _recipients.Add(recipient);
        }

        internal void Remove(RecipientClass recipient)
        {
            lock (_session.SyncRoot) _recipients.Remove(recipient);
        }
    }

    public class RecipientClass : Recipient
    {
        private readonly NameSpaceClass _session;
        private readonly RecipientsClass _owner;
        private readonly string _typed;
        private AddressEntryClass _entry;

        internal RecipientClass(NameSpaceClass session, RecipientsClass owner, string typed)
        {
            _session = session;
            _owner = owner;
            _typed = typed;
        }

        /// <summary>A recipient already resolved to the entry (an account's user).</summary>
        internal RecipientClass(NameSpaceClass session, AddressEntryClass entry) : this(session, null, entry.Name)
        {
            _entry = entry;
        }

        public int Type { get; set; } = (int)OlMailRecipientType.olTo;

        public bool Resolved
        {
            get { return _entry != null; }
        }

        public string Name
        {
            get { return _entry?.Name ?? _typed; }
        }

        public string Address
        {
            get { return _entry?.Address; }
        }

        public AddressEntry AddressEntry
        {
            get { return _entry; }
        }

        public bool Resolve()
        {
            if (_entry == null)
                _entry = _session.ResolveAddress(_typed);
            return _entry != null;
        }

        /// <summary>Takes the recipient off its item.</summary>
        public void Delete()
        {
            _owner?.Remove(this);
        }

        internal void ResolvedTo(AddressEntryClass entry)
        {
            _entry = entry;
        }
    }
}
