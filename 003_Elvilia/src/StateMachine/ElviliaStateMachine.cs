using System;
using System.Threading;
using Ninject.Extensions.Logging;
using Stateless;
using Elvilia.Data.Settings;
using Thread = System.Threading.Thread;

namespace Elvilia.StateMachine
{
  public enum States
  {
    Default,
    Unauthenticated,
    AwaitingValidationEmail,
    Authenticated
  }

  public enum Triggers
  {
    MigrateToAuthenticated,
    MigrateToUnauthenticated,
    ValidationEmailSent,
    AuthenticationCompleted,
    Logout,
    RestartActivation
  }

  /// <summary>
  /// State is read and written only through the delegates given to the constructor, so a subclass
  /// decides where it is stored.
  /// </summary>
  public class ElviliaStateMachine : StateMachine<States, Triggers>
  {
    internal readonly ILogger Logger;

    protected ElviliaStateMachine(Func<States> stateAccessor, Action<States> stateMutator) : base(stateAccessor, stateMutator)
    {
    }

    /// <summary>
    /// Each transition writes the new state into local preferences and saves them immediately.
    /// </summary>
    private static Action<States> StateMutator(LocalPreferences localData)
    {
      return newState =>
      {
        localData.State = newState;
        localData.Save();
      };
    }
  }
}
