/*
 * Sends the user's preferences with a PUT on a background task and reports whether the server
 * accepted them. The model is wrapped under a preferences property, and null properties are left
 * out of the JSON. Transport exceptions are not caught and fault the task.
 */
using System;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using static Elvilia.Data.Models.ElviliaModel;
using Elvilia.Extensions;

namespace Elvilia.Services
{
  public class UserPreferencesService : ServiceBase
  {
    public const string UserPreferencesPath = "api/v1/users/user_preferences";

    public Task<bool> Update(PreferencesModel preferences)
    {
      return Task.Factory.StartNew("update user preferences", () =>
      {
        HttpResponseMessage response;

        using (var client = CreateAuthorizedClient())
        {
          var putData = new { preferences };
          var putUri = new Uri(client.BaseAddress, UserPreferencesPath);
          var formatter = new JsonMediaTypeFormatter()
                          {
                            SerializerSettings = { NullValueHandling = NullValueHandling.Ignore }
                          };
          var content = new ObjectContent<object>(putData, formatter);

          response = client.PutAsync(putUri, content).Result;
        }

        var success = response.IsSuccessStatusCode;

        if (!success)
        {
          Logger.Warn("Attempt to update user preferences status_code='{0}'", response.StatusCode);
        }

        return success;
      });
    }
  }
}
