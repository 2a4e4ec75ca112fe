// Stand-in for the Bdev.Net.Dns library (not served by NuGet here): the MX lookup its caller uses,
// handed on to the DnsClient package.
using System.Linq;
using System.Net;
using DnsClient;

namespace Bdev.Net.Dns
{
    public class MXRecord
    {
        public MXRecord(string domainName, int preference)
        {
            DomainName = domainName;
            Preference = preference;
        }

        public string DomainName { get; private set; }
        public int Preference { get; private set; }
    }

    public static class Resolver
    {
        /// <summary>
        /// Asks the given DNS server for the mail exchangers of the host, best preference first.
        /// </summary>
        public static MXRecord[] MXLookup(string host, IPAddress dnsServer)
        {
            var client = new LookupClient(new LookupClientOptions(dnsServer) { UseCache = false });
            return client.Query(host, QueryType.MX).Answers.MxRecords()
                .OrderBy(r => r.Preference)
                .Select(r => new MXRecord(r.Exchange.Value.TrimEnd('.'), r.Preference))
                .ToArray();
        }
    }
}
