/*
 * Calls the content services as the signed-in user and checks what the backend stored: attachment
 * uploads, presentations, mail-merge stages, tracking events, CRM object search and calendar event
 * maps. Each test signs a fresh user in first. The services then work from the signed-in settings,
 * since most of them take no user or token.
 */
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Net;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Models.CalendarSync;
using Elvilia.Helpers;
using Elvilia.Services;
using Newtonsoft.Json.Linq;
using Xunit;
using static Elvilia.Tests.Backend.BackendStandIn;

namespace Elvilia.Tests.Backend
{
    public class ContentTests
    {
        [Fact]
        public void ATrackedAttachmentIsUploadedWithTheParametersTheServerIssued()
        {
            var settings = SignIn();
            var file = new FileInfo(PathHelper.GetTempFileNameWithExtension(".pdf"));
            File.WriteAllText(file.FullName, "quarterly figures");
            var uploads = new UploadService { User = settings.User, Preferences = settings.Preferences };

            // The server issues the upload parameters, including the key. Posting the file with
            // them to the upload endpoint stores it under that key.
            var parameters = uploads.CreateUploadParameters(file, UploadService.UploadType.TrackedEmail).Result;
            var response = uploads.PostUpload(UrlConfig.S3Endpoint, parameters, file).Result;

            Assert.True(response.IsSuccessStatusCode);
            // The key is unique to this upload, so exactly one stored entry matches.
            var stored = Get("/_admin/uploads").Single(u => (string)u["key"] == parameters["key"]);
            Assert.Equal("attachments", (string)stored["bucket"]);
            // The stored size equals the bytes written: "quarterly figures" is 17 characters of
            // ASCII, so 17 bytes.
            Assert.Equal(file.Length, (long)stored["size"]);

            // A policy that was tampered with is refused, and the caller sees the refusal.
            parameters["key"] = "attachment/someone-else/" + file.Name;
            // A key outside the issued policy is refused with 403, returned as the response
            // status, not thrown.
            Assert.Equal(HttpStatusCode.Forbidden, uploads.PostUpload(UrlConfig.S3Endpoint, parameters, file).Result.StatusCode);
        }

        [Fact]
        public void APresentationIsCreatedForTheUser()
        {
            var settings = SignIn();

            var response = new PresentationService().CreatePresentation(UrlConfig.S3Endpoint + "/deck.pdf", "Deck", "key-1", true, false).Result;

            Assert.Equal(HttpStatusCode.Created, response.StatusCode);
            var presentation = (JObject)JObject.Parse(response.Content.ReadAsStringAsync().Result)["presentation"];
            Assert.Equal("Deck", (string)presentation["title"]);
            // The record is tied to the signed-in user's id and to the key passed in.
            Assert.Contains(Records("presentations"), p => (string)p["presentation_key"] == "key-1" && (int)p["user_id"] == settings.User.Id);
        }

        [Fact]
        public void AMailMergeStageIsClaimedSentAndSummarized()
        {
            SignIn();
            var mailMerge = new MailMergeService();

            // The install token is generated locally. A successful claim reports the status
            // CLAIMED.
            var claim = mailMerge.ClaimNextStage(InstallTokenHelper.GenerateInstallToken()).Result;
            Assert.Equal("CLAIMED", claim.Status);

            var next = mailMerge.GetNextMessages(claim.CampaignStageId).Result;
            Assert.NotEmpty(next.Messages);
            // After this row is posted as sent, it no longer appears in the stage's next messages.
            var row = next.Messages[0].Row;

            var sent = mailMerge.PostSentMessage(new SentMailMergeMessageModel
            {
                CampaignStageId = claim.CampaignStageId, Row = row, MailstoreId = "<id@example.test>"
            }).Result;
            Assert.True(sent.IsSuccessStatusCode);
            Assert.DoesNotContain(mailMerge.GetNextMessages(claim.CampaignStageId).Result.Messages, m => m.Row == row);

            var summary = mailMerge.GetCampaignsSummary().Result;
            Assert.NotEmpty(summary.ScheduledStages);
        }

        [Fact]
        public void AnOpenOfATrackedMessageShowsInTheEventsDigest()
        {
            var settings = SignIn();
            var digest = new MessageEventsService();
            // A fresh user starts with an empty digest.
            Assert.Empty(digest.GetMessageEvents().Result.Events);

            // Fetching the pixel URL counts as an open. No message was registered under "trk-1"
            // beforehand.
            new WebClient().DownloadData(string.Format("http://{0}/t/{1}/{2}/spacer.gif", UrlConfig.TrackingHost, settings.User.TrackId, "trk-1"));

            var events = digest.GetMessageEvents().Result;
            // Exactly one event, of type open.
            Assert.Equal("open", events.Events.Single().Event);
            Assert.NotNull(events.LastEventAt);
        }

        [Fact]
        public void CrmObjectsAreSearchedByTypeAndText()
        {
            SignIn();
            var search = new SalesforceObjectsService();

            // The search text is upper case and still finds the single matching contact, so
            // matching ignores case.
            var contacts = search.Search("Contact", "ADA").Result.Cast<IDictionary<string, object>>().ToList();
            Assert.Equal("Ada Lovelace", contacts.Single()["Name"]);

            // One task per type, in the order given: at least one Lead and at least two Contacts
            // match "a".
            var perType = search.Search(new[] { "Lead", "Contact" }, "a").Select(t => t.Result.Count()).ToArray();
            Assert.Equal(2, perType.Length);
            Assert.True(perType[0] >= 1 && perType[1] >= 2);
        }

        [Fact]
        public void ACalendarEventMapIsCreatedUpdatedAndRead()
        {
            SignIn();
            var calendar = new CalendarSyncService();

            var id = calendar.CreateEventMap().Result;
            // Wait blocks until the update is done, so the read below sees it.
            calendar.UpdateEventMap(new EventMapModel
            {
                Id = id,
                Who = new EventMapModel.WhoModel { Id = "0030000000000AA", Name = "Ada Lovelace", Class = "Contact", EmailAddress = "ada@customer.example" }
            }).Wait();

            var map = calendar.GetEventMap(id).Result;
            Assert.Equal("Ada Lovelace", map.Who.Name);
            Assert.Equal("ada@customer.example", map.Who.EmailAddress);
            // The What part was never set, so it comes back null.
            Assert.Null(map.What);
        }
    }
}
