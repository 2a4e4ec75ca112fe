using System.Net.Http;
using NLog;
using Elvilia.Exceptions;
using Elvilia.Net;

namespace Elvilia.Services
{
  /// <summary>
  /// Base of every backend service: hands out HTTP clients whose base address is the app site,
  /// and logs failed responses.
  /// </summary>
  public abstract class ServiceBase
  {
    private Logger _logger;

    protected Logger Logger
    {
      get { return _logger ?? (_logger = LogManager.GetLogger(GetType().FullName)); }
    }

    /// <summary>
    /// A client that sends no credentials of its own; callers add a Bearer header where needed.
    /// </summary>
    protected HttpClient CreateClient()
    {
      return new AppClient(authenticated: false);
    }

    /// <summary>
    /// A client carrying the signed-in user's Bearer token.
    /// </summary>
    protected HttpClient CreateAuthorizedClient()
    {
      return new AppClient(authenticated: true);
    }

    protected void LogForHttpErrors(HttpResponseMessage response, ElviliaHttpException error)
    {
      var uri = response.RequestMessage != null ? response.RequestMessage.RequestUri : null;

      // Server errors are ours to look at; client errors are usually an expired or revoked token.
      if ((int)response.StatusCode >= 500)
        Logger.Error(string.Format("{0}: status_code='{1}' uri='{2}'", error.Message, (int)response.StatusCode, uri), error);
      else
        Logger.Warn("{0}: status_code='{1}' uri='{2}'", error.Message, (int)response.StatusCode, uri);
    }
  }
}
