/*
 * Checks that state changes are saved in LocalPreferences, so a new instance reads them back, and
 * how the machine treats triggers that do not apply in the current state.
 */
using System;
using Elvilia.Data.Settings;
using Elvilia.StateMachine;
using Xunit;

namespace Elvilia.Tests.Core
{
    public class StateMachineTests
    {
        [Fact]
        public void SignInAndOutMoveTheStateAndPersistIt()
        {
            var preferences = new LocalPreferences { State = States.Default };
            var machine = new ElviliaStateMachine(preferences);
            var entered = 0;
            // The entry hook counts entries into Authenticated that the Authenticate trigger
            // causes.
            machine.Configure(States.Authenticated).OnEntryFrom(Triggers.Authenticate, () => entered++);

            machine.Fire(Triggers.Authenticate);
            Assert.Equal(States.Authenticated, machine.State);
            Assert.Equal(1, entered);
            // A fresh LocalPreferences reads the saved state, which shows that Fire persists the
            // change.
            Assert.Equal(States.Authenticated, new LocalPreferences().State);

            machine.Fire(Triggers.Logout);
            Assert.Equal(States.NotAuthenticated, new ElviliaStateMachine(new LocalPreferences()).State);
        }

        [Fact]
        public void TriggersThatDoNotApplyAreRefusedOrIgnored()
        {
            var machine = new ElviliaStateMachine(new LocalPreferences { State = States.NotAuthenticated });

            // RestartActivation is refused while NotAuthenticated, but Logout in that state is
            // ignored without an error.
            Assert.Throws<InvalidOperationException>(() => machine.Fire(Triggers.RestartActivation));
            machine.Fire(Triggers.Logout);
            Assert.Equal(States.NotAuthenticated, machine.State);

            machine.Fire(Triggers.ValidationEmailSent);
            // After ValidationEmailSent, RestartActivation is accepted, yet the state stays
            // NotAuthenticated.
            machine.Fire(Triggers.RestartActivation);
            Assert.Equal(States.NotAuthenticated, machine.State);
        }
    }
}
