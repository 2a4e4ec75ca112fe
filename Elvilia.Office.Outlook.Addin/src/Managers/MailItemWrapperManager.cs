using System.Collections.Generic;
using System.Windows.Threading;
using Microsoft.CSharp.RuntimeBinder;
using Microsoft.Office.Interop.Outlook;
using Ninject;
using NLog;
using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Wrappers;
using Application = Microsoft.Office.Interop.Outlook.Application;
using Document = Microsoft.Office.Interop.Word.Document;

namespace Elvilia.Office.Outlook.Addin.Managers
{
    /// <summary>
    /// Caches one wrapper per MailItem being composed, in a compose window or as an inline reply.
    /// The wrapper carries the item's tracking state (track key and feature flags) from the first
    /// toggle to the send, so an entry stays until RemoveWrapper is called when its window or
    /// inline reply closes; ItemSend handles only items that still have one.
    /// </summary>
    public class MailItemWrapperManager
    {
        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private readonly Dictionary<MailItem, MailItemWrapper> _mailItemWrappers;
        private Ninject.IKernel Kernel { get; set; }
        private Application Application { get; set; }

        public MailItemWrapperManager(Ninject.IKernel kernel, Application application)
        {
            _mailItemWrappers = new Dictionary<MailItem, MailItemWrapper>();
            Kernel = kernel;
            Application = application;
        }

        public bool HasWrapper(MailItem mailItem)
        {
            return _mailItemWrappers.ContainsKey(mailItem);
        }

        /// <summary>
        /// Creates the wrapper on first request, so use HasWrapper to test for one without creating
        /// it. resetTrackKey drops the key the wrapper holds; the next UpdateTracking then makes a
        /// new one, and RemoveOldTracking removes the markers of the old one at send.
        /// </summary>
        public MailItemWrapper GetWrapper(MailItem mailItem, bool resetTrackKey)
        {
            MailItemWrapper mailItemWrapper;
            if (!_mailItemWrappers.TryGetValue(mailItem, out mailItemWrapper))
            {
                mailItemWrapper = CreateWrapper(mailItem);
                _mailItemWrappers.Add(mailItem, mailItemWrapper);
            }

            if (resetTrackKey)
            {
                mailItemWrapper.TrackKey = null;
            }

            return mailItemWrapper;
        }

        /// <summary>
        /// Removing an item that has no wrapper does nothing. The removed wrapper stops waiting for
        /// a close-and-send; one already under way finishes with the wrapper it holds.
        /// </summary>
        public void RemoveWrapper(MailItem mailItem)
        {
            MailItemWrapper mailItemWrapper;
            if (_mailItemWrappers.TryGetValue(mailItem, out mailItemWrapper))
            {
                _mailItemWrappers.Remove(mailItem);
                mailItemWrapper.Dispose();
            }
        }

        /// <summary>
        /// An item shown as the inline reply of an explorer is edited through that explorer's
        /// editor and sent as it is; any other item through the editor of its own window.
        /// </summary>
        private MailItemWrapper CreateWrapper(MailItem mailItem)
        {
            var inlineResponseExplorer = FindInlineResponseExplorer(mailItem);
            var isInlineResponse = inlineResponseExplorer != null;

            var mailItemWrapper = new MailItemWrapper(mailItem, isInlineResponse, Kernel.Get<Dispatcher>(),
                Kernel.Get<Measure>(), Kernel.Get<IRetryJobProcessor>())
            {
                WordEditor = isInlineResponse
                    ? ((dynamic)inlineResponseExplorer).ActiveInlineResponseWordEditor as Document
                    : mailItem.GetInspector.WordEditor as Document,
                // No key yet: the first UpdateTracking generates it together with the markers.
                TrackKey = null,
                // Every feature off until the message's toggles and contexts turn them on.
                FeatureFlags = new FeatureFlags()
            };

            Logger.Info("Mail item wrapper created, inline response = {0}", isInlineResponse);
            return mailItemWrapper;
        }

        private Explorer FindInlineResponseExplorer(MailItem mailItem)
        {
            foreach (Explorer explorer in Application.Explorers)
            {
                try
                {
                    // Outlook versions without inline replies have no ActiveInlineResponse; their
                    // explorers never hold the item.
                    var inlineResponse = ((dynamic)explorer).ActiveInlineResponse as MailItem;
                    if (inlineResponse != null && inlineResponse.Equals(mailItem))
                    {
                        return explorer;
                    }
                }
                catch (RuntimeBinderException)
                {
                }
            }

            return null;
        }
    }
}
