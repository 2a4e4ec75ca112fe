/*
 * Handles "events.changed" messages, and polling, by fetching message events, keeping those
 * created after the last shown notification and turning each into an EventNotification with
 * readable text. Duplicates are dropped and each remaining notification is shown through the UI
 * Dispatcher. A flag set under a lock stops overlapping Execute calls and is cleared in finally.
 * LastNotificationAt starts at construction time in UTC, so earlier events are not shown, and it
 * moves forward after each run that finds a timestamp. HTTP 408 errors are logged as warnings and
 * all other errors as errors; none escape Execute.
 */
using Ninject;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Windows.Threading;
using Elvilia;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Presentation;
using Elvilia.Services;

namespace Elvilia.Office.Contexts
{
    public class ProcessEventNotificationsContext : PubnubMessageHandlerContext
    {
        /// <summary>
        /// The lock object is static, so the check-and-set of each instance's flag is serialized
        /// across all instances.
        /// </summary>
        private static readonly object _alreadyProcessingLock = new object();
        private bool _isAlreadyProcessing;

        private readonly HashSet<String> _pubnubMessages = new HashSet<String> {"events.changed"};

        /// <summary>
        /// Maps the prefix of an event name to display text; prefixes without an entry are shown
        /// unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> VerboseEventPerson = new Dictionary<string, string>
        {
            {"", "Recipient(s)"},
            {"owner", "You (or someone nearby)"},
            {"domain", "Colleague"}
        };

        /// <summary>
        /// Maps event actions to past-tense verbs; unknown actions pass through unchanged.
        /// </summary>
        private static readonly Dictionary<string, string> VerboseEventAction = new Dictionary<string, string>
        {
            {"open", "opened"},
            {"click", "clicked on"},
            {"file", "opened"},
            {"view", "viewed"}
        };

        [Inject]
        public MessageEventsService MessageEventsService { get; set; }

        [Inject]
        public Dispatcher Dispatcher { get; set; }

        public override HashSet<string> PubnubMessages
        {
            get { return _pubnubMessages; }
        }

        public override bool IsAlreadyProcessing
        {
            get { return _isAlreadyProcessing; }
        }

        public override bool AllowsPolling
        {
            get { return true; }
        }

        /// <summary>
        /// The latest timestamp of the notifications that we displayed.
        /// </summary>
        private DateTime? LastNotificationAt { get; set; }

        /// <summary>
        /// Action that's invoked to display an event notification.
        /// </summary>
        internal Action<EventNotification> ShowEventNotification { get; set; }

        public ProcessEventNotificationsContext() : base()
        {
            // Set at construction, so only events created after this context exists can be shown.
            LastNotificationAt = DateTime.UtcNow;
            // Defaults to NotificationManager.Show; the internal setter allows another display
            // action to be used.
            ShowEventNotification = NotificationManager.Show;
        }

        public override void Execute()
        {
            // A caller that finds the flag set returns at once instead of waiting for the running
            // pass.
            lock (_alreadyProcessingLock)
            {
                if (_isAlreadyProcessing)
                {
                    return;
                }

                _isAlreadyProcessing = true;
            }

            try
            {
                // Blocks on the async call; any failure surfaces here unwrapped and is logged by
                // the catch blocks below.
                var result = MessageEventsService.GetMessageEvents().GetAwaiter().GetResult();

                // Prevent processing messages that were sent or opened before the last
                // 24 hours. This would only happen if Elvilia was running for a while
                // without being online. 
                if (result.IsCutoff)
                {
                    // Returning here still runs the finally block and leaves LastNotificationAt
                    // unchanged.
                    return;
                }

                if (result.Events == null)
                {
                    return;
                }

                // Events without CreatedAt are dropped, and times are compared in UTC. The query
                // is lazy and is enumerated again when the timestamp is computed below.
                var messageEvents = result.Events
                    .Where(messageEvent =>
                    {
                        if (messageEvent.CreatedAt.HasValue)
                        {
                            return messageEvent.CreatedAt.Value.ToUniversalTime() > LastNotificationAt;
                        }
                        return false;
                    });

                var notifications = new List<EventNotification>();

                foreach (var messageEvent in messageEvents)
                {
                    var notification = CreateNotificationFromEvent(messageEvent);

                    // Null results, from recipient events with no recipients, are skipped, and a
                    // notification already in the list according to List.Contains is not added
                    // again.
                    if (notification != null && !notifications.Contains(notification))
                    {
                        notifications.Add(notification);
                    }
                }

                foreach (var notification in notifications)
                {
                    Logger.Debug("Event notification with icon \"{0}\" and subject \"{1}\" received.", notification.Icon, notification.Subject);

                    // Each display call goes to Safe.Invoke with the injected Dispatcher, not
                    // directly from this thread.
                    Safe.Invoke(Dispatcher, () => ShowEventNotification(notification));
                }

                // The server's LastEventAt wins; otherwise the latest CreatedAt of the filtered
                // events is used, e.g. events at 10:00 and 10:05 UTC give 10:05. With neither,
                // MinValue leaves LastNotificationAt as it was.
                var lastEventTimestamp = result.LastEventAt.HasValue
                    ? result.LastEventAt.Value.ToUniversalTime()
                    : messageEvents.Select(e => e.CreatedAt.Value.ToUniversalTime()).DefaultIfEmpty(DateTime.MinValue).Max();

                if (lastEventTimestamp != DateTime.MinValue)
                    LastNotificationAt = lastEventTimestamp;
            }
            catch (HttpException httpException)
            {
                // A 408 Request Timeout is treated as a warning; every other HTTP code is logged
                // as an error.
                if (httpException.GetHttpCode() == 408)
                {
                    Logger.Warn(httpException);
                }
                else
                {
                    Logger.Error(httpException);
                }
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the next message or poll can
                // proceed.
                _isAlreadyProcessing = false;
            }
        }

