/*
 * Looks up MX records for a host by asking each DNS server configured on the machine's network
 * interfaces in turn and merging the answers into one set keyed by domain name. GetDnsServers
 * gathers and caches the server list, and GetMxRecords walks it, querying each server through
 * Bdev.Net.Dns.Resolver.MXLookup and logging failures instead of throwing them.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using NLog;

namespace Elvilia.Helpers
{
    [ExcludeFromCodeCoverage]
    public class DnsHelper
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// Filled on the first GetDnsServers call and reused afterwards, so later changes to the
        /// network interfaces are not seen by this instance.
        /// </summary>
        private IPAddress[] _dnsServers;

        // virtual to allow for testing
        public virtual IEnumerable<MxRecord> GetMxRecords(string host)
        {
            // use dictionary for uniqueness
            var mxRecs = new Dictionary<string, MxRecord>();
            // Never throws. A server that fails is passed over, and the remaining servers are
            // still asked.
            try
            {
                var dnsServers = GetDnsServers();
                // An empty list is only logged: the loop below does nothing and an empty
                // collection is returned.
                if (dnsServers.Length == 0)
                {
                    Logger.Warn("Could not retrieve MX records. No dns servers found.");
                }
                foreach (var dnsServer in dnsServers)
                {
                    try
                    {
                        foreach (var result in Bdev.Net.Dns.Resolver.MXLookup(host, dnsServer))
                        {
                            // A host name already returned by an earlier server keeps that
                            // server's preference; for example mx1 at 10 from the first server and
                            // at 20 from the second stays at 10.
                            if (!mxRecs.ContainsKey(result.DomainName))
                            {
                                mxRecs.Add(result.DomainName, new MxRecord(result.DomainName, result.Preference));
                            }
                        }
                    }
                    catch (SocketException e) when (e.SocketErrorCode == SocketError.AddressFamilyNotSupported)
                    {
                        // Passed over without a log entry, as below.
                    }
                    catch (System.Exception e)
                    {
                        Logger.Warn(string.Format("Could not retrieve MX records for host {0} from {1}", host, dnsServer), e);
                    }
                }



            }
            catch (SocketException e)
            {
                // Same filter as the per-server handler, so only other socket errors are logged.
                if (e.SocketErrorCode != SocketError.AddressFamilyNotSupported)
                {
                    Logger.Warn(string.Format("Could not retrieve MX records for host {0}", host), e);
                }
            }
            catch (System.Exception e)
            {
                Logger.Warn(string.Format("Could not retrieve MX records for host {0}", host), e);
            }

            // The records come back in dictionary enumeration order; no sorting by preference is
            // done here.
            return mxRecs.Values;
        }

        public virtual IPAddress[] GetDnsServers()
        {
            // Aggregate has no seed, so with no network interfaces it throws
            // InvalidOperationException, which lands in GetMxRecords' general catch. Union drops
            // addresses shared by several interfaces.
            return _dnsServers ??
                   (_dnsServers =
                    NetworkInterface.GetAllNetworkInterfaces().Select(i => i.GetIPProperties().DnsAddresses).Cast
                        <IEnumerable<IPAddress>>().Aggregate(
                            (result, coll) => result.Union(coll)).ToArray());
        }

    }
}
