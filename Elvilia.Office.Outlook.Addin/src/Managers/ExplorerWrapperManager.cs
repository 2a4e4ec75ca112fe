/*
 * Tracks one ExplorerWrapper for each open Outlook Explorer window. The constructor first wraps
 * the explorers that are already open, then subscribes to Outlook's new, activate and close
 * explorer events. A new explorer gets a wrapper resolved from the Ninject kernel and initialized
 * with that explorer. Activation is forwarded to the matching wrapper, and closing forwards the
 * close and then drops the entry. GetExplorerWrapper also creates a wrapper on demand for an
 * explorer that has no entry yet.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;
using Ninject;
using NLog;
using Elvilia.Office.Outlook.Addin.Wrappers;
using Exception = System.Exception;

namespace Elvilia.Office.Outlook.Addin.Managers
{
    public class ExplorerWrapperManager
    {
        private readonly Dictionary<Explorer, ExplorerWrapper> _explorerWrappers;
        private static Logger _logger;
        private static Logger Logger
        {
            // The logger is created on first use and shared by all instances.
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }
        private Ninject.IKernel Kernel { get; set; }

        public ExplorerWrapperManager(Ninject.IKernel kernel, ADXOutlookAppEvents outlookAppEvents, Microsoft.Office.Interop.Outlook.Application application)
        {
            _explorerWrappers = new Dictionary<Explorer, ExplorerWrapper>();
            Kernel = kernel;
            // Explorers already open are wrapped before the handlers attach; the duplicate check
            // in OnNewExplorer keeps a later event for one of them from adding a second entry.
            InitializeExplorers(application);
            outlookAppEvents.NewExplorer += OnNewExplorer;
            outlookAppEvents.ExplorerActivate += OnExplorerActivate;
            outlookAppEvents.ExplorerClose += OnExplorerClose;
        }

        public ExplorerWrapper GetExplorerWrapper(Explorer explorer)
        {
            if(!_explorerWrappers.ContainsKey(explorer))
            {
                // OnNewExplorer logs and swallows its own failures, so the second check below is
                // what turns a failed creation into an exception for the caller.
                OnNewExplorer(null,explorer);
            }
            if (!_explorerWrappers.ContainsKey(explorer))
            {
                // The explorer's hash code is included to tell explorers apart in the log.
                throw new InvalidOperationException("Error fetching explorer wrapper: " + explorer.GetHashCode());
            }
            return _explorerWrappers[explorer];
        }

        private  void InitializeExplorers(Microsoft.Office.Interop.Outlook.Application application)
        {
            try
            {
                // OnNewExplorer catches its own errors, so the catch below only sees failures
                // while enumerating; those stop the loop, and any explorers already wrapped stay
                // registered.
                foreach (Explorer explorer in application.Explorers)
                {
                    OnNewExplorer(null, explorer);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error initializing explorers", ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification="Event handler cannot interrupt client thread")]
        private void OnNewExplorer(object sender, object explorer)
        {
            try
            {
                // An argument that is not an Explorer fails this cast and is logged by the catch
                // below.
                var explorerObj = (Explorer) explorer;
                if (_explorerWrappers.ContainsKey(explorerObj))
                {
                    return;
                }
                var explorerWrapper = Kernel.Get<ExplorerWrapper>();
                explorerWrapper.Initialize(explorerObj);
                _explorerWrappers.Add(explorerObj, explorerWrapper);
            }
            catch (Exception ex)
            {
                Logger.Error("Error when creating new inspector wrapper", ex);
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event handler cannot interrupt client thread")]
        private void OnExplorerActivate(object sender, object explorer)
        {
            var explorerObj = (Explorer)explorer;
            // Activation of an explorer that has no wrapper is ignored.
            if(_explorerWrappers.ContainsKey(explorerObj))
            {
                _explorerWrappers[explorerObj].OnExplorerActivate();
            }
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Event handler cannot interrupt client thread")]
        private void OnExplorerClose(object sender, object explorer)
        {
            var explorerObj = (Explorer)explorer;
            if (_explorerWrappers.ContainsKey(explorerObj))
            {
                // The wrapper is notified before its entry is removed; a later GetExplorerWrapper
                // call for the same explorer would create a fresh wrapper.
                _explorerWrappers[explorerObj].OnExplorerClose();
                _explorerWrappers.Remove(explorerObj);
            }
        }
    }
}
