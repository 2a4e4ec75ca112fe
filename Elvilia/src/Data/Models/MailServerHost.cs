using System.Net.Mail;

namespace Elvilia.Data.Models
{
  /// <summary>
  /// Both enums here end in a catch-all for anything not listed.
  /// </summary>
  public enum DiscoveryMethod
  {
    Account,
    ProxyServer,
    Autodiscover,
    MxRecords,
    G_Suite_Account,
    Unknown
  }

  public enum AccountProvider
  {
    Gmail,
    Exchange,
    Other
  }
}
