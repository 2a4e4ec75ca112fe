using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace Elvilia.Office.Outlook.Addin.Tutorials
{
    public partial class TemplatesTutorial
    {
        /// <summary>
        /// Called once the compose window has been found: takes its mail and the windows the
        /// coachmarks are placed over, and follows the mail's recipients and send and the window's
        /// close for the rest of the flow.
        /// </summary>
        private void HookEvents()
        {
            MailItem = (MailItem)_inspector.CurrentItem;

            _windowHandle = AddinModule.GetOutlookWindowHandle(_inspector);
            _parentWindowHandle = AddinModule.GetOutlookWindowHandle(AddinModule.OutlookApp.ActiveExplorer());

            var mailItemEvents = (ItemEvents_10_Event)MailItem;
            mailItemEvents.PropertyChange += OnMailItemPropertyChange;
            mailItemEvents.Send += OnMailItemSend;
            ((InspectorEvents_10_Event)_inspector).Close += OnInspectorClose;
        }

        private void UnhookEvents()
        {
            var mailItemEvents = (ItemEvents_10_Event)MailItem;
            mailItemEvents.PropertyChange -= OnMailItemPropertyChange;
            mailItemEvents.Send -= OnMailItemSend;
            ((InspectorEvents_10_Event)_inspector).Close -= OnInspectorClose;
        }

        /// <summary>
        /// A recipient typed in, or added by the tooltip, changes To, CC or BCC.
        /// </summary>
        private void OnMailItemPropertyChange(string name)
        {
            try
            {
                if ((name == "To" || name == "CC" || name == "BCC")
                    && MailItem.Recipients.Count > 0
                    && CanFire(Triggers.RecipientFilled))
                {
                    Fire(Triggers.RecipientFilled);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnMailItemSend(ref bool cancel)
        {
            try
            {
                if (CanFire(Triggers.EmailSent))
                {
                    Fire(Triggers.EmailSent);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Closing the window before sending cancels the tutorial; after the send it goes on to
        /// the good-job card, which waits for the window to go.
        /// </summary>
        private void OnInspectorClose()
        {
            try
            {
                UnhookEvents();

                if (CanFire(Triggers.Cancel))
                {
                    Fire(Triggers.Cancel);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }
    }
}
