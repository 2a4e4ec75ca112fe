/*
 * Fetches the signed-in user's availabilities with the cached OAuth access token and checks that
 * the JSON deserializes into a model whose Availabilities member is set. With no cached token
 * there is nothing to call, so the test reports Pass with an Info message. Any exception from the
 * request, the parsing or the checks gives Fail.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Extensions;
using Elvilia.Services;

namespace Elvilia.Office.Diagnostics.Network
{
    [ExcludeFromCodeCoverage]
    public class AvailabilitiesTest : TestBase
    {
        public override void Run()
        {
            var userModel = SettingsManager.Instance.User;
            if (userModel?.OAuth == null || userModel.OAuth.AccessToken == null)
            {
                UpdateStatus("Cached user not found or not authenticated. " +
                    "Cannot perform availabilities test.");
                Result = TestResult.Pass;
                return;
            }

            var availabilityService = new AvailabilityService();
            // try to update model
            try
            {
                // .Result blocks until the request finishes; a faulted task throws
                // AggregateException, which the catch below reports.
                var availabilitiesJson = availabilityService
                    .GetAvailabilities(userModel.OAuth.AccessToken)
                    .Result;

                // try to deserialize models
                var availabilities = JsonConvert
                    .DeserializeObject<AvailabilitiesModel>(availabilitiesJson);
                // DeserializeObject returns null for an empty or "null" body; both checks put the
                // raw JSON into their message.
                availabilities
                    .ThrowInvalidOperationIfNull($"deserialized model was null. Json: {availabilitiesJson}");
                availabilities.Availabilities
                    .ThrowInvalidOperationIfNull($"deserialized model.Availabilities was null. Json: {availabilitiesJson}");

                // all good
                Result = TestResult.Pass;
            }
            catch(Exception ex)
            {
                UpdateStatus(TestResult.Fail, 
                    "Exception thrown retrieving availabilities. {0}", ex);
                Result = TestResult.Fail;
            }
        }

    }
}
