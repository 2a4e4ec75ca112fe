/*
 * Calls the users API with a bearer token to fetch the user JSON, trial status and creation
 * status, and posts email validation to obtain an OAuthModel. The two task-returning methods check
 * the token on the caller's thread and run the request in a task, while PostValidate and
 * GetUserCreationComplete block. Only the user fetch retries, by recursion, when the server sets a
 * cookie or answers with an error status.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Elvilia.Config;
using Elvilia.Data.Models;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Exceptions;
using Elvilia.Extensions;

namespace Elvilia.Services
{
  public class UserService : ServiceBase
  {
    private const int MaxRetry = 2;
    public Task<string> GetUserObject(string accessToken)
    {
      if (accessToken == null) throw new ArgumentNullException("accessToken");

      // A null token throws here, synchronously; the first attempt runs with throwOnError true.
      return Task.Factory.StartNew("get user", () => GetUserObjectInternal(accessToken, 0, true));
    }

    /// <summary>
    /// Returns null when the server answers 404. Other failures throw ElviliaHttpException inside
    /// the task, with no retry.
    /// </summary>
    public Task<TrialStatusResponseModel> GetTrialStatus(string accessToken)
    {
      if (accessToken == null) throw new ArgumentNullException("accessToken");

      return Task.Factory.StartNew("getting user trial info", () =>
      {
        using (var client = CreateClient())
        {
          var message = new HttpRequestMessage(HttpMethod.Get, UrlConfig.UsersApiUrl + "/trial");
          message.Headers.Add("AUTHORIZATION", string.Format("Bearer {0}", accessToken));

          var httpResponseMessage = client.SendAsync(message).Result;
          
          if (httpResponseMessage.IsSuccessStatusCode)
          {
            return httpResponseMessage.Content.ReadAsAsync<TrialStatusResponseModel>().Result;
          }
          else if (httpResponseMessage.StatusCode == HttpStatusCode.NotFound) //expected to receive this for unrtialed users
          {
            return null;
          }
          else
          {
            var error = new ElviliaHttpException("Get user trial info failed", (int)httpResponseMessage.StatusCode);

            LogForHttpErrors(httpResponseMessage, error);
            
            throw error;
          }
        }
      });
    }
    
    public virtual OAuthModel PostValidate(string email, string validationToken, string username = null)
    {
      // An empty string also throws ArgumentNullException, not just null.
      if (string.IsNullOrEmpty(email)) throw new ArgumentNullException("email");
      if (string.IsNullOrEmpty(validationToken)) throw new ArgumentNullException("validationToken");

      using (var client = CreateClient())
      {
        const string tokenType = "outlook_token";
        var postData = new
                       {
                         email = email, 
                         validation_token = validationToken, 
                         token_type = tokenType,
                         google_account = username
                       };
        // The call blocks the caller's thread; any non-success status is logged and thrown with
        // its code.
        var response = client.PostAsJsonAsync(UrlConfig.UsersApiUrl + "/validate", postData).Result;

        if (!response.IsSuccessStatusCode)
        {
          Logger.Warn("Service call to validate user returned status {0}", response.StatusCode);
          throw new ElviliaHttpException("Service call to validate user failed", (int)response.StatusCode);
        }

        return response.Content.ReadAsAsync<OAuthModel>().Result;
      }
    }

    /// <summary>
    /// Synchronous, no retry. Any non-success status is logged and thrown as ElviliaHttpException.
    /// </summary>
    public virtual bool GetUserCreationComplete(string accessToken)
    {
      if (accessToken == null) throw new ArgumentNullException("accessToken");

      using (var client = CreateClient())
      {
        var message = new HttpRequestMessage(HttpMethod.Get, UrlConfig.UsersApiUrl + "/creation_status");
        message.Headers.Add("AUTHORIZATION", string.Format("Bearer {0}", accessToken));

        var httpResponseMessage = client.SendAsync(message).Result;
        
        if (httpResponseMessage.IsSuccessStatusCode)
        {
          var creationStatus = httpResponseMessage.Content.ReadAsAsync<UserCreationStatusModel>().Result;

          return creationStatus.CreationComplete;
        }
        
        var error = new ElviliaHttpException("Get user creation status failed", (int)httpResponseMessage.StatusCode);

        LogForHttpErrors(httpResponseMessage, error);

        throw error;
      }
    }

    /// <summary>
    /// Each attempt uses a fresh client; iteration counts attempts from 0, and throwOnError decides
    /// whether a failed final attempt throws or returns null.
    /// </summary>
    private string GetUserObjectInternal(string accessToken, int iteration, bool throwOnError)
    {
      if (accessToken == null) throw new ArgumentNullException("accessToken");

      var settingCookie = false;
      var shouldRetry = false;
      Exception error = null;
      string userJson = null;

      using (var client = CreateClient())
      {
        var message = new HttpRequestMessage(HttpMethod.Get, UrlConfig.UsersApiUrl);
        message.Headers.Add("AUTHORIZATION", string.Format("Bearer {0}", accessToken));

        var httpResponseMessage = client.SendAsync(message).Result;
        
        if (httpResponseMessage.IsSuccessStatusCode)
        {
          userJson = httpResponseMessage.Content.ReadAsStringAsync().Result;

          settingCookie = httpResponseMessage.Headers.Contains("Set-Cookie");
        }
        else
        {
          error = new ElviliaHttpException("Get user failed", (int) httpResponseMessage.StatusCode);

          LogForHttpErrors(httpResponseMessage, error as ElviliaHttpException);
        }
      }

      // A successful answer that carries Set-Cookie also asks for a second request, just as an
      // error status does.
      shouldRetry |= settingCookie;
      shouldRetry |= error != null; // will retry if an error occurred

      // With MaxRetry 2 there is at most one retry: iteration 0 may recurse as 1, and at 1 the
      // test 2 < 2 fails, so no third request is made.
      if (shouldRetry && iteration + 1 < MaxRetry)
      {
        iteration = iteration + 1;
        var reason = settingCookie ? "Cookie registration" : "Error";

        Logger.Info("Retrying get-user. Iteration: {0}. Reason: {1}", iteration, reason);

        // After a cookie-setting success the retry runs with throwOnError false, so its failure
        // returns null instead of throwing; after an error it runs with true, and its failure
        // throws.
        var jsonUserOnRetry = GetUserObjectInternal(accessToken, iteration, !settingCookie);

        // The first attempt's JSON wins when it exists, so after a cookie retry the caller gets
        // the first body even if the retry also succeeded.
        return userJson ?? jsonUserOnRetry;
      }

      // On the final attempt an error throws only if throwOnError is set; otherwise userJson is
      // still null and null is returned.
      if (error != null && throwOnError) throw error;

      return userJson;
    }
  }
}
