// Stand-in for Outlook's interop assembly: Outlook is the host program, which cannot be had here.
// Address entries: Exchange users and lists of the profile's address book (address type EX, an
// Exchange address whose SMTP address is reached through GetExchangeUser and the like) and plain
// SMTP addresses.
using System.Runtime.InteropServices;

namespace Microsoft.Office.Interop.Outlook
{
    public interface AddressEntry
    {
        /// <summary>"EX" or "SMTP".</summary>
        string Type { get; }

        string Name { get; }

        string Address { get; }

        OlAddressEntryUserType AddressEntryUserType { get; }

        PropertyAccessor PropertyAccessor { get; }

        /// <summary>The Exchange user, or null when the entry is not one.</summary>
        ExchangeUser GetExchangeUser();

        /// <summary>The Exchange distribution list, or null when the entry is not one.</summary>
        ExchangeDistributionList GetExchangeDistributionList();
    }

    public interface ExchangeUser
    {
        string Name { get; }

        string PrimarySmtpAddress { get; }
    }

    public interface ExchangeDistributionList
    {
        string PrimarySmtpAddress { get; }
    }

    public interface PropertyAccessor
    {
        /// <summary>A MAPI property by its schema name; a property the entry does not have throws.</summary>
        object GetProperty(string SchemaName);
    }

    public class AddressEntryClass : AddressEntry
    {
        private AddressEntryClass(string type, string name, string address, OlAddressEntryUserType userType, string smtpAddress)
        {
            Type = type;
            Name = name;
            Address = address;
            AddressEntryUserType = userType;
            SmtpAddress = smtpAddress;
        }

        public string Type { get; }

        public string Name { get; set; }

        public string Address { get; }

        public OlAddressEntryUserType AddressEntryUserType { get; }

        /// <summary>The SMTP address behind the entry (the Address itself for an SMTP entry).</summary>
        public string SmtpAddress { get; }

        public PropertyAccessor PropertyAccessor
        {
            get { return new PropertyAccessorClass(this); }
        }

        public ExchangeUser GetExchangeUser()
        {
            var isUser = AddressEntryUserType == OlAddressEntryUserType.olExchangeUserAddressEntry ||
                         AddressEntryUserType == OlAddressEntryUserType.olExchangeRemoteUserAddressEntry;
            return Type == "EX" && isUser ? new ExchangeUserClass(this) : null;
        }

        public ExchangeDistributionList GetExchangeDistributionList()
        {
            var isList = AddressEntryUserType == OlAddressEntryUserType.olExchangeDistributionListAddressEntry;
            return Type == "EX" && isList ? new ExchangeDistributionListClass(this) : null;
        }

        internal static AddressEntryClass Smtp(string name, string smtpAddress)
        {
            return new AddressEntryClass("SMTP", name, smtpAddress, OlAddressEntryUserType.olSmtpAddressEntry, smtpAddress);
        }

        internal static AddressEntryClass Exchange(string name, string smtpAddress, OlAddressEntryUserType userType)
        {
            var alias = smtpAddress.Split('@')[0];
            return new AddressEntryClass("EX", name, "/o=Organization/ou=Exchange Administrative Group/cn=Recipients/cn=" + alias,
                userType, smtpAddress);
        }
    }

    public class ExchangeUserClass : ExchangeUser
    {
        private readonly AddressEntryClass _entry;

        internal ExchangeUserClass(AddressEntryClass entry)
        {
            _entry = entry;
        }

        public string Name
        {
            get { return _entry.Name; }
        }

        public string PrimarySmtpAddress
        {
            get { return _entry.SmtpAddress; }
        }
    }

    public class ExchangeDistributionListClass : ExchangeDistributionList
    {
        private readonly AddressEntryClass _entry;

        internal ExchangeDistributionListClass(AddressEntryClass entry)
        {
            _entry = entry;
        }

        public string Name
        {
            get { return _entry.Name; }
        }

        public string PrimarySmtpAddress
        {
            get { return _entry.SmtpAddress; }
        }
    }

    /// <summary>Knows the entry's display name, address type, address and SMTP address (PR_SMTP_ADDRESS).</summary>
    public class PropertyAccessorClass : PropertyAccessor
    {
        private const string PropTag = "http://schemas.microsoft.com/mapi/proptag/0x";
        private const int MapiNotFound = unchecked((int)0x8004010F);

        private readonly AddressEntryClass _entry;

        internal PropertyAccessorClass(AddressEntryClass entry)
        {
            _entry = entry;
        }

        public object GetProperty(string SchemaName)
        {
            string value = null;
            var tag = SchemaName != null && SchemaName.StartsWith(PropTag, System.StringComparison.OrdinalIgnoreCase)
                ? SchemaName.Substring(PropTag.Length).ToUpperInvariant()
                : null;
            // String properties come as 001E (8-bit) or 001F (Unicode); both give the same text.
            switch (tag?.Length == 8 ? tag.Substring(0, 4) : null)
            {
                case "3001":
                    value = _entry.Name;
                    break;
                case "3002":
                    value = _entry.Type;
                    break;
                case "3003":
                    value = _entry.Address;
                    break;
                case "39FE":
                    value = _entry.SmtpAddress;
                    break;
            }
            if (value == null || !(tag.EndsWith("001E") || tag.EndsWith("001F")))
                throw new COMException("The property \"" + SchemaName + "\" is unknown or cannot be found.", MapiNotFound);
            return value;
        }
    }
}
