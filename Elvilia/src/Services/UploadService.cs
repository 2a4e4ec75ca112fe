/*
 * Gets signed upload parameters from the server and then posts a file with them as a multipart
 * form. CreateUploadParameters chooses client, URL and request body by upload type and returns the
 * parsed string dictionary, or null on any failure. The caller passes that dictionary to
 * PostUpload, which sends every entry as a form field ahead of the file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Ninject;
using Elvilia.Config;
using Elvilia.Data.Models;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Extensions;

namespace Elvilia.Services
{
  public class UploadService : ServiceBase
  {
    public enum UploadType
    {
      TrackedEmail, Logging
    }

    [Inject]
    public UserModel User { get; set; }

    [Inject]
    public LocalPreferencesModel Preferences { get; set; }

    public virtual Task<Dictionary<string, string>> CreateUploadParameters(FileInfo fileInfo, UploadType uploadType)
    {
      return Task<Dictionary<string, string>>.Factory.StartNew("create upload parameters", () =>
      {
        try
        {
          Func<HttpClient> createHttpClient;
          string uploadParametersUrl;
          object data;

          switch (uploadType)
          {
            case UploadType.TrackedEmail:
              // Tracked email uploads use the authorized client, and their URL is built from the
              // user's authentication token.
              createHttpClient = CreateAuthorizedClient;
              uploadParametersUrl = UrlConfig.CreateUploadParameters(User.AuthenticationToken);
              const string attachmentsFolder = "attachment";
              data = new {directory = attachmentsFolder, filename = fileInfo.Name, size = fileInfo.Length, encryption = "AES256"};
              break;

            case UploadType.Logging:
              createHttpClient = CreateClient;
              uploadParametersUrl = UrlConfig.LumberjackUploadParamsUrl;
              const string loggingFolder = "outlook_log";
              var userPart = (User == null) ? "unknown" : string.Format("{0}_{1}", User.Id, User.Email);
              var keyPrefix = string.Format("{0}/{1}/", userPart, Preferences.InstallToken);
              data = new { directory = loggingFolder, filename = fileInfo.Name, size = fileInfo.Length, content_type = keyPrefix };
              break;

            default:
              throw new InvalidOperationException("Unsupported upload type: " + uploadType);
          }
          
          using (var client = createHttpClient())
          {
            var response = client.PostAsJsonAsync(uploadParametersUrl, data).Result;

            if (response.IsSuccessStatusCode)
            {
              var responseString = response.Content.ReadAsStringAsync().Result;
              var parameters = JsonConvert.DeserializeObject<Dictionary<string, string>>(responseString);
              // Debug.Assert runs only in debug builds; a body of JSON null still returns null in
              // release.
              Debug.Assert(parameters != null);

              return parameters;
            }
            
            Logger.Warn("Service call to get upload parameters returned status {0}", response.StatusCode);
          }
        }
        catch (Exception e)
        {
          Logger.Error(e);
        }

        // Reached after a non-success status or any caught exception, so callers must check for
        // null.
        return null;
      });
    }

    public virtual Task<HttpResponseMessage> PostUpload(string url, Dictionary<string, string> postParameters, FileInfo fileInfo)
    {
      //Create post data
      var requestContent = new MultipartFormDataContent();

      // Fields are added in dictionary order, and the file part is added after all of them.
      foreach (var pair in postParameters)
      {
        requestContent.Add(new StringContent(pair.Value), pair.Key);
      }

      // Create file content.
      var fileContent = new StreamContent(File.OpenRead(fileInfo.FullName));
      string contentType;
      // A Content-Type entry in the parameters sets the file part's media type and is also sent as
      // a form field; without one the part is application/octet-stream.
      postParameters.TryGetValue("Content-Type", out contentType);
      fileContent.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType ?? "application/octet-stream");
      requestContent.Add(fileContent, "file", fileInfo.Name);

      // The file is opened and the content built on the caller's thread, so a missing file or bad
      // media type throws at the call, before any task exists.
      return Task<HttpResponseMessage>.Factory.StartNew("post upload", () =>
      {
        try
        {
          using (var client = CreateClient())
          {
            // Thirty minutes replaces HttpClient's default 100-second timeout, so large files can
            // finish.
            client.Timeout = TimeSpan.FromMinutes(30);

            return client.PostAsync(url, requestContent).Result;
          }
        }
        catch (Exception e)
        {
          Logger.Warn(e);
        }

        // Null only means an exception; a non-success response is returned as is for the caller to
        // inspect.
        return null;
      });
    }
  }
}
