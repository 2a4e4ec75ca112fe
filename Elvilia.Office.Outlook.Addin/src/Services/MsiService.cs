/*
 * Fetches an XML version manifest over HTTP and asks it for the newest update that applies to the
 * running version. The HTTP call is blocked on, so callers wait synchronously, and a non-success
 * status becomes an ElviliaHttpException.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using Elvilia.Data.Models;
using Elvilia.Exceptions;
using Elvilia.Services;

namespace Elvilia.Office.Outlook.Addin.Services
{
    public class MsiService : ServiceBase
    {
        public virtual VersionInfo GetLatestApplicableUpdate(string targetUrl, Version currentVersion)
        {
            using (var dataStream = GetVersionInfo(targetUrl))
            using (var xmlReader = XmlReader.Create(dataStream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null }))
            {
                var serializer = new XmlSerializer(typeof(VersionInfoManifest));
                var manifest = (VersionInfoManifest) serializer.Deserialize(xmlReader);
                // A manifest that deserializes to null is logged and reported to the caller as
                // null.
                if (manifest == null)
                {
                    Logger.Error("Could not deserialize version manifest. It may be corrupted");
                    return null;
                }

                return manifest.GetLatestApplicableUpdate(currentVersion);
            }
        }

        private System.IO.Stream GetVersionInfo(string targetUrl)
        {
            using (var httpClient = CreateClient())
            {
                Task<HttpResponseMessage> responseAsyncTask = httpClient.GetAsync(targetUrl);
                // Blocks the calling thread until the response arrives; a failed request surfaces
                // through .Result wrapped in an AggregateException.
                HttpResponseMessage httpResponse = responseAsyncTask.Result;
                if (!httpResponse.IsSuccessStatusCode)
                {
                    // The numeric status code travels with the exception, for example 404 when the
                    // manifest is missing.
                    throw new ElviliaHttpException("Exception retrieving MSI version information",
                        (int) httpResponse.StatusCode);
                }
                return httpResponse.Content.ReadAsStreamAsync().Result;
            }
        }
    }
}
