/*
 * Fetches the user's availabilities as a raw string with a bearer token on a background task. Each
 * attempt opens a new client and makes one GET; a non-success status is logged and retried by
 * recursion, and the last error is thrown.
 */
using System;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Exceptions;
using Elvilia.Extensions;

namespace Elvilia.Services
{
  public class AvailabilityService : ServiceBase
  {
    private const int MaxRetry = 3;
    public static readonly string AvailabilityUrl = UrlConfig.AvailabilitiesApi + "/api/availabilities?client=outlook";

    public virtual Task<string> GetAvailabilities(string accessToken)
    {
      if (accessToken == null) throw new ArgumentNullException("accessToken");

      // The null check runs before the task starts, so a null token throws at the call and not
      // inside the task.
      return Task.Factory.StartNew("getting availabilities for user", () => GetAvailabilitiesInternal(accessToken, 0));
    }

    private string GetAvailabilitiesInternal(string accessToken, int iteration)
    {
      if (accessToken == null) throw new ArgumentNullException("accessToken");

      var shouldRetry = false;
      Exception error = null;
      string availabilities = null;

      using (var client = CreateClient())
      {
        var message = new HttpRequestMessage(HttpMethod.Get, AvailabilityUrl);
        
        message.Headers.Add("AUTHORIZATION", string.Format("Bearer {0}", accessToken));

        // Blocking on Result means a transport failure throws here and leaves the method without
        // any retry; only status-code failures are retried.
        var httpResponseMessage = client.SendAsync(message).Result;

        if (httpResponseMessage.IsSuccessStatusCode)
        {
          availabilities = httpResponseMessage.Content.ReadAsStringAsync().Result;
        }
        else
        {
          error = new ElviliaHttpException("Get availabilities failed", (int)httpResponseMessage.StatusCode);

          LogForHttpErrors(httpResponseMessage, (ElviliaHttpException)error);
        }
      }

      // With MaxRetry 3, a failure at iteration 0 retries as 1 and then as 2; at 2 the test 3 < 3
      // fails, so there are at most three requests, sent back to back with no delay.
      shouldRetry |= error != null; // will retry if an error occurred

      if (shouldRetry && iteration + 1 < MaxRetry)
      {
        iteration = iteration + 1;

        Logger.Info("Retrying get availabilities. Iteration: {0}. Reason: Error", iteration);

        return GetAvailabilitiesInternal(accessToken, iteration);
      }

      if (error != null) throw error;

      return availabilities;
    }
  }
}
