using System;

namespace Elvilia.Net
{
  /// <summary>
  /// The status is fixed when the args are built; handlers can read it but not replace it.
  /// </summary>
  public class NetworkStatusChangedEventArgs : EventArgs
  {
    public NetworkStatusChangedEventArgs(NetworkStatus networkStatus)
    {
      NetworkStatus = networkStatus;
    }

    public NetworkStatus NetworkStatus { get; private set; }
  }
}
