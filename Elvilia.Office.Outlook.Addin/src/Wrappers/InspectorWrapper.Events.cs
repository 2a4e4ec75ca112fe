using System.Threading;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    public abstract partial class InspectorWrapper
    {
        private bool _areEventsWired;
        private int _isClosed;

        /// <summary>
        /// Hooks the inspector's own Activate and Close. Subclasses that call it again once their
        /// item is set up do not hook the inspector a second time.
        /// </summary>
        protected virtual void WireEvents()
        {
            if (_areEventsWired)
            {
                return;
            }

            InnerEvent.Activate += OnInspectorActivate;
            InnerEvent.Close += NotifyClosed;
            _areEventsWired = true;
        }

        protected virtual void UnwireEvents()
        {
            if (!_areEventsWired)
            {
                return;
            }

            InnerEvent.Activate -= OnInspectorActivate;
            InnerEvent.Close -= NotifyClosed;
            _areEventsWired = false;
        }

        /// <summary>
        /// Both the inspector's own Close event and the application's InspectorClose (through the
        /// manager) report the close; whichever comes first runs OnInspectorClose, once.
        /// </summary>
        public void NotifyClosed()
        {
            if (Interlocked.Exchange(ref _isClosed, 1) == 0)
            {
                OnInspectorClose();
            }
        }
    }
}
