// Stand-in for the Elvilia backend, which cannot be had here: mail-merge external delivery over the
// campaigns seeded for each user (claim a due stage, page its unsent messages, record what was sent).
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Elvilia.Stubs.Backend
{
    internal static class MailMergeApi
    {
        private const int PageSize = 10;
        private const string Base = "/mailmerge/external_delivery/";

        /// <summary>scheduled (send time ahead), ready (due), sending (claimed) or finished.</summary>
        private static string Status(Stage stage)
        {
            return stage.Finished ? "finished" : stage.ClaimedBy != null ? "sending" : stage.SendAt > Store.Now ? "scheduled" : "ready";
        }

        public static void Register(Router r, Store s)
        {
            // The earliest due, unfinished stage that no other client holds goes to this client.
            r.On("POST", Base + "claim_next_stage", q =>
            {
                var u = s.Authenticate(q);
                var client = (string)q.JsonObject()["client_id"];
                if (string.IsNullOrEmpty(client)) throw new HttpError(422, "client_id is required");
                var stage = s.Campaigns.Where(c => c.Owner == u).SelectMany(c => c.Stages)
                    .Where(st => !st.Finished && st.SendAt <= Store.Now && (st.ClaimedBy == null || st.ClaimedBy == client))
                    .OrderBy(st => st.SendAt).FirstOrDefault();
                if (stage == null) return Resp.Json(new { campaign_stage_id = 0, campaign_name = (string)null, status = "NO_DATA" });
                stage.ClaimedBy = client;
                return Resp.Json(new { campaign_stage_id = stage.Id, campaign_name = stage.Campaign.Name, status = "CLAIMED" });
            });

            r.On("GET", Base + "next_messages", q =>
            {
                var stage = OwnStage(s, q, q.Query["campaign_stage_id"]);
                var unsent = stage.Messages.Where(m => !stage.Reported.ContainsKey((int)m["row"])).ToList();
                return Resp.Json(new { messages = unsent.Take(PageSize), messages_total = stage.Messages.Count,
                                       status = unsent.Count > 0 ? "OK" : "DONE" });
            });

            // A sent (or failed, with failure_message) row; it is no longer offered by next_messages.
            r.On("POST", Base + "message_sent", q =>
            {
                var body = q.JsonObject();
                var stage = OwnStage(s, q, (string)body["campaign_stage_id"]);
                var row = (int?)body["row"] ?? -1;
                if (!stage.Messages.Any(m => (int)m["row"] == row)) throw new HttpError(404, "no such row in the stage");
                if (!stage.Reported.ContainsKey(row))
                {
                    stage.Reported[row] = Store.Now;
                    var record = (JObject)body.DeepClone();
                    record["user_id"] = stage.Campaign.Owner.Id;
                    record["reported_at"] = Store.Now;
                    s.Record("mailmerge_sent").Add(record);
                }
                return Resp.Json(new { status = "OK", stage_status = Status(stage) });
            });

            r.On("GET", Base + "campaigns_summary", q =>
            {
                var u = s.Authenticate(q);
                int upcoming, recent;
                if (!int.TryParse(q.Query["num_upcoming"] ?? "5", out upcoming) || !int.TryParse(q.Query["num_recent"] ?? "3", out recent))
                    throw new HttpError(400, "num_upcoming and num_recent must be numbers");
                var own = s.Campaigns.Where(c => c.Owner == u).ToList();
                return Resp.Json(new
                {
                    scheduled_stages = own.SelectMany(c => c.Stages).Where(st => !st.Finished).OrderBy(st => st.SendAt).Take(upcoming)
                        .Select(st => new { id = st.Id, drip_campaign_id = st.Campaign.Id, name = st.Name, stage_number = st.Number,
                                            recipient_count = st.Messages.Count, status = Status(st), send_at = st.SendAt }),
                    recent_campaigns = own.Where(c => c.Stages.Count > 0 && c.Stages.All(st => st.Finished))
                        .Select(c => new { id = c.Id, name = c.Name, recipient_count = c.Stages.Max(st => st.Messages.Count),
                                           status = "finished", finalized_at = c.Stages.Max(st => st.FinishedAt) ?? Store.Now })
                        .OrderByDescending(c => c.finalized_at).Take(recent)
                });
            });
        }

        private static Stage OwnStage(Store s, Req q, string id)
        {
            var u = s.Authenticate(q);
            var stage = s.Campaigns.Where(c => c.Owner == u).SelectMany(c => c.Stages).FirstOrDefault(st => st.Id.ToString() == id);
            if (stage == null) throw new HttpError(404, "no such campaign stage");
            if (stage.ClaimedBy == null) throw new HttpError(409, "the stage is not claimed");
            return stage;
        }
    }
}
