using System.Collections.Generic;
using AddinExpress.MSO;
using Elvilia.Data.Models.MailMerge;
using Elvilia.Office.Outlook.Addin.Properties;

namespace Elvilia.Office.Outlook.Addin.Builders
{
    /// <summary>
    /// Builds the entries of the Mail Merge menu each time it opens: one to start a new mail
    /// merge, one to list them all, then one per recent campaign that opens its details. The
    /// clicks go to the module's handlers, which open the pages in a browser window.
    /// </summary>
    public class MailMergeDynamicMenuBuilder
    {
        private ElviliaAddinModule AddinModule { get; set; }

        public MailMergeDynamicMenuBuilder(ElviliaAddinModule addinModule)
        {
            AddinModule = addinModule;
        }

        /// <summary>
        /// A null summary (the campaigns could not be fetched) leaves only the new and all
        /// entries.
        /// </summary>
        public IList<ADXRibbonButton> BuildMenuControls(CampaignsSummary campaignsSummary)
        {
            var newMailMergeButton = CreateButton("MailMergeNewButton", "New Mail Merge");
            newMailMergeButton.Glyph = Resources.mailMergeNew32;
            newMailMergeButton.OnClick += AddinModule.StartNewMailMergeButton_OnClick;

            var allMailMergesButton = CreateButton("MailMergeAllButton", "All Mail Merges");
            allMailMergesButton.Glyph = Resources.mailMergeAll32;
            allMailMergesButton.OnClick += AddinModule.AllMailMergesButton_OnClick;

            var controls = new List<ADXRibbonButton> { newMailMergeButton, allMailMergesButton };

            if (campaignsSummary != null && campaignsSummary.RecentCampaigns != null)
            {
                foreach (var campaign in campaignsSummary.RecentCampaigns)
                {
                    var campaignButton = CreateButton("MailMergeCampaignButton" + campaign.Id, campaign.Name);
                    // CampaignButton_OnClick reads the campaign back from the Tag of the clicked
                    // button.
                    campaignButton.Tag = campaign.Id;
                    campaignButton.OnClick += AddinModule.CampaignButton_OnClick;
                    controls.Add(campaignButton);
                }
            }

            return controls;
        }

        /// <summary>
        /// Ids are unique within the menu, as the ribbon requires; the menu is cleared before the
        /// new entries are added, so the same ids come back on every opening.
        /// </summary>
        private static ADXRibbonButton CreateButton(string id, string caption)
        {
            return new ADXRibbonButton
            {
                Id = id,
                Caption = caption
            };
        }
    }
}
