using System.Windows;
using System.Windows.Interop;
using Elvilia.Contexts;
using Elvilia.Data.Settings;
using Elvilia.Net;
using Elvilia.Office.Helpers;
using Elvilia.Office.Presentation;

namespace Elvilia.Office.Contexts
{
    public class WarnEmailingOfflineContext : ContextBase
    {
        public IOfflineEmailWindow OfflineEmailWindow { get; set; }
        public LocalPreferences LocalPreferences { get; set; }
        public bool ShouldSendAnyway { get; protected set; }
        public object ActiveWindow { get; set; }
        public INetworkStatusManager NetworkStatusManager { get; set; }

        public bool WasDisplayed { get; protected set; }

        public override void Execute()
        {
            // The dialog shows only when the user still wants the warning and the network is
            // offline.
            if (LocalPreferences.ShouldWarnEmailingOffline && 
                !NetworkStatusManager.IsOnline)
            {
                WasDisplayed = true;

                // Parents the dialog to the active Outlook window when that window has a WPF root.
                // Otherwise it opens with no owner.
                if (ActiveWindow != null)
                {
                    var irefHandle = new OutlookWin32Window(ActiveWindow);
                    HwndSource hwndSource = HwndSource.FromHwnd(irefHandle.Handle);

                    if (hwndSource != null)
                    {
                        var owner = hwndSource.RootVisual as Window;
                        if (owner != null)
                        {
                            OfflineEmailWindow.Owner = owner;
                        }
                    }
                }

                OfflineEmailWindow.ShowDialog();

                // Only update if value changed
                if (LocalPreferences.ShouldWarnEmailingOffline == OfflineEmailWindow.ShouldNotWarnAgain)
                {
                    LocalPreferences.ShouldWarnEmailingOffline = !OfflineEmailWindow.ShouldNotWarnAgain;
                    LocalPreferences.Save();
                }

                // Remains false whenever the dialog was not shown.
                ShouldSendAnyway = OfflineEmailWindow.ShouldSendAnyway;
            }
        }
    }
}
