using System;
using System.IO;
using System.Windows.Threading;
using Elvilia.Helpers;
using NLog;
using Xilium.CefGlue;

namespace Elvilia.Presentation.Chromium
{
  /// <summary>
  /// Owns the embedded Chromium runtime of the process.
  /// </summary>
  public class ChromiumController
  {
    private static readonly Lazy<ChromiumController> LazyInstance =
      new Lazy<ChromiumController>(() => new ChromiumController());

    private static Logger _logger;
    private static Logger Logger
    {
      get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
    }

    private readonly object _initializeLock = new object();
    private bool _initializeAttempted;

    public static ChromiumController Instance
    {
      get { return LazyInstance.Value; }
    }

    /// <summary>
    /// The UI dispatcher that browser callbacks are marshalled onto. Without one, callbacks run on
    /// the thread that raised them.
    /// </summary>
    public static Dispatcher Dispatcher { get; set; }

    /// <summary>
    /// Today's Chromium log file. Its folder is collected with the other logs, which are picked by
    /// the date in their names.
    /// </summary>
    public static string LogFile
    {
      get
      {
        return Path.Combine(PathHelper.GetApplicationFolder(), "cef",
                            string.Format("{0}_cef.log", DateTime.Now.ToString("yyyy-MM-dd")));
      }
    }

    /// <summary>
    /// Starts the Chromium runtime; only the first call in a process does anything. A runtime that
    /// fails to start is logged and not tried again, since it can be initialized only once per
    /// process; browsers then stay blank.
    /// </summary>
    public void Initialize()
    {
      lock (_initializeLock)
      {
        if (_initializeAttempted)
          return;
        _initializeAttempted = true;

        try
        {
          InitializeRuntime();
          Logger.Info("Chromium runtime initialized");
        }
        catch (Exception e)
        {
          Logger.Error("Chromium runtime could not be initialized", e);
        }
      }
    }

    /// <summary>
    /// The native runtime lies in the "x86" folder beside this assembly, and DalriFen.exe beside
    /// it runs the renderer and other sub-processes. The cache and the log are kept under the
    /// application folder.
    /// </summary>
    private static void InitializeRuntime()
    {
      var folder = AssemblyHelpers.ExecutingAssemblyDirectory();
      var logFile = LogFile;
      var cachePath = Path.Combine(PathHelper.GetApplicationFolder(), "cef", "cache");
      Directory.CreateDirectory(Path.GetDirectoryName(logFile));
      Directory.CreateDirectory(cachePath);

      CefRuntime.Load(Path.Combine(folder, "x86"));
      var settings = new CefSettings
      {
        BrowserSubprocessPath = Path.Combine(folder, "DalriFen.exe"),
        CachePath = cachePath,
        LogFile = logFile,
        // Chromium runs its own UI thread, which is why callbacks are marshalled to Dispatcher.
        MultiThreadedMessageLoop = true
      };
      CefRuntime.Initialize(new CefMainArgs(new string[0]), settings, new ChromiumApp(), IntPtr.Zero);
    }

    /// <summary>
    /// Runs a browser callback on Dispatcher: at once when there is none or this is its thread,
    /// otherwise queued without waiting, so Chromium's thread is never blocked. Exceptions are
    /// logged.
    /// </summary>
    internal static void Post(Action action)
    {
      var dispatcher = Dispatcher;
      if (dispatcher == null || dispatcher.CheckAccess())
        Safe.Wrap(action)();
      else
        Safe.BeginInvoke(dispatcher, action);
    }

    private class ChromiumApp : CefApp
    {
    }
  }
}
