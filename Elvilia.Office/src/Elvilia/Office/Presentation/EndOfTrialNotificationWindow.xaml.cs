/*
 * Shows the end-of-trial prompt with two actions: dismiss it, or open the plan-selection page in
 * an in-app browser window and then close. Any exception in either button handler is logged, not
 * rethrown.
 */
using System;
using System.Windows;
using Elvilia.Config;
using Elvilia.Data.Settings;
using Elvilia.Presentation;

namespace Elvilia.Office.Presentation
{
    public partial class EndOfTrialNotificationWindow
    {
        private static NLog.Logger _logger;

        private static NLog.Logger Logger
        {
            // Created on first use and cached in the static field for later calls.
            get { return _logger ?? (_logger = NLog.LogManager.GetCurrentClassLogger()); }
        }

        public EndOfTrialNotificationWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void PickMyPlanButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Builds the gateway URL from the stored OAuth access token and the upgrade page
                // address.
                var url = UrlConfig.GatewayUrl(
                    SettingsManager.Instance.User.OAuth.AccessToken,
                    UrlConfig.UpgradeUrl);
                var browserWindow = new BrowserWindow
                {
                    Title = "Elvilia - Outlook - Choose Plan",
                    Width = 1070
                };
                browserWindow.Navigate(url, null, null);
                browserWindow.Show();
                Close();
            }
            catch (Exception ex)
            {
                // If building the URL or opening the browser throws, Close is skipped, so this
                // prompt stays open.
                Logger.Error(ex);
            }
        }
    }
}
