// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using System;
using NLog;

namespace Ninject.Extensions.Logging
{
    /// <summary>
    /// The kernel's default <see cref="ILogger"/>: formats like string.Format and writes to the
    /// NLog logger of the same name.
    /// </summary>
    internal sealed class NLogLogger : ILogger
    {
        private readonly Logger _logger;

        public NLogLogger(string name)
        {
            _logger = LogManager.GetLogger(name);
        }

        public void Info(string format, params object[] args) => Write(LogLevel.Info, format, args);

        public void Warn(string format, params object[] args) => Write(LogLevel.Warn, format, args);

        public void Error(string format, params object[] args) => Write(LogLevel.Error, format, args);

        public void Fatal(string format, params object[] args) => Write(LogLevel.Fatal, format, args);

        public void ErrorException(string message, Exception exception)
        {
            _logger.Error(exception, message);
        }

        private void Write(LogLevel level, string format, object[] args)
        {
            if (!_logger.IsEnabled(level))
            {
                return;
            }
            string message = format;
            if (args != null && args.Length > 0)
            {
                try
                {
                    message = string.Format(format, args);
                }
                catch (FormatException)
                {
                    // A bad format string should not cost the caller its log line.
                    message = format + " " + string.Join(", ", args);
                }
            }
            _logger.Log(level, message);
        }
    }
}
