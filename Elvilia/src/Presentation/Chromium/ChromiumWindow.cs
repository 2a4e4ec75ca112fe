using System;
using System.Windows;
using System.Windows.Forms.Integration;
using NLog;
using Xilium.CefGlue;

namespace Elvilia.Presentation.Chromium
{
  /// <summary>
  /// Has the sender-and-EventArgs shape of standard .NET event handlers.
  /// </summary>
  internal delegate void Javascript(object sender, EventArgs args);

  /// <summary>
  /// Base of the WPF windows that host a Chromium browser in a WindowsFormsHost.
  /// </summary>
  public class ChromiumWindow : Window
  {
    private Logger _logger;

    /// <summary>
    /// Named after the concrete window type.
    /// </summary>
    protected Logger Logger
    {
      get { return _logger ?? (_logger = LogManager.GetLogger(GetType().FullName)); }
    }

    /// <summary>
    /// A closed window disposes its hosted browser, which ends the page and its renderer. A close
    /// cancelled in Closing leaves the browser alive.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);
      var host = Content as WindowsFormsHost;
      if (host != null)
        host.Dispose();
    }
  }
}
