// Stand-in for Xilium.CefGlue, the Chromium renderer binding, which cannot be had here: it loads
// and renders nothing real; it only lets the callers' code run.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Xilium.CefGlue
{
    public sealed class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
            Args = args;
        }

        public string[] Args { get; private set; }
    }

    /// <summary>
    /// The application's hooks into the runtime; the stand-in calls none of them.
    /// </summary>
    public abstract class CefApp
    {
    }

    public sealed class CefSettings
    {
        public string BrowserSubprocessPath { get; set; }
        public string CachePath { get; set; }
        public string LogFile { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
    }

    public static class CefRuntime
    {
        private static readonly Dictionary<string, CefSchemeHandlerFactory> SchemeHandlerFactories =
            new Dictionary<string, CefSchemeHandlerFactory>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// The folder the native runtime was loaded from; null before Load.
        /// </summary>
        public static string LoadedFrom { get; private set; }

        /// <summary>
        /// The settings the runtime was initialized with; null before Initialize.
        /// </summary>
        public static CefSettings Settings { get; private set; }

        internal static bool IsInitialized
        {
            get { return Settings != null; }
        }

        public static void Load(string path)
        {
            LoadedFrom = path;
        }

        /// <summary>
        /// As the real runtime: -1 for the browser process itself, which carries no --type
        /// switch; a sub-process (renderer, GPU…) would run here and return its exit code. As on
        /// Windows, the switch is read from the process's own command line as well as the main args.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp application)
        {
            if (LoadedFrom == null)
                throw new InvalidOperationException("CefRuntime.Load was not called.");
            return args.Args.Concat(Environment.GetCommandLineArgs()).Any(a => a.StartsWith("--type=")) ? 0 : -1;
        }

        /// <summary>
        /// As the real runtime, this may run once per process, after Load.
        /// </summary>
        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp application, IntPtr windowsSandboxInfo)
        {
            if (LoadedFrom == null)
                throw new InvalidOperationException("CefRuntime.Load was not called.");
            if (settings == null)
                throw new ArgumentNullException("settings");
            if (IsInitialized)
                throw new InvalidOperationException("CefRuntime is already initialized.");
            Settings = settings;
        }

        /// <summary>
        /// Requests for scheme://domain/… are first offered to the factory; a later registration
        /// for the same pair replaces the earlier one.
        /// </summary>
        public static bool RegisterSchemeHandlerFactory(string schemeName, string domainName, CefSchemeHandlerFactory factory)
        {
            lock (SchemeHandlerFactories)
                SchemeHandlerFactories[schemeName + "://" + (domainName ?? "")] = factory;
            return true;
        }

        /// <summary>
        /// Offers a request to the factory registered for its scheme and host, if any.
        /// </summary>
        internal static void OfferToSchemeHandler(CefBrowser browser, CefFrame frame, CefRequest request)
        {
            Uri uri;
            if (!Uri.TryCreate(request.Url, UriKind.Absolute, out uri))
                return;

            CefSchemeHandlerFactory factory;
            lock (SchemeHandlerFactories)
            {
                if (!SchemeHandlerFactories.TryGetValue(uri.Scheme + "://" + uri.Host, out factory) &&
                    !SchemeHandlerFactories.TryGetValue(uri.Scheme + "://", out factory))
                    return;
            }
            factory.CreateHandler(browser, frame, uri.Scheme, request);
        }
    }
}
