using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Office.Interop.Outlook;
using Elvilia.Data.Models;
using Elvilia.Office.Outlook.Addin.Managers;
using Elvilia.Office.Wrappers;
using Document = Microsoft.Office.Interop.Word.Document;
using Exception = System.Exception;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    /// <summary>
    /// Wraps an inspector that shows a mail item, being composed or read. The item's tracking
    /// state lives in its MailItemWrapper from the MailItemWrapperManager, which an inline reply
    /// opened in its own window shares with the reply it came from.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class MailInspectorWrapper : InspectorWrapper
    {
        protected MailItemWrapperManager MailItemWrapperManager { get; private set; }

        public new MailItem CurrentItem { get; private set; }

        protected MailInspectorWrapper(ElviliaAddinModule elviliaAddinModule, MailItemWrapperManager mailItemWrapperManager)
            : base(elviliaAddinModule)
        {
            MailItemWrapperManager = mailItemWrapperManager;
        }

        /// <summary>
        /// Created on first use. Every use first writes the window's toggles into the item's
        /// feature flags, so the flags a send finds are those of the last toggle or activation.
        /// </summary>
        public MailItemWrapper CurrentItemWrapper
        {
            get
            {
                var currentItemWrapper = MailItemWrapperManager.GetWrapper(CurrentItem, false);
                ApplyRibbonState(currentItemWrapper.FeatureFlags);
                return currentItemWrapper;
            }
        }

        public override void Initialize(Inspector inspector)
        {
            base.Initialize(inspector);

            CurrentItem = inspector.CurrentItem as MailItem;
            AdoptInlineResponseWrapper(inspector);
        }

        /// <summary>
        /// A reply opened from the reading pane into its own window keeps the wrapper made for it
        /// inline; from now on it is edited through this window and sent by closing it.
        /// </summary>
        private void AdoptInlineResponseWrapper(Inspector inspector)
        {
            if (CurrentItem == null || !MailItemWrapperManager.HasWrapper(CurrentItem))
            {
                return;
            }

            var currentItemWrapper = MailItemWrapperManager.GetWrapper(CurrentItem, false);
            if (currentItemWrapper.IsInlineResponse)
            {
                currentItemWrapper.IsInlineResponse = false;
                currentItemWrapper.WordEditor = inspector.WordEditor as Document;
                Logger.Info("Inline response moved into its own window");
            }
        }

        /// <summary>
        /// The item's wrapper goes with the window. A tracked mail whose send closed the window is
        /// then sent by its wrapper without ItemSend taking it over again.
        /// </summary>
        public override void OnInspectorClose()
        {
            try
            {
                if (CurrentItem != null)
                {
                    MailItemWrapperManager.RemoveWrapper(CurrentItem);
                }
            }
            catch (Exception e)
            {
                HandleWrapperException(e);
                Logger.Error("Error while closing mail inspector", e);
            }

            base.OnInspectorClose();
        }

        /// <summary>
        /// Readies the item for tracking: its flags from the toggles, a track key, and the markers
        /// in the body if they are missing. Running it again keeps the key and the markers.
        /// </summary>
        public virtual void InitializeTracking()
        {
            CurrentItemWrapper.InitializeTracking();
        }

        /// <summary>
        /// Adds the tracking markers of the item's key to the body where they are missing.
        /// </summary>
        public virtual void AddTracking()
        {
            CurrentItemWrapper.UpdateTracking();
        }

        /// <summary>
        /// Writes the window's ribbon toggles into the item's feature flags. A window without
        /// toggles leaves the flags as they are.
        /// </summary>
        protected virtual void ApplyRibbonState(FeatureFlags featureFlags)
        {
        }
    }
}
