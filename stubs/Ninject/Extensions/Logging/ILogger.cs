// Stand-in for the Ninject library (not served by NuGet here): a small working container written from this checkout's callers.
using System;

namespace Ninject.Extensions.Logging
{
    /// <summary>
    /// A logger named after the class it is injected into. Unless a module binds it, the kernel
    /// supplies one that writes through NLog.
    /// </summary>
    public interface ILogger
    {
        void Info(string format, params object[] args);

        void Warn(string format, params object[] args);

        void Error(string format, params object[] args);

        void Fatal(string format, params object[] args);

        void ErrorException(string message, Exception exception);
    }
}
