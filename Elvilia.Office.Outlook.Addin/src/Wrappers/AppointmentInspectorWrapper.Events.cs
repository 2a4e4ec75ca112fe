using Elvilia.Office.Wrappers;
using ItemEvents_10_Event = Microsoft.Office.Interop.Outlook.ItemEvents_10_Event;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    public partial class AppointmentInspectorWrapper
    {
        private bool _areItemEventsWired;

        /// <summary>
        /// The cached wrapper of the appointment, the one ItemSend finds when the meeting request
        /// goes out; it is removed when the inspector closes.
        /// </summary>
        public AppointmentItemWrapper CurrentItemWrapper
        {
            get { return AppointmentItemWrapperManager.GetWrapper(CurrentItem); }
        }

        /// <summary>
        /// Initialize calls this twice: from the base, before CurrentItem is set, and again once it
        /// is. The appointment's PropertyChange is hooked on the first call that has the item, and
        /// only once.
        /// </summary>
        protected override void WireEvents()
        {
            base.WireEvents();

            if (CurrentItem == null || _areItemEventsWired)
            {
                return;
            }

            ((ItemEvents_10_Event)CurrentItem).PropertyChange += OnCurrentItemPropertyChange;
            _areItemEventsWired = true;
        }

        protected override void UnwireEvents()
        {
            base.UnwireEvents();

            if (CurrentItem == null || !_areItemEventsWired)
            {
                return;
            }

            ((ItemEvents_10_Event)CurrentItem).PropertyChange -= OnCurrentItemPropertyChange;
            _areItemEventsWired = false;
        }
    }
}
