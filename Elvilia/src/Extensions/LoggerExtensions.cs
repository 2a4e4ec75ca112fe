/*
 * NLog helpers: one resolves the current file path of a named file target, and the other logs an
 * Info message only with a given probability.
 */
using NLog;
using NLog.Targets;
using System;

namespace Elvilia.Extensions {
    public static class LoggerExtensions {
        private static readonly Random Random = new Random(DateTime.Now.Millisecond);

        public static string GetFileTargetPath(this Logger logger, string targetName) {
            var target = LogManager.Configuration.FindTargetByName(targetName) as FileTarget;

            // Also returns null when the target exists but is not a FileTarget.
            if (target == null) {
                return null;
            }

            var logEvent = new LogEventInfo() { TimeStamp = DateTime.Now };

            return target.FileName.Render(logEvent);
        }

        public static void InfoRandom(this Logger logger, string message, double chance) {
            if (Random.NextDouble() <= chance) {
                logger.Info(message);
            }
        }
    }
}
