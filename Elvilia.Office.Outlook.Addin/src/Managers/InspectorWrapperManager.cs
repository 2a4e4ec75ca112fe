using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Ninject;
using NLog;
using Elvilia.Office.Outlook.Addin.Wrappers;
using Exception = System.Exception;

namespace Elvilia.Office.Outlook.Addin.Managers
{
    /// <summary>
    /// Keeps one wrapper per open Inspector, keyed by the Inspector object. The kind of wrapper
    /// follows the inspector's item: a mail not yet sent is being composed, a sent or received mail
    /// is being read, and an appointment gets the appointment wrapper; other items get none. A
    /// wrapper is created on NewInspector or on first lookup, and removed when its inspector
    /// closes.
    /// </summary>
    public class InspectorWrapperManager
    {
        private readonly Dictionary<Inspector, InspectorWrapper> _inspectorWrappers;
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }
        private Ninject.IKernel Kernel { get; set; }

        public InspectorWrapperManager(Ninject.IKernel kernel, ADXOutlookAppEvents outlookAppEvents, Microsoft.Office.Interop.Outlook.Application application)
        {
            _inspectorWrappers = new Dictionary<Inspector, InspectorWrapper>();
            Kernel = kernel;
            // Inspectors that are already open get wrappers here, because NewInspector is raised
            // only for inspectors opened later.
            InitializeInspectors(application);
            outlookAppEvents.NewInspector += OnNewInspector;
            outlookAppEvents.InspectorActivate += OnInspectorActivate;
            outlookAppEvents.InspectorClose += OnInspectorClose;
        }

        public InspectorWrapper GetInspectorWrapper(Inspector inspector)
        {
            // OnNewInspector swallows errors and skips items it does not wrap, so this second
            // check turns either into an exception for the caller.
            if (!_inspectorWrappers.ContainsKey(inspector))
            {
                OnNewInspector(null, inspector);
            }
            if (!_inspectorWrappers.ContainsKey(inspector))
            {
                throw new InvalidOperationException("Error fetching inspector wrapper: " + inspector.GetHashCode());
            }
            return _inspectorWrappers[inspector];
        }

        public MailComposeInspectorWrapper GetMailComposeInspectorWrapper(Inspector inspector)
        {
            return GetInspectorWrapper<MailComposeInspectorWrapper>(inspector);
        }

        /// <summary>
        /// The wrapper of the compose window that holds the mail item. An inline reply has no
        /// such window, so this throws for it as for a mail that is not open.
        /// </summary>
        public MailComposeInspectorWrapper GetMailComposeInspectorWrapper(MailItem mailItem)
        {
            var inspectorWrapper = _inspectorWrappers.Values
                .OfType<MailComposeInspectorWrapper>()
                .FirstOrDefault(wrapper => mailItem.Equals(wrapper.CurrentItem));

            if (inspectorWrapper == null)
            {
                throw new InvalidOperationException("No compose inspector wrapper holds mail item: " + mailItem.GetHashCode());
            }
            return inspectorWrapper;
        }

        public MailReadInspectorWrapper GetMailReadInspectorWrapper(Inspector inspector)
        {
            return GetInspectorWrapper<MailReadInspectorWrapper>(inspector);
        }

        public AppointmentInspectorWrapper GetAppointmentInspectorWrapper(Inspector inspector)
        {
            return GetInspectorWrapper<AppointmentInspectorWrapper>(inspector);
        }

        /// <summary>
        /// True while a compose or read window of the mail item is open, whose wrapper then shares
        /// the item's mail item wrapper.
        /// </summary>
        public bool MailItemHasInspectorWrapper(MailItem mailItem)
        {
            return _inspectorWrappers.Values
                .OfType<MailInspectorWrapper>()
                .Any(wrapper => mailItem.Equals(wrapper.CurrentItem));
        }

        private T GetInspectorWrapper<T>(Inspector inspector) where T : InspectorWrapper
        {
            var inspectorWrapper = GetInspectorWrapper(inspector) as T;
            if (inspectorWrapper == null)
            {
                throw new InvalidOperationException(string.Format("Inspector {0} has no {1}", inspector.GetHashCode(), typeof(T).Name));
            }
            return inspectorWrapper;
        }

        private void InitializeInspectors(Microsoft.Office.Interop.Outlook.Application application)
        {
            try
            {
                // A failure part-way through skips the remaining inspectors. Those inspectors
                // still get wrappers lazily through GetInspectorWrapper.
                foreach (Inspector inspector in application.Inspectors)
                {
                    OnNewInspector(null, inspector);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing inspectors", ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event handler cannot interrupt client thread")]
        private void OnNewInspector(object sender, object inspector)
        {
            try
            {
                var inspectorObj = (Inspector)inspector;
                // The same inspector can arrive from startup, from a lookup and from the event, so
                // repeats are ignored.
                if (_inspectorWrappers.ContainsKey(inspectorObj))
                {
                    return;
                }

                var inspectorWrapper = CreateInspectorWrapper(inspectorObj.CurrentItem);
                if (inspectorWrapper == null)
                {
                    return;
                }

                inspectorWrapper.Initialize(inspectorObj);
                // The wrapper is added only after Initialize succeeds. A throwing Initialize
                // leaves no entry.
                _inspectorWrappers.Add(inspectorObj, inspectorWrapper);
            }
            catch (Exception ex)
            {
                Logger.Error("Error when creating new inspector wrapper", ex);
            }
        }

        /// <summary>
        /// Null for items the add-in does nothing with, such as contacts, tasks and meeting
        /// requests.
        /// </summary>
        private InspectorWrapper CreateInspectorWrapper(object currentItem)
        {
            var mailItem = currentItem as MailItem;
            if (mailItem != null)
            {
                if (mailItem.Sent)
                {
                    return Kernel.Get<MailReadInspectorWrapper>();
                }
                return Kernel.Get<MailComposeInspectorWrapper>();
            }

            if (currentItem is AppointmentItem)
            {
                return Kernel.Get<AppointmentInspectorWrapper>();
            }

            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event handler cannot interrupt client thread")]
        private void OnInspectorActivate(object sender, object inspector)
        {
            try
            {
                var inspectorObj = (Inspector)inspector;
                // Activation of an inspector that has no wrapper is ignored.
                if (_inspectorWrappers.ContainsKey(inspectorObj))
                {
                    _inspectorWrappers[inspectorObj].OnInspectorActivate();
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when activating inspector wrapper", ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event handler cannot interrupt client thread")]
        private void OnInspectorClose(object sender, object inspector)
        {
            try
            {
                var inspectorObj = (Inspector)inspector;
                if (_inspectorWrappers.ContainsKey(inspectorObj))
                {
                    _inspectorWrappers[inspectorObj].NotifyClosed();
                    // The wrapper is notified before it is removed. A later lookup for the same
                    // inspector would create a new wrapper.
                    _inspectorWrappers.Remove(inspectorObj);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error when closing inspector wrapper", ex);
            }
        }
    }
}
