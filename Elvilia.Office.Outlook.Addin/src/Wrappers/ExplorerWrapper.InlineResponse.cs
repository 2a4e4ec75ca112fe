namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    public partial class ExplorerWrapper
    {
        /// <summary>
        /// The wrapper of the open inline reply, made as an inline one (edited through this
        /// explorer's editor, sent as it is) on first use. Every use first writes the reply's
        /// toggles into its feature flags, so the flags a send finds are those of the last toggle.
        /// </summary>
        private Elvilia.Office.Wrappers.MailItemWrapper ActiveInlineResponseWrapper
        {
            get
            {
                var mailItemWrapper = MailItemWrapperManager.GetWrapper(ActiveInlineResponse, false);
                if (InlineResponseRibbonState != null)
                {
                    InlineResponseRibbonState.ApplyTo(mailItemWrapper.FeatureFlags, SettingsManager);
                }
                return mailItemWrapper;
            }
        }
    }
}
