/*
 * Talks to the mail merge external delivery API to fetch the next messages of a campaign stage,
 * report each message as sent, claim the next stage for a client and read a campaigns summary.
 * Each method starts a task that makes one blocking HTTP call with a fresh client and then
 * disposes it, and three of them use a client limited to ten seconds. The read calls turn a
 * non-success status into an ElviliaHttpException, while PostSentMessage hands back the raw
 * response. The methods are virtual and share only the URLs and the client factory.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Models.MailMerge;
using Elvilia.Exceptions;
using Elvilia.Extensions;
using Elvilia.Net.Http;

namespace Elvilia.Services
{
    public class MailMergeService : ServiceBase
    {
        private static readonly string MailMergeApi = UrlConfig.MailMergeApi;

        /// <summary>
        /// These endpoint URLs are built once, when the type initializes, from
        /// UrlConfig.MailMergeApi.
        /// </summary>
        internal static readonly string NextMessagesUrl = MailMergeApi + "/external_delivery/next_messages";
        internal static readonly string MessageSentUrl = MailMergeApi + "/external_delivery/message_sent";
        internal static readonly string ClaimNextStageUrl = MailMergeApi + "/external_delivery/claim_next_stage";
        internal static readonly string CampaignsSummaryUrl = MailMergeApi + "/external_delivery/campaigns_summary";

        private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

        /// <summary>
        /// This is set once in the constructor, and each call yields a new authorized client with
        /// the ten-second timeout, which the caller must dispose.
        /// </summary>
        private Func<HttpClient> CreateTimedClient;

        public MailMergeService()
        {
            CreateTimedClient = delegate
            {
                var client = CreateAuthorizedClient();
                client.Timeout = Timeout;
                return client;
            };
        }

        public virtual Task<NextMessages> GetNextMessages(int campaignId)
        {
            var message = string.Format("getting next messages for campaign <{0}>", campaignId);

            return Task.Factory.StartNew(message,
                () =>
                {
                    HttpResponseMessage response;

                    // Despite its name, campaignId is sent as the campaign_stage_id query value,
                    // so 42 gives next_messages?campaign_stage_id=42.
                    using (var client = CreateTimedClient())
                        response = client
                            .GetAsync(NextMessagesUrl + "?campaign_stage_id=" +
                                campaignId).Result;

                    if (response.IsSuccessStatusCode)
                    {
                        return response.Content
                            .ReadAsAsync<NextMessages>().Result;
                    }

                    throw new ElviliaHttpException(
                        "Get next_messages failed",
                        (int) response.StatusCode);
                });
        }

        public virtual Task<HttpResponseMessage> PostSentMessage(SentMailMergeMessageModel sentMessage)
        {
            var message = string.Format("setting sent for campaign <{0}> row <{1}>", sentMessage.CampaignStageId, sentMessage.Row);

            return Task.Factory.StartNew(message,
                () =>
                {
                    // There is no status check here, so the response is returned whatever its code
                    // and the caller must inspect it.
                    using (var client = CreateTimedClient())
                        return client
                            .PostAsJsonAsync(MessageSentUrl, sentMessage).Result;
                });
        }

        public virtual Task<ClaimNextStage> ClaimNextStage(
            string clientId)
        {
            var message = string.Format("claiming next stage");

            return Task.Factory.StartNew(message,
                () =>
                {
                    using (var client = CreateTimedClient())
                    {
                        // The body is a JSON object with a single client_id field, and clientId is
                        // not checked for null first.
                        HttpResponseMessage response = client.PostAsync(
                            ClaimNextStageUrl,
                            new JsonContent(new {client_id = clientId}))
                            .Result;

                        if (response.IsSuccessStatusCode)
                        {
                            return response.Content.ReadAsAsync<ClaimNextStage>()
                                .Result;
                        }

                        throw new ElviliaHttpException(
                            "Get claim_next_stage failed",
                            (int) response.StatusCode);
                    }
                });
        }

        public virtual Task<CampaignsSummary> GetCampaignsSummary()
        {

            return Task.Factory.StartNew("getting campaigns summary",
                () => {
                    // This uses the plain authorized client, so the ten-second timeout does not
                    // apply to this request.
                    using (var client = CreateAuthorizedClient())
                    {
                        // The query asks for five upcoming and three recent campaigns.
                        var response = client.GetAsync(CampaignsSummaryUrl + "?num_upcoming=5&num_recent=3")
                            .Result;

                        if (response.IsSuccessStatusCode)
                            return response.Content
                                .ReadAsAsync<CampaignsSummary>()
                                .Result;
                        throw new ElviliaHttpException(
                            "Get campaigns summary failed",
                            (int)response.StatusCode);
                    }
                });
        }

    }
}
