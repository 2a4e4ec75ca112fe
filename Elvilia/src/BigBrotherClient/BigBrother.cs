using System;
using System.Collections.Generic;
using NLog;

namespace Elvilia.BigBrotherClient
{
    /// <summary>
    /// The analytics client: stamps each event with the default properties and the user's identity
    /// and hands it to the consumer, which delivers it to the analytics service.
    /// </summary>
    public class BigBrother
    {
        private static readonly Lazy<BigBrother> LazyInstance = new Lazy<BigBrother>(() => new BigBrother());

        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public static BigBrother Instance
        {
            get { return LazyInstance.Value; }
        }

        protected BigBrother()
        {
            IsEnabled = true;
            DefaultProperties = new Dictionary<string, object>();
        }

        /// <summary>
        /// When false (the user opted out) events are dropped.
        /// </summary>
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Properties attached to every event; an event's own properties win over them.
        /// </summary>
        public Dictionary<string, object> DefaultProperties { get; private set; }

        /// <summary>
        /// Delivers the events; until one is set, events are dropped.
        /// </summary>
        public BufferedConsumer Consumer { get; set; }

        /// <summary>
        /// The user the following events belong to.
        /// </summary>
        public string DistinctId { get; private set; }

        public void Identify(string distinctId)
        {
            DistinctId = distinctId;
        }

        public void LogEvent(Event analyticsEvent, Dictionary<string, object> properties = null)
        {
            var consumer = Consumer;
            if (!IsEnabled || consumer == null)
            {
                Logger.Trace("Analytics event dropped event='{0}'", analyticsEvent);
                return;
            }

            try
            {
                var merged = new Dictionary<string, object>(DefaultProperties);
                if (properties != null)
                {
                    foreach (var property in properties)
                        merged[property.Key] = property.Value;
                }

                consumer.Enqueue(new Dictionary<string, object>
                {
                    {"event", analyticsEvent.ToString()},
                    {"distinct_id", DistinctId},
                    {"timestamp", DateTime.UtcNow},
                    {"properties", merged}
                });
            }
            catch (Exception e)
            {
                // Analytics must never break the feature that reports it.
                Logger.Error(string.Format("Could not log analytics event '{0}'", analyticsEvent), e);
            }
        }
    }
}
