using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using NLog;
using NLog.Config;
using NLog.Targets;
using Elvilia.Config;
using Elvilia.Net;
using Elvilia.Net.Http;

namespace Elvilia.Helpers
{
    /// <summary>
    /// Ships the program's log to the Lumberjack service: every log event from Info up is tagged
    /// with the installation's and the user's identity and sent in batches.
    /// </summary>
    public static class LumberjackLogger
    {
        public const string TargetName = "lumberjack";
        private const int BatchSize = 100;
        private const int MaxPending = 5000;
        private static readonly TimeSpan FlushInterval = TimeSpan.FromMinutes(1);

        private static readonly ConcurrentQueue<Dictionary<string, object>> Pending = new ConcurrentQueue<Dictionary<string, object>>();
        private static readonly object FlushLock = new object();
        private static Timer _timer;

        private static Logger _logger;
        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetLogger(typeof(LumberjackLogger).FullName)); }
        }

        /// <summary>
        /// True in the programs that run beside Outlook (agent, diagnostics tool) rather than in it.
        /// </summary>
        public static bool IsExternalContext { get; set; }
        public static string ClientVersionString { get; set; }
        public static string InstallToken { get; set; }
        public static int? UserId { get; set; }
        public static string UserEmail { get; set; }
        public static string UserDomain { get; set; }

        /// <summary>
        /// Starts shipping the log. The identity is read as each event is logged, so a later
        /// change of user needs no second call; a second call changes nothing.
        /// </summary>
        public static void Initialize()
        {
            lock (FlushLock)
            {
                if (_timer != null) return;

                var config = LogManager.Configuration;
                var target = new LumberjackTarget { Name = TargetName };
                if (config == null)
                {
                    config = new LoggingConfiguration();
                    config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, target));
                    LogManager.Configuration = config;
                }
                else
                {
                    config.AddTarget(TargetName, target);
                    config.LoggingRules.Add(new LoggingRule("*", LogLevel.Info, target));
                    LogManager.ReconfigExistingLoggers();
                }

                _timer = new Timer(state => { while (TryAndFlushABatch() && !Pending.IsEmpty) { } }, null, FlushInterval, FlushInterval);
            }
        }

        /// <summary>
        /// Sends up to one batch now. True when the batch (or nothing) was sent; on failure the
        /// events stay queued for the next try.
        /// </summary>
        public static bool TryAndFlushABatch()
        {
            lock (FlushLock)
            {
                var batch = Pending.Take(BatchSize).ToList();
                if (batch.Count == 0) return true;

                try
                {
                    using (var client = new AppClient(authenticated: false))
                    {
                        var response = client.PostAsync(UrlConfig.LumberjackEndpointUrl, new JsonContent(batch)).Result;
                        if (!response.IsSuccessStatusCode)
                            return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }

                Dictionary<string, object> sent;
                for (var i = 0; i < batch.Count; i++)
                    Pending.TryDequeue(out sent);
                return true;
            }
        }

        private static void Enqueue(LogEventInfo logEvent)
        {
            // A lost connection must not let the queue grow without end; the oldest go first.
            Dictionary<string, object> dropped;
            while (Pending.Count >= MaxPending && Pending.TryDequeue(out dropped)) { }

            Pending.Enqueue(new Dictionary<string, object>
            {
                {"timestamp", logEvent.TimeStamp.ToUniversalTime()},
                {"level", logEvent.Level.Name},
                {"logger", logEvent.LoggerName},
                {"message", logEvent.FormattedMessage},
                {"exception", logEvent.Exception == null ? null : logEvent.Exception.ToString()},
                {"client_version", ClientVersionString},
                {"install_token", InstallToken},
                {"user_id", UserId},
                {"user_email", UserEmail},
                {"user_domain", UserDomain},
                {"external_context", IsExternalContext}
            });
        }

        private class LumberjackTarget : Target
        {
            protected override void Write(LogEventInfo logEvent)
            {
                Enqueue(logEvent);
            }
        }
    }
}
