/*
 * Checks that a queued request is stored in a form that hides its URL, is still decoded back
 * intact, and leaves no job to process once the queue is cleared.
 */
using Elvilia.Config;
using Elvilia.Data;
using Elvilia.Data.Models.Net;
using Xunit;

namespace Elvilia.Tests.Core
{
    public class RetryQueueTests
    {
        [Fact]
        public void QueuedRequestsAreKeptEncryptedUntilCleared()
        {
            var processor = new RetryJobProcessor(SQLite.Instance);
            // The queue is cleared first, so no job left by another test changes what is read or
            // processed.
            processor.ClearQueue();
            Assert.True(processor.AddRequest(new[] { new RequestData { Url = UrlConfig.AppSite + "/x", Method = "POST", JsonBody = "{\"a\":1}" } }));

            using (var db = SQLite.Instance.GetDatabase())
            {
                var job = db.FirstOrDefault<RetryJob>("SELECT * FROM RetryQueue");
                // The raw JobData does not contain the site URL, yet GetRequestData decodes the
                // original body.
                Assert.DoesNotContain(UrlConfig.AppSite, job.JobData);
                Assert.Equal("{\"a\":1}", job.GetRequestData()[0].JsonBody);
            }

            processor.ClearQueue();
            // Once the queue is empty, ProcessNextJob reports that there was nothing to do.
            Assert.False(processor.ProcessNextJob());
        }
    }
}
