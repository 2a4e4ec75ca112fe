namespace Elvilia.Helpers
{
    /// <summary>
    /// A mail exchanger of a domain, as a DNS MX answer gives it.
    /// </summary>
    public class MxRecord
    {
        public MxRecord(string domainName, int preference)
        {
            DomainName = domainName;
            Preference = preference;
        }

        public string DomainName { get; private set; }

        public int Preference { get; private set; }
    }
}
