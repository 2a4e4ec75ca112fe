/*
 * Declares a three-valued network status, a typed change event, and a manager that exposes
 * IsOnline and an awaitable forced check returning the status.
 */
using System.Threading.Tasks;

namespace Elvilia.Net
{
  public enum NetworkStatus
  {
    Online,
    Offline,
    Unknown
  }

  public delegate void NetworkStatusChangedHandler(object sender, NetworkStatusChangedEventArgs e);

  public interface INetworkStatusManager
  {
    bool IsOnline { get; }
    event NetworkStatusChangedHandler NetworkStatusChanged;
    Task<NetworkStatus> ForceCheckConnectivity();
  }
}
