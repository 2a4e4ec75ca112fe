/*
 * Defines the login states and triggers and builds a Stateless machine whose current state is read
 * from and written to the local preferences. Each transition stores the new state and saves the
 * preferences at once, so the state survives restarts. A trigger not configured for the current
 * state throws in Stateless, while ignored triggers change and save nothing.
 */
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
    NotAuthenticated,
    AwaitingValidationEmail,
    Authenticated
  }

  public enum Triggers
  {
    MigrateToAuthenticated,
    Unauthenticate,
    ValidationEmailSent,
    Authenticate,
    Logout,
    RestartActivation
  }

  public class ElviliaStateMachine : StateMachine<States, Triggers>
  {
    internal readonly ILogger Logger;

    /// <summary>
    /// Lets a subclass supply its own state read and write functions and skip the transitions
    /// configured below.
    /// </summary>
    protected ElviliaStateMachine(Func<States> stateAccessor, Action<States> stateMutator) : base(stateAccessor, stateMutator)
    {
    }

    /// <summary>
    /// The machine of the running program, kept in the user's local preferences.
    /// </summary>
    public ElviliaStateMachine(LocalPreferences localPreferences)
      : this(() => localPreferences.State, StateMutator(localPreferences))
    {
      // Default is where every install starts, and where earlier versions left their users.
      Configure(States.Default)
        .Permit(Triggers.MigrateToAuthenticated, States.Authenticated)
        .Permit(Triggers.Authenticate, States.Authenticated)
        .Permit(Triggers.Unauthenticate, States.NotAuthenticated)
        .Permit(Triggers.Logout, States.NotAuthenticated);

      // Unauthenticate and Logout are ignored here instead of throwing, so repeated logouts are
      // harmless and cause no save.
      Configure(States.NotAuthenticated)
        .Permit(Triggers.ValidationEmailSent, States.AwaitingValidationEmail)
        .Permit(Triggers.Authenticate, States.Authenticated)
        .Ignore(Triggers.Unauthenticate)
        .Ignore(Triggers.Logout);

      Configure(States.AwaitingValidationEmail)
        .PermitReentry(Triggers.ValidationEmailSent)
        .Permit(Triggers.Authenticate, States.Authenticated)
        .Permit(Triggers.RestartActivation, States.NotAuthenticated)
        .Permit(Triggers.Unauthenticate, States.NotAuthenticated)
        .Permit(Triggers.Logout, States.NotAuthenticated);

      // Authenticate is not permitted once authenticated, so firing it again throws.
      Configure(States.Authenticated)
        .Permit(Triggers.Logout, States.NotAuthenticated)
        .Permit(Triggers.Unauthenticate, States.NotAuthenticated);
    }

    /// <summary>
    /// Writing and then saving inside the mutator ties every state change to persisted storage.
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