        private EventNotification CreateNotificationFromEvent(MessageEventModel messageEvent)
        {
            var details = GetEventDetails(messageEvent);

            string person;
            if (details.IsRecipientEvent)
            {
                // A recipient event with no recipients yields no notification.
                if (messageEvent.MessageTo.Length == 0)
                    return null;
                var first = messageEvent.MessageTo[0];
                var othersCount = (messageEvent.MessageRecipientCount.HasValue ? messageEvent.MessageRecipientCount.Value - 1 : 0);
                person = first + (othersCount > 0 ? " or " + othersCount + " others" : "");
            }
            else
            {
                person = details.Person;
            }

            // The verb is appended, e.g. "You (or someone nearby) clicked on".
            person = person + " " + details.Action;

            return new EventNotification
            {
                FirstLine = person,
                SecondLine = !String.IsNullOrEmpty(details.EventLinkText) ? details.EventLinkText + " in" : null,
                Subject = messageEvent.MessageSubject,
                Location = (!String.IsNullOrEmpty(messageEvent.GeolocSummary)) ? (messageEvent.GeolocSummary) : messageEvent.ClientDevicePlatform,
                Icon = details.EventType
            };
        }

        private EventDetails GetEventDetails(MessageEventModel messageEvent)
        {
            var details = new EventDetails();
            // Example: "owner-click" gives person "owner", shown as "You (or someone nearby)", and
            // action "clicked on" with type "click". A name without a dash such as "open" counts
            // as a recipient event with action "opened". Parts after the second are ignored.
            var eventParts = messageEvent.Event.Split('-');

            string person, action;
            if (eventParts.Length < 2)
            {
                person = "";
                action = messageEvent.Event;
                details.EventType = messageEvent.Event;
                details.IsRecipientEvent = true;
            }
            else
            {
                person = eventParts[0];
                action = eventParts[1];
                details.EventType = action;
            }

            details.Person = VerboseEventPerson.ContainsKey(person) ? VerboseEventPerson[person] : person;
            details.Action = VerboseEventAction.ContainsKey(action) ? VerboseEventAction[action] : action;

            // Click events show the destination URL, file and view events show LinkText, and open
            // or unknown types have no link text.
            switch (details.EventType)
            {
                case "click":
                    details.EventLinkText = messageEvent.DestinationUrl;
                    break;
                case "file":
                    details.EventLinkText = messageEvent.LinkText;
                    break;
                case "open":
                    break;
                case "view":
                    details.EventLinkText = messageEvent.LinkText;
                    break;
            }

            return details;
        }

        /// <summary>
        /// Contains the details of an event, allowing them to be adjusted independently (and maybe tokenized in the future).
        /// </summary>
        private struct EventDetails
        {
            public string Person;
            public string Action;
            public string EventType;
            public bool IsRecipientEvent;
            public string EventLinkText;
        }
    }
}
