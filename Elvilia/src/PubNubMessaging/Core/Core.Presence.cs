/*
 * Holds shared messaging types: a channel and response-type pair, error severity and message
 * source enums, a pluggable JSON contract that tests strings for array or dictionary shape and
 * converts both ways, and the list of response types.
 */
using System;
namespace PubNubMessaging.Core
{
    /// <summary>
    /// As a struct, two keys with the same Channel and Type are equal under the default Equals.
    /// </summary>
    internal struct PubnubChannelCallbackKey
    {
        public string Channel;
        public ResponseType Type;
    }

    /// <summary>
    /// Severity starts at 1, so the default value 0 matches no named member.
    /// </summary>
    public enum PubnubErrorSeverity { Critical = 1, Warn = 2, Info = 3 }
    public enum PubnubMessageSource { Server = 0, Client = 1 }

    public interface IJsonPluggableLibrary
    {
        bool IsArrayCompatible(string jsonString);
        bool IsDictionaryCompatible(string jsonString);
        string SerializeToJsonString(object objectToSerialize);
        System.Collections.Generic.List<object> DeserializeToListOfObject(string jsonString);
        object DeserializeToObject(string jsonString);
        System.Collections.Generic.Dictionary<string, object> DeserializeToDictionaryOfObject(string jsonString);
    }

    public enum ResponseType
    {
        Publish, History, Time, 
        Subscribe, Presence, Here_Now, DetailedHistory,
        Leave, Unsubscribe, PresenceUnsubscribe,
        GrantAccess, AuditAccess, RevokeAccess,
        PresenceHeartbeat, SetUserState, GetUserState,
        Where_Now, GlobalHere_Now
    }
}
