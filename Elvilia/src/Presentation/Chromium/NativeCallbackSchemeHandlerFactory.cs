using System;
using NLog;
using Xilium.CefGlue;

namespace Elvilia.Presentation.Chromium
{
  /// <summary>
  /// Lets a page call the add-in by requesting an address of a registered scheme and domain: the
  /// requested URL is handed to the callback, and nothing is served in return.
  /// </summary>
  public class NativeCallbackSchemeHandlerFactory : CefSchemeHandlerFactory
  {
    private static Logger _logger;
    private static Logger Logger
    {
      get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
    }

    private readonly Action<string> _onRequestUrl;

    public NativeCallbackSchemeHandlerFactory(Action<string> onRequestUrl)
    {
      if (onRequestUrl == null)
        throw new ArgumentNullException("onRequestUrl");
      _onRequestUrl = onRequestUrl;
    }

    /// <summary>
    /// Runs on a Chromium thread; an exception from the callback is logged so it never reaches
    /// the runtime.
    /// </summary>
    protected override CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
    {
      try
      {
        _onRequestUrl(request.Url);
      }
      catch (Exception e)
      {
        Logger.Error(string.Format("Native callback for {0} failed", request.Url), e);
      }
      return null;
    }
  }
}
