using System;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using Elvilia.Config;

namespace Elvilia.Net
{
  /// <summary>
  /// Knows whether the backend can be reached: it checks when the machine's network changes, every
  /// half minute, and on request, and raises NetworkStatusChanged when the answer changes.
  /// </summary>
  public class NetworkStatusManager : INetworkStatusManager
  {
    private static readonly TimeSpan CheckInterval = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan CheckTimeout = TimeSpan.FromSeconds(10);
    private static readonly Lazy<NetworkStatusManager> LazyInstance =
      new Lazy<NetworkStatusManager>(() => new NetworkStatusManager(new Uri(UrlConfig.AppSite)));

    private static Logger _logger;
    private static Logger Logger
    {
      get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
    }

    private readonly Uri _checkUri;
    private readonly Timer _timer;
    private readonly object _statusLock = new object();
    private readonly object _checkLock = new object();
    private NetworkStatus _status = NetworkStatus.Unknown;

    public static NetworkStatusManager Instance
    {
      get { return LazyInstance.Value; }
    }

    /// <summary>
    /// Watches the given address; any HTTP answer from it counts as online.
    /// </summary>
    public NetworkStatusManager(Uri checkUri)
    {
      _checkUri = checkUri;
      NetworkChange.NetworkAvailabilityChanged += (s, e) => ForceCheckConnectivity();
      NetworkChange.NetworkAddressChanged += (s, e) => ForceCheckConnectivity();
      _timer = new Timer(state => ForceCheckConnectivity(), null, TimeSpan.Zero, CheckInterval);
    }

    public event NetworkStatusChangedHandler NetworkStatusChanged;

    /// <summary>
    /// Until the first check has answered, the network is taken to be there.
    /// </summary>
    public bool IsOnline
    {
      get { return Status != NetworkStatus.Offline; }
    }

    public NetworkStatus Status
    {
      get { lock (_statusLock) return _status; }
    }

    public Task<NetworkStatus> ForceCheckConnectivity()
    {
      // Checks run one at a time, so a slow check cannot overwrite the answer of a later one.
      return Task.Factory.StartNew(() =>
      {
        lock (_checkLock)
        {
          var status = Check();
          UpdateStatus(status);
          return status;
        }
      });
    }

    private NetworkStatus Check()
    {
      try
      {
        using (var client = new HttpClient { Timeout = CheckTimeout })
        {
          client.GetAsync(_checkUri).Result.Dispose();
          return NetworkStatus.Online;
        }
      }
      catch (Exception e)
      {
        Logger.Debug("Connectivity check of {0} failed: {1}", _checkUri, e.GetBaseException().Message);
        return NetworkStatus.Offline;
      }
    }

    private void UpdateStatus(NetworkStatus status)
    {
      lock (_statusLock)
      {
        if (_status == status) return;
        _status = status;
      }

      Logger.Info("Network status is now {0}", status);
      var handler = NetworkStatusChanged;
      if (handler != null)
        handler(this, new NetworkStatusChangedEventArgs(status));
    }
  }
}
