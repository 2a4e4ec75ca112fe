/*
 * Supplies a Redemption RDOSession attached to the running Outlook's MAPI session and caches it
 * between reads. Each read reuses the cached session while it reports logged on and not offline.
 * Otherwise it fully releases the old COM object and builds a new session from Outlook's
 * Namespace.MAPIOBJECT, throwing ApplicationException if that fails. The builder logs errors and
 * returns null instead of throwing, and it releases the Outlook Application and Namespace objects
 * it acquired on every path.
 */
namespace Elvilia.Office.Outlook.Agent.Helpers
{
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Runtime.InteropServices;
    using Microsoft.Office.Interop.Outlook;
    using NLog;
    using Office.Helpers;
    using Redemption;

    [ExcludeFromCodeCoverage]
    internal class AgentRDOSessionProvider : IRDOSessionProvider
    {
        private static Logger _logger;
        /// <summary>
        /// Cached session. It is null before the first read and after a failed rebuild.
        /// </summary>
        private RDOSession _rdoSession;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public RDOSession RDOSession
        {
            get
            {
                try
                {
                    // A COMException from these status checks is logged and treated like an
                    // invalid session, so a rebuild follows.
                    if (_rdoSession != null && _rdoSession.LoggedOn && !_rdoSession.Offline)
                    {
                        // Session still valid, return it
                        return _rdoSession;
                    }
                }
                catch (COMException ex)
                {
                    Logger.Warn("Exception retrieving RDOSession status. {0}", ex);
                }

                // Release session for garbage collection
                if (_rdoSession != null)
                {
                    // FinalReleaseComObject drops every runtime-callable-wrapper reference, so
                    // anyone still holding the old session must not use it after this.
                    Marshal.FinalReleaseComObject(_rdoSession);
                    _rdoSession = null;
                }

                _rdoSession = GetSessionFromMAPIOBJECT();
                if (_rdoSession == null)
                {
                    throw new ApplicationException("Could not retrieve RDOSession");
                }
                return _rdoSession;
            }
        }
        
        private static RDOSession GetSessionFromMAPIOBJECT()
        {
            Application outlookApp = null;
            _NameSpace olNamespace = null;
            try
            {
                Logger.Info("Attempting to initialize RDOSession from MAPIOBJECT");
                // Attaches to an Outlook instance that is already running. GetActiveObject throws
                // COMException when none is registered, which lands in the first catch.
                outlookApp = Marshal.GetActiveObject("Outlook.Application") as Application;
                if (outlookApp == null)
                {
                    throw new COMException("Could not retrieve Outlook.Application object");
                }

                olNamespace = outlookApp.Session;

                var mapiObject = olNamespace.MAPIOBJECT;

                var rdoSession = RedemptionLoader.new_RDOSession();

                // Handing over Outlook's MAPIOBJECT makes the new session share Outlook's
                // logged-on MAPI session instead of logging on separately.
                rdoSession.MAPIOBJECT = mapiObject;

                return rdoSession;
            }
            catch (COMException cex)
            {
                Logger.Error("Could not retrieve RDOSession from MAPIOBJECT.", cex);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not retrieve RDOSession from MAPIOBJECT.", ex);
            }
            finally
            {
                // These are released whether or not the session was created. The returned session
                // keeps only the MAPIOBJECT it was given.
                if (olNamespace != null)
                {
                    Marshal.FinalReleaseComObject(olNamespace);
                }

                if (outlookApp != null)
                {
                    Marshal.FinalReleaseComObject(outlookApp);
                }
            }

            return null;
        }
    }
}
