using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using NLog;
using Redemption;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// The add-in's Redemption session: one session, logged on to the profile Outlook runs with,
    /// kept for the life of the helper and rebuilt when it has been logged off or the store went
    /// away. The agent gets its session from Outlook's MAPIOBJECT instead (AgentRDOSessionProvider).
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class RDOSessionHelper : IRDOSessionProvider
    {
        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        private RDOSession _rdoSession;

        public RDOSession RDOSession
        {
            get
            {
                try
                {
                    if (_rdoSession != null && _rdoSession.LoggedOn)
                    {
                        return _rdoSession;
                    }
                }
                catch (COMException ex)
                {
                    // A session whose store went away throws on LoggedOn; it is replaced below.
                    Logger.Warn("Exception retrieving RDOSession status", ex);
                }

                // Releases the stale session before it is replaced; a managed session has nothing
                // to release.
                if (_rdoSession != null && Marshal.IsComObject(_rdoSession))
                {
                    Marshal.FinalReleaseComObject(_rdoSession);
                }
                _rdoSession = null;

                var session = RedemptionLoader.new_RDOSession();
                var mapiUtils = RedemptionLoader.new_MAPIUtils();
                var profileName = (mapiUtils != null) ? mapiUtils.CurrentProfileName : null;

                // Inside Outlook's process, no dialog and no new session: Redemption then shares
                // the MAPI session Outlook has open on that profile.
                session.Logon(profileName, Type.Missing, false, false);
                Logger.Info("RDOSession logged on");

                _rdoSession = session;
                return _rdoSession;
            }
        }
    }
}
