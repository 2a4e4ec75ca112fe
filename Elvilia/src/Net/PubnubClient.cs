using System;
using System.Configuration;
using Newtonsoft.Json;
using NLog;
using PubNubMessaging.Core;
using Elvilia.Data.Models;
using Elvilia.Helpers;

namespace Elvilia.Net
{
  /// <summary>
  /// Listens on the user's push channel and raises MessageReceived for each notification. When the
  /// subscription fails it enters an error state, which listeners answer by polling, and leaves it
  /// once messages flow again.
  /// </summary>
  public class PubnubClient
  {
    private static Logger _logger;
    private static Logger Logger
    {
      get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
    }

    private readonly ElviliaModel.PushModel _push;
    private Pubnub _pubnub;

    public event EventHandler<PubnubMessageEventArgs> MessageReceived;
    public event EventHandler OnChangeToErrorState;

    public bool InErrorState { get; private set; }

    public PubnubClient(ElviliaModel.PushModel push)
    {
      _push = push;
    }

    /// <summary>
    /// Subscribes to the channel; a second call starts over with a new subscription.
    /// </summary>
    public void Initialize()
    {
      if (_pubnub != null)
        _pubnub.EndPendingRequests();

      _pubnub = new Pubnub(string.Empty, _push.SubscribeKey, string.Empty, _push.CipherKey ?? string.Empty, false)
      {
        Origin = ConfigurationManager.AppSettings["PubnubOrigin"]
      };

      Logger.Info("Subscribing to push channel '{0}'", _push.Channel);
      _pubnub.Subscribe<string>(_push.Channel, OnMessage, OnConnect, OnError);
    }

    private void OnConnect(string message)
    {
      Logger.Info("Connected to push channel '{0}'", _push.Channel);
      InErrorState = false;
    }

    private void OnMessage(string json)
    {
      InErrorState = false;

      PubnubMessage message;
      try
      {
        message = JsonConvert.DeserializeObject<PubnubMessage>(json);
      }
      catch (JsonException e)
      {
        Logger.Warn(string.Format("Ignoring a push message that is not a notification: {0}", json), e);
        return;
      }

      if (message == null) return;

      Logger.Info("Push message received notify='{0}'", message.Notify);
      var handler = MessageReceived;
      if (handler != null)
        handler(this, new PubnubMessageEventArgs(message));
    }

    private void OnError(PubnubClientError error)
    {
      Logger.Warn("Push channel error status_code='{0}' message='{1}'", error.StatusCode, error.Message);

      // A failed subscription (server unreachable or refusing) means no notification will arrive;
      // informational errors (a message that could not be read) do not.
      if (error.Severity == PubnubErrorSeverity.Info || InErrorState) return;

      InErrorState = true;
      OnChangeToErrorState.Fire(this, EventArgs.Empty);
    }
  }
}
