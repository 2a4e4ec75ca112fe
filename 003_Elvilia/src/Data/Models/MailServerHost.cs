using System.Net.Mail;

namespace Elvilia.Data.Models
{
  /// <summary>
  /// Both enums here end in Other for anything not listed.
  /// </summary>
  public enum DiscoveryMethod
  {
    EmailServer,
    ProxyServer,
    AutoD,
    MxRecord,
    GSync,
    Other
  }

  public enum AccountProvider
  {
    Gmail,
    Office365,
    Other
  }
}
