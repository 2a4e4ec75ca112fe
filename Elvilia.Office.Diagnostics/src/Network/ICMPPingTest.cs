/*
 * Resolves a URL's host and sends ICMP echo requests to at most two of its addresses, passing as
 * soon as one replies with Success. A failed reply or exception on one address is logged as Fail
 * and the next address is tried. A DNS failure, an empty address list or no successful reply ends
 * in Fail. Each exit path sets Result, so the same instance can be run again.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Elvilia.Office.Diagnostics.Network
{
    [ExcludeFromCodeCoverage]
    internal class ICMPPingTest : TestBase
    {
        /// <summary>
        /// Caps how many resolved addresses are tried, in the order DNS returned them.
        /// </summary>
        private const int MaxIps = 2;
        private readonly Uri _uri;

        public ICMPPingTest(string uri)
        {
            // A malformed string throws UriFormatException here, at construction, not in Run; only
            // the host part is used later, so scheme and path don't matter.
            _uri = new Uri(uri);
        }

        public override void Run()
        {
            UpdateStatus("Pinging host {0}", _uri.Host);

            IPHostEntry hostEntry;
            try
            {
                // Resolution errors such as an unknown host end the test before any ping is sent.
                hostEntry = Dns.GetHostEntry(_uri.Host);
            } catch (Exception ex)
            {
                UpdateStatus(TestResult.Fail,
                    "ERROR: Could not resolve host {0}. Exception: {1}",
                    _uri.Host,
                    ex);
                Result = TestResult.Fail;
                return;
            }

            foreach (var ip in hostEntry.AddressList.Take(MaxIps))
            {
                UpdateStatus("Pinging IP {0}", ip);
                // Ping is disposable; each instance is disposed once its reply is read.
                var ping = new Ping();
                try
                {
                    var pingReply = ping.Send(ip);
                    if (pingReply == null)
                    {
                        UpdateStatus(TestResult.Fail,
                            "ERROR: Could not ping IP {0}. Reply was null.",
                            ip);
                        // The finally block still disposes this Ping before the next address is
                        // tried.
                        continue;
                    }

                    if (pingReply.Status == IPStatus.Success)
                    {
                        UpdateStatus("Ping took {0} ms",
                            pingReply.RoundtripTime);
                        Result = TestResult.Pass;
                        // Returning here still runs the finally block.
                        return;
                    }
                    UpdateStatus(TestResult.Fail,
                        "ERROR: Ping failed. Status: {0}",
                        pingReply.Status);
                }
                catch (Exception ex)
                {
                    UpdateStatus(TestResult.Fail,
                        "ERROR: Could not ping IP {0}. Exception: {1}",
                        ip,
                        ex);
                }
                finally
                {
                    ping.Dispose();
                }
            }

            UpdateStatus(TestResult.Fail,
                "ERROR: Could not ping any IP for host {0}",
                _uri.Host);
            Result = TestResult.Fail;
        }
    }
}
