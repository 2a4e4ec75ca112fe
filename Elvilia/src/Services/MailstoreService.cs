/*
 * Fetches the user's graph API status with the caller's token and returns the parsed model, or
 * logs and throws ElviliaHttpException on a non-success status.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Exceptions;
using Elvilia.Extensions;

namespace Elvilia.Services
{
  /// <summary>
  /// Asks the backend whether the user's mailbox is being read through the Microsoft Graph API.
  /// </summary>
  public class MailstoreService : ServiceBase
  {
    public Task<GraphApiStatusModel> GetGraphApiStatus(string accessToken)
    {
      // A null token throws at once, before any task is started.
      if (accessToken == null) throw new ArgumentNullException("accessToken");

      return Task.Factory.StartNew("getting graph api status", () =>
      {
        using (var client = CreateClient())
        {
          var message = new HttpRequestMessage(HttpMethod.Get, UrlConfig.UsersApiUrl + "/graph_api_status");
          // CreateClient adds no credentials, so the token goes on this request only.
          message.Headers.Add("AUTHORIZATION", string.Format("Bearer {0}", accessToken));

          // A network failure surfaces here wrapped in AggregateException, not as
          // ElviliaHttpException.
          var httpResponseMessage = client.SendAsync(message).Result;

          if (httpResponseMessage.IsSuccessStatusCode)
          {
            return httpResponseMessage.Content.ReadAsAsync<GraphApiStatusModel>().Result;
          }

          var error = new ElviliaHttpException("Get graph api status failed", (int)httpResponseMessage.StatusCode);

          // Statuses of 500 or above are logged as errors, others as warnings.
          LogForHttpErrors(httpResponseMessage, error);

          throw error;
        }
      });
    }
  }
}
