/*
 * Wraps an Outlook mail item so tracking markers can be added, refreshed or removed in its HTML
 * body, and so the item can be closed, transformed and sent once a thread-pool wait is signalled.
 * The constructor registers a one-shot wait on an auto-reset event. Setting ShouldCloseAndSend to
 * true signals it, and the callback saves and closes the item, runs TransformTrackedMail, sends it
 * and raises EmailSent. Each of the three tracking methods checks for a current user, an HTML body
 * and an unsent item. It then builds a context from the user, the TrackingHost app setting and the
 * wrapper's state, runs it under a timing measure, and logs any failure. TrackKey is shared state:
 * UpdateTracking writes back the key its context ends with, and the other methods read it.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Windows.Threading;

using Microsoft.Office.Interop.Outlook;
using Microsoft.Office.Interop.Word;

using NLog;
using NLog.Fluent;

using Elvilia.Data;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Instrumentation.Metrics;
using Elvilia.Office.Contexts;
using Elvilia.Office.Extensions;
using Elvilia.Office.Services;

using Exception = System.Exception;

#endregion

namespace Elvilia.Office.Wrappers
{
    [ExcludeFromCodeCoverage]
    public class MailItemWrapper : IDisposable
    {
        #region Private Fields
        /// <summary>
        /// Filled on first read of Logger, not at type load.
        /// </summary>
        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        /// <summary>
        /// Signalled only through ShouldCloseAndSend; the registered wait below listens on it.
        /// </summary>
        private readonly AutoResetEvent _closeAndSendEvent;
        private readonly RegisteredWaitHandle _closeAndSendHandle;

        #endregion

        #region Public Properties
        public virtual MailItem Inner { get; private set; }
        public virtual bool IsInlineResponse { get; set; }
        public virtual Dispatcher Dispatcher { get; private set; }
        public virtual string TrackKey { get; set; }
        public virtual FeatureFlags FeatureFlags { get; set; }
        public virtual Document WordEditor { get; set; }

        public virtual List<int> TemplateIds { get; private set; }

        public virtual OlBodyFormat BodyFormat
        {
            get { return Inner.BodyFormat; }
        }

        public Measure Measure { get; set; }
        public IRetryJobProcessor RetryJobProcessor { get; set; }
        #endregion

        #region Events
        public event EventHandler EmailSent;
        #endregion

        #region Properties
        public bool ShouldCloseAndSend
        {
            set
            {
                // A false value does nothing. Because the wait is registered to run only once,
                // only the first true value leads to a send; later ones set an event nothing waits
                // on.
                if (value)
                {
                    _closeAndSendEvent.Set();
                }
            }
        }
        #endregion

        #region Constructors
        public MailItemWrapper(MailItem mailItem, bool isInlineResponse, Dispatcher dispatcher, Measure measure,
            IRetryJobProcessor retryJobProcessor)
        {
            mailItem.ThrowArgumentNullIfNull("mailItem");
            dispatcher.ThrowArgumentNullIfNull("dispatcher");

            Measure = measure;
            RetryJobProcessor = retryJobProcessor;
            IsInlineResponse = isInlineResponse;
            Dispatcher = dispatcher;

            _closeAndSendEvent = new AutoResetEvent(false);
            // With an infinite timeout the callback's timedOut argument is always false, and
            // executeOnlyOnce set to true drops the registration after the first signal.
            _closeAndSendHandle = ThreadPool.RegisterWaitForSingleObject(
                _closeAndSendEvent,
                CloseAndSendMailItem,
                null,
                Timeout.Infinite,
                true);

            Inner = mailItem;
            TemplateIds = new List<int>();
        }
        #endregion

        #region Public Methods
        public void Dispose()
        {
            // Unregistering means the wait callback is not queued again after disposal; the event
            // is not handed to Unregister to be signalled later, as it is closed here.
            _closeAndSendHandle.Unregister(null);
            _closeAndSendEvent.Dispose();
        }

        private void CloseAndSendMailItem(object data, bool timedOut)
        {
            // The callback starts on a thread-pool thread. It hands the timed work to Safe.Invoke
            // together with the wrapper's Dispatcher, rather than touching the mail item directly.
            Safe.Invoke(Dispatcher, Measure.TimedAction(delegate
            {
                // Closing and transforming sit in their own try block, so a failure there is
                // logged and the send below is still attempted.
                try
                {
                    Inner.Close(OlInspectorClose.olSave);
                    // This passes the same guard as the public call, so nothing is transformed
                    // when the body is not HTML or no user is set.
                    TransformTrackedMail();
                } catch(Exception ex) {
                    Logger.Error("Error while closing and transforming MailItem. Tracking may be broken on this message", ex);
                }

                try
                {
                    Inner.Send();

                    // Raised with a null sender, and only when Send returned without throwing.
                    if (EmailSent != null)
                        EmailSent(null, EventArgs.Empty);

                    Logger.Info("Mail item sent, feature flags = {0}", FeatureFlags);
                }
                catch(Exception ex)
                {
                    Logger.Error("Error while sending MailItem", ex);
                }
            }, "Mail inspector CloseAndSendMailItem"));
        }

        /// <summary>
        /// Readies the wrapper for tracking: gives it a flag set if it has none (every feature
        /// off until a tracking control turns one on) and, through UpdateTracking, a track key
        /// and the tracking markers in the body. Running it again keeps both.
        /// </summary>
        public virtual void InitializeTracking()
        {
            if (FeatureFlags == null)
            {
                FeatureFlags = new FeatureFlags();
            }

            UpdateTracking();
        }

        /// <summary>
        /// Unlike UpdateTracking, this reads TrackKey but never changes it.
        /// </summary>
        public virtual void RemoveOldTracking()
        {
            var user = SettingsManager.Instance.User;

            if (user == null)
                return;

            // Also skips items already sent, since their body is no longer edited.
            if (BodyFormat != OlBodyFormat.olFormatHTML || Inner.Sent)
                return; // We can't insert HTML in a non-HTML body.

            Measure.Time(() =>
            {
                var context = new RemoveOldTrackingContext
                {
                    MailItem = Inner,
                    Host = ConfigurationManager.AppSettings["TrackingHost"],
                    TrackId = user.TrackId,
                    TrackKey = TrackKey
                };
                // Errors from the context are logged and swallowed, so callers such as the
                // inspector flow carry on.
                try
                {
                    context.Execute();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }, "RemoveOldTracking");
        }

        public virtual void UpdateTracking()
        {
            var user = SettingsManager.Instance.User;

            if (user == null)
                return;

            if (BodyFormat != OlBodyFormat.olFormatHTML || Inner.Sent)
                return; // We can't insert HTML in a non-HTML body.

            Measure.Time(() =>
            {
                // The Word editor goes along with the mail item, so the context can work on the
                // body through either.
                var context = new UpdateMailTrackingContext
                {
                    MailItem = Inner,
                    WordEditor = WordEditor,
                    Host = ConfigurationManager.AppSettings["TrackingHost"],
                    Email = user.Email,
                    TrackId = user.TrackId,
                    TrackKey = TrackKey,
                    FeatureFlags = FeatureFlags,
                    Measure = Measure
                };

                try
                {
                    context.Execute();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }

                // The key is copied back even when Execute threw. If TrackKey was null and the
                // context set one before failing, the wrapper keeps that key, and a later call to
                // UpdateTracking reuses it instead of making another.
                TrackKey = context.TrackKey;
            }, "UpdateTracking");
        }

        public virtual void TransformTrackedMail()
        {
            var user = SettingsManager.Instance.User;

            if (user == null)
                return;

            if (BodyFormat != OlBodyFormat.olFormatHTML || Inner.Sent)
                return; // We can't insert HTML in a non-HTML body.

            Measure.Time(() =>
            {
                var context = new TransformTrackedMailContext
                {
                    MailItemWrapper = this,
                    MessageService = new MessageService
                    {
                        RetryJobProcessor = RetryJobProcessor
                    },
                    Host = ConfigurationManager.AppSettings["TrackingHost"],
                    TrackId = user.TrackId,
                    BccEmail = user.Preferences.IncludeBcc ? user.Preferences.BccEmail : null,
                    Measure = Measure
                };

                try
                {
                    context.Execute();
                }
                catch (Exception e)
                {
                    Logger.Error(e);
                }
            }, "TransformTrackedMail");
        }

        public bool ContainsFeatureFlagsElement()
        {
            // Looks in the body for the feature-flag element bound to the current TrackKey, so it
            // should be called after UpdateTracking has set a key.
            return Measure.Time(() => Inner.ContainsFeatureFlagsElement(TrackKey), "ContainsFeatureFlagsElement");
        }

        public bool ContainsTrackingElements()
        {
            // Looks for the tracking elements tied to the current TrackKey, timed under its own
            // measure name.
            return Measure.Time(() => Inner.ContainsTrackingElements(TrackKey), "ContainsTrackingElements");
        }
        #endregion
    }
}
