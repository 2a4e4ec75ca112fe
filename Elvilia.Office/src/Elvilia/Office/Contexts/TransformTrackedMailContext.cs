/*
 * Prepares a tracked outgoing Outlook mail in three timed stages: it optionally adds a BCC
 * recipient and records that in the feature flags, rewrites the tracking placeholder br elements
 * in the HTML body, then registers the message with MessageService. Execute checks every input
 * before any stage runs. The stage order matters, because IsBccToCrmEnabled must be set before the
 * flags are appended to the placeholder id and passed to Register. The placeholders it looks for
 * are the ones UpdateMailTrackingContext inserts while the mail is composed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Contexts;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Services;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using Elvilia.Office.Wrappers;
using Exception = System.Exception;

namespace Elvilia.Office.Contexts
{
    public class TransformTrackedMailContext : ContextBase
    {
        public MailItemWrapper MailItemWrapper { get; set; }
        public MessageService MessageService { get; set; }
        public string Host { get; set; }
        public string TrackId { get; set; }
        public string BccEmail { get; set; }
        public Measure Measure { get; set; }

        private MailItem MailItem
        {
            get { return MailItemWrapper.Inner; }
        }

        public override void Execute()
        {
            MailItemWrapper.ThrowInvalidOperationIfNull("MailItemWrapper cannot be null.");
            MailItem.ThrowInvalidOperationIfNull("MailItemWrapper.Inner cannot be null.");
            // The body is later parsed and rewritten as HTML, so other formats are refused here.
            MailItem.ThrowInvalidOperationIf(mailItem => mailItem.BodyFormat != OlBodyFormat.olFormatHTML, "BodyFormat must be HTML.");
            MessageService.ThrowInvalidOperationIfNull("MessageService cannot be null.");
            Host.ThrowInvalidOperationIf(string.IsNullOrEmpty, "Host cannot be null or empty.");
            TrackId.ThrowInvalidOperationIf(string.IsNullOrEmpty, "TrackId cannot be null or empty.");
            MailItemWrapper.TrackKey.ThrowInvalidOperationIf(string.IsNullOrEmpty, "MailItemWrapper.TrackKey cannot be null or empty.");
            MailItemWrapper.FeatureFlags.ThrowInvalidOperationIfNull("MailItemWrapper.FeatureFlags cannot be null.");
            Measure.ThrowInvalidOperationIfNull("Measure cannot be null.");

            Measure.Time(SetBccToCrm, null);
            Measure.Time(SendTrackedMail, null);
        }

        private void SetBccToCrm()
        {
            bool success = false;

            try
            {
                // A blank BccEmail sets the flag to false rather than leaving it as it was.
                bool shouldActivateBccToCrm = !string.IsNullOrWhiteSpace(BccEmail);
                MailItemWrapper.FeatureFlags.IsBccToCrmEnabled = shouldActivateBccToCrm;

                if (shouldActivateBccToCrm)
                {
                    Recipient recipient = MailItem.Recipients.Add(BccEmail);
                    recipient.Type = (int)OlMailRecipientType.olBCC;
                }

                // ResolveAll runs even when no BCC was added, so a false result can come from any
                // recipient; exceptions and resolve failures are only logged, and the next stage
                // still runs.
                success = MailItem.Recipients.ResolveAll();
            }
            catch (Exception exp)
            {
                Logger.Error("Exception when adding BCC to CRM address", exp);
            }

            if (!success)
            {
                Logger.Error("Could not resolve BCC to CRM address");
            }
        }

        private void SendTrackedMail()
        {
            TransformTrackingElements();
            RegisterMessage();
        }

        private void TransformTrackingElements()
        {
            // Empty elements, such as the generated img, are written self-closed when the HTML is
            // serialized back.
            var document = new HtmlDocument {OptionWriteEmptyNodes = true};

            Measure.Time(() =>
            {
                document.LoadHtml(MailItem.HTMLBody);
            }, "SendTrackedMail: Loading HTML for transformation");

            var isUpdated = false;
            // SelectNodes returns null when no br has an id; the body is then left untouched.
            var breaks = document.DocumentNode.SelectNodes("//br[@id]");
            if (breaks != null)
            {
                Measure.Time(() =>
                {
                    // Matches ids built by CreateTrackingImageElement for either http or https,
                    // with Host, TrackId and TrackKey placed into the pattern as they are.
                    var httpRegex = string.Format("^(http)s?://{0}/t/{1}/{2}/spacer.gif", Host, TrackId,
                        MailItemWrapper.TrackKey);

                    // Matches the feature-flag id from CreateFeatureFlagsElement, which has the
                    // form yw-TrackId-TrackKey--.
                    var featureFlagsRegex = string.Format("^yw-{0}-{1}--", TrackId, MailItemWrapper.TrackKey);

                    foreach (var br in breaks)
                    {
                        if (Regex.IsMatch(br.Id, httpRegex, RegexOptions.IgnoreCase))
                        {
                            isUpdated = true;

                            // With open tracking off, the id is removed and the element stays a
                            // plain line break.
                            if (!MailItemWrapper.FeatureFlags.IsOpenTrackingActive)
                            {
                                br.Attributes.Remove("id");
                            }
                            else
                            {
                                // With open tracking on, the break becomes a zero-size image whose
                                // src is the tracking URL held in its id, so displaying the mail
                                // can request that URL.
                                br.Name = "img";
                                if (br.Attributes.Contains("style"))
                                {
                                    var style = br.Attributes["style"].Value;
                                    br.SetAttributeValue("style", style + "; overflow:hidden");
                                }
                                else
                                {
                                    br.Attributes.Add("style", "overflow:hidden");
                                }
                                br.SetAttributeValue("alt", " ");
                                br.SetAttributeValue("width", "0");
                                br.SetAttributeValue("height", "0");
                                br.SetAttributeValue("src", br.Id);
                                br.Attributes.Remove("id");
                            }
                        }
                        else if (Regex.IsMatch(br.Id, featureFlagsRegex, RegexOptions.IgnoreCase))
                        {
                            isUpdated = true;

                            // With no active flags, the id is dropped so the marker carries
                            // nothing.
                            if (!MailItemWrapper.FeatureFlags.AreAnyActive())
                            {
                                br.Attributes.Remove("id");
                            }
                            else
                            {
                                // For an id yw-A-B-- and template ids 3 and 7, the insert gives
                                // yw-A-B-3,7-, and the flags text is then appended after the last
                                // dash.
                                if (MailItemWrapper.TemplateIds.Count > 0)
                                {
                                    var templateIdsJoined = string.Join(",", MailItemWrapper.TemplateIds);
                                    // Insert template IDs between the trailing dashes of the id
                                    br.Id = br.Id.Insert(br.Id.Length - 1, templateIdsJoined);
                                }

                                // Appends the string form of FeatureFlags; the id attribute is
                                // then written explicitly with the result.
                                br.Id += MailItemWrapper.FeatureFlags;
                                br.SetAttributeValue("id", br.Id);
                            }
                        }
                    }
                }, "SendTrackedMail: Transforming HTML for tracked mail");

                // The body is reassigned only when some placeholder matched, so an untouched mail
                // is not re-serialized.
                if (isUpdated)
                {
                    Measure.Time(() => MailItem.HTMLBody = document.DocumentNode.InnerHtml,
                        "SendTrackedMail: Setting transformed HTML back to MailItem");
                }
            }
        }

        private void RegisterMessage()
        {
            // Registration is skipped when no flag is active; the via-COP argument is the negation
            // of the Gmail-authenticated setting.
            if (MailItemWrapper.FeatureFlags.AreAnyActive())
            {
                Measure.Time(() =>
                {
                    var isMailViaCop = !SettingsManager.Instance.IsGmailAuthenticated;
                    MessageService.Register(MailItem, MailItemWrapper.TrackKey, MailItemWrapper.FeatureFlags, isMailViaCop,
                        MailItemWrapper.TemplateIds);
                }, "SendTrackedMail: Registering tracked message");
            }
        }
    }
}
