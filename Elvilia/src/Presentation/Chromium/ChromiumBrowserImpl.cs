using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Text;
using Elvilia.Net;
using Newtonsoft.Json;
using NLog;
using Xilium.CefGlue;
using Xilium.CefGlue.WindowsForms;

namespace Elvilia.Presentation.Chromium
{
  /// <summary>
  /// The Windows Forms Chromium browser the product's windows and sidebars host. Its events are
  /// raised on ChromiumController.Dispatcher.
  /// </summary>
  public class ChromiumBrowserImpl : CefWebBrowser, IBrowserBase
  {
    private const string OfflinePage =
      "<html><body style=\"font-family:Segoe UI,sans-serif;color:#555;text-align:center;padding-top:60px\">" +
      "<h3>You are offline</h3><p>This page will load again when the connection is back.</p></body></html>";

    private static Logger _logger;
    private static Logger Logger
    {
      get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
    }

    private readonly object _sync = new object();
    // Work asked for before the browser existed; it runs, in order, once the browser is created.
    private readonly List<Action<CefBrowser>> _pending = new List<Action<CefBrowser>>();
    private CefBrowser _browser;
    private bool _waitingForNetwork;

    public ChromiumBrowserImpl()
    {
      // The runtime must be up before the control's window (and with it the browser) is created.
      ChromiumController.Instance.Initialize();
    }

    public event EventHandler DocumentLoaded;

    /// <summary>
    /// True once the page of the latest navigation has loaded.
    /// </summary>
    public bool IsReady { get; private set; }

    /// <summary>
    /// Run when the network is back after HandleOfflineState showed the offline page; it should
    /// load the page again.
    /// </summary>
    public Action AttemptReconnectionAction { get; set; }

    public void Navigate(string url)
    {
      Navigate(url, null, null);
    }

    /// <summary>
    /// With a body the request is a POST; headers go with it either way.
    /// </summary>
    public void Navigate(string url, byte[] postBytes, NameValueCollection headers = null)
    {
      IsReady = false;
      WithBrowser(browser =>
      {
        var frame = browser.GetMainFrame();
        if (postBytes == null && headers == null)
        {
          frame.LoadUrl(url);
          return;
        }

        var request = CefRequest.Create();
        request.Url = url;
        if (postBytes != null)
        {
          var element = CefPostDataElement.Create();
          element.SetToBytes(postBytes);
          var postData = CefPostData.Create();
          postData.Add(element);
          request.Method = "POST";
          request.PostData = postData;
        }
        if (headers != null)
          request.SetHeaderMap(headers);
        frame.LoadRequest(request);
      });
    }

    /// <summary>
    /// Calls the page's function with the arguments encoded as JSON, e.g.
    /// Execute("postMessage", "data", "*") runs postMessage("data","*").
    /// </summary>
    public void Execute(string function, params object[] args)
    {
      var arguments = (args ?? new object[0]).Select(a => JsonConvert.SerializeObject(a));
      Evaluate(string.Format("{0}({1});", function, string.Join(",", arguments)));
    }

    /// <summary>
    /// Runs the script in the main frame of the page.
    /// </summary>
    public void Evaluate(string block)
    {
      WithBrowser(browser =>
      {
        var frame = browser.GetMainFrame();
        frame.ExecuteJavaScript(block, frame.Url, 0);
      });
    }

    /// <summary>
    /// Shows an offline notice in place of the page and, once the network is back, runs
    /// AttemptReconnectionAction. Calls while already waiting only show the notice again.
    /// </summary>
    public void HandleOfflineState()
    {
      Navigate("data:text/html;charset=utf-8;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(OfflinePage)));

      var networkStatusManager = NetworkStatusManager.Instance;
      lock (_sync)
      {
        if (_waitingForNetwork)
          return;
        _waitingForNetwork = true;
      }
      networkStatusManager.NetworkStatusChanged += OnNetworkStatusChanged;

      // The network may have come back between the caller's check and the subscription.
      if (networkStatusManager.IsOnline)
        OnNetworkStatusChanged(networkStatusManager, new NetworkStatusChangedEventArgs(NetworkStatus.Online));
    }

    private void OnNetworkStatusChanged(object sender, NetworkStatusChangedEventArgs e)
    {
      if (e.NetworkStatus != NetworkStatus.Online)
        return;
      lock (_sync)
      {
        if (!_waitingForNetwork)
          return;
        _waitingForNetwork = false;
      }
      NetworkStatusManager.Instance.NetworkStatusChanged -= OnNetworkStatusChanged;

      Logger.Info("Network is back; reloading the browser");
      var reconnect = AttemptReconnectionAction;
      if (reconnect != null)
        ChromiumController.Post(reconnect);
    }

    protected override void OnBrowserCreated(EventArgs e)
    {
      base.OnBrowserCreated(e);
      // Work asked for while the queue is being run is queued behind it, so the order holds.
      while (true)
      {
        List<Action<CefBrowser>> pending;
        lock (_sync)
        {
          if (_pending.Count == 0)
          {
            _browser = Browser;
            return;
          }
          pending = _pending.ToList();
          _pending.Clear();
        }
        foreach (var action in pending)
          action(Browser);
      }
    }

    protected override void OnAddressChanged(AddressChangedEventArgs e)
    {
      ChromiumController.Post(() => base.OnAddressChanged(e));
    }

    protected override void OnLoadEnd(LoadEndEventArgs e)
    {
      ChromiumController.Post(() =>
      {
        base.OnLoadEnd(e);
        if (!e.Frame.IsMain)
          return;
        IsReady = true;
        var handler = DocumentLoaded;
        if (handler != null) handler(this, EventArgs.Empty);
      });
    }

    protected override void OnRenderProcessTerminated(RenderProcessTerminatedEventArgs e)
    {
      Logger.Error("Chromium render process terminated: {0}", e.Status);
      IsReady = false;
      ChromiumController.Post(() => base.OnRenderProcessTerminated(e));
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        bool waiting;
        lock (_sync)
        {
          _pending.Clear();
          _browser = null;
          waiting = _waitingForNetwork;
          _waitingForNetwork = false;
        }
        if (waiting)
          NetworkStatusManager.Instance.NetworkStatusChanged -= OnNetworkStatusChanged;
      }
      base.Dispose(disposing);
    }

    /// <summary>
    /// Runs the action with the browser now, or once the browser has been created.
    /// </summary>
    private void WithBrowser(Action<CefBrowser> action)
    {
      CefBrowser browser;
      lock (_sync)
      {
        browser = _browser;
        if (browser == null)
        {
          _pending.Add(action);
          return;
        }
      }
      action(browser);
    }
  }
}
