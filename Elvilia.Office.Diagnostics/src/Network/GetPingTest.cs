/*
 * Sends one HTTP GET to a fixed URI and records Pass or Fail, logging each step through
 * UpdateStatus. A 404 counts as reachable; any other non-success code or any exception fails.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Net.Http;

namespace Elvilia.Office.Diagnostics.Network
{
    /// <summary>
    /// Passes when a GET to the URI returns a success code or 404.
    /// </summary>
    [ExcludeFromCodeCoverage]
    internal class GetPingTest : TestBase
    {
        /// <summary>
        /// Parsed once in the constructor, so a malformed string throws there rather than during
        /// Run.
        /// </summary>
        protected readonly Uri Uri;

        public GetPingTest(string uri)
        {
            Uri = new Uri(uri);
        }

        public override void Run()
        {
            UpdateStatus("Sending GET to {0}", Uri);

            // A new HttpClient is created and disposed on each Run.
            using (var httpClient = new HttpClient())
            {
                var message = new HttpRequestMessage(HttpMethod.Get, Uri);
                try
                {
                    // Blocks on the async send; timeouts and DNS failures surface as exceptions.
                    var response = httpClient.SendAsync(message).Result;

                    if (response.IsSuccessStatusCode
                        || response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // not found in ping means server is running
                        UpdateStatus("GET to {0} succeeded", Uri);
                        Result = TestResult.Pass;
                    }
                    else
                    {
                        // Logs the status both as its number and as its enum name, e.g. 503
                        // ServiceUnavailable.
                        UpdateStatus(TestResult.Fail, "ERROR: GET to {0} failed. Status: {1} {2}",
                            Uri,
                            (int)response.StatusCode,
                            response.StatusCode);
                        Result = TestResult.Fail;
                    }
                }
                catch (Exception ex)
                {
                    // Errors from blocking on Result arrive wrapped in an AggregateException, so
                    // the logged text nests the real error inside it.
                    UpdateStatus(TestResult.Fail, "ERROR: GET to {0} failed. Exception: {1}",
                        Uri,
                        ex);
                    Result = TestResult.Fail;
                }
            }
        }
    }
}
