using System;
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
        /// <summary>
        /// Made only when the dialog shows: under Mono no WPF window can be made, and a send that
        /// shows no dialog must not need one.
        /// </summary>
        public Lazy<IOfflineEmailWindow> OfflineEmailWindow { get; set; }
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
                    SetOwner();
                }

                OfflineEmailWindow.Value.ShowDialog();

                // Only update if value changed
                if (LocalPreferences.ShouldWarnEmailingOffline == OfflineEmailWindow.Value.ShouldNotWarnAgain)
                {
                    LocalPreferences.ShouldWarnEmailingOffline = !OfflineEmailWindow.Value.ShouldNotWarnAgain;
                    LocalPreferences.Save();
                }

                // Remains false whenever the dialog was not shown.
                ShouldSendAnyway = OfflineEmailWindow.Value.ShouldSendAnyway;
            }
        }

        // In a method of its own, as the WPF types it names are needed only when the dialog shows.
        private void SetOwner()
        {
            var outlookWindow = new OutlookWin32Window(ActiveWindow);
            HwndSource hwndSource = HwndSource.FromHwnd(outlookWindow.Handle);

            if (hwndSource != null)
            {
                var owner = hwndSource.RootVisual as Window;
                if (owner != null)
                {
                    OfflineEmailWindow.Value.Owner = owner;
                }
            }
        }
    }
}
