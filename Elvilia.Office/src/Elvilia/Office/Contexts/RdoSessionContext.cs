using System;
using System.Runtime.InteropServices;
using Redemption;
using Elvilia.Contexts;
using Elvilia.Office.Helpers;

namespace Elvilia.Office.Contexts
{
    /// <summary>
    /// Opens a Redemption session on the current Outlook profile, runs OperateOnRdoSession, and
    /// always releases the session and utilities and drops ExchangeConnected afterwards, so each
    /// Execute starts from fresh references unless they are set again.
    /// </summary>
    public abstract class RdoSessionContext : ContextBase
    {
        protected abstract void OperateOnRdoSession();

        public ExchangeConnected ExchangeConnected { get; set; }

        internal RDOSession RDOSession { get; set; }

        internal IMAPIUtils MapiUtils { get; set; }

        /// <summary>
        /// By default all errors are logged and swallowed; subclasses return true to rethrow
        /// non-COM errors.
        /// </summary>
        protected virtual bool PropagateErrors { get { return false; } }

        public override void Execute()
        {
            try
            {
                if (RDOSession == null)
                {
                    Logger.Info("Initializing RDOSession");
                    RDOSession = RedemptionLoader.new_RDOSession();
                    Logger.Info("RDOSession Initialized");
                }
                else
                {
                    Logger.Warn("RDOSession already initialized");
                }

                if (!RDOSession.LoggedOn)
                {
                    if (MapiUtils == null) MapiUtils = RedemptionLoader.new_MAPIUtils();
                    // A null profile name is passed if the MAPI utilities cannot be created.
                    var profileName = (MapiUtils != null) ? MapiUtils.CurrentProfileName : null;
                    RDOSession.Logon(profileName);
                    Logger.Info("RDOSession logged on");
                }

                OperateOnRdoSession();
            }
            catch (COMException ex)
            {
                // Network-related MAPI failures are logged only as warnings; COM errors are never
                // rethrown, even with PropagateErrors.
                if (MapiHelper.IsMapiNetworkError(ex))
                {
                    Logger.Warn(ex);
                }
                else
                {
                    Logger.Error(ex);
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
        
                if (PropagateErrors)
                {
                    throw;
                }
            }
            finally
            {
                // Releases the session and utilities of this run; a managed session has nothing to
                // release.
                if (RDOSession != null && Marshal.IsComObject(RDOSession)) Marshal.FinalReleaseComObject(RDOSession);
                if (MapiUtils != null && Marshal.IsComObject(MapiUtils)) Marshal.FinalReleaseComObject(MapiUtils);
                RDOSession = null;
                ExchangeConnected = null;
                MapiUtils = null;
            }
        }
    }
}
