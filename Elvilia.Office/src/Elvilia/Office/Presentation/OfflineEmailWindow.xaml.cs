/*
 * Shows a warning before an email is sent while offline, and reports the user's choice through two
 * properties the caller reads once the window has closed. Clicking the send button sets
 * ShouldSendAnyway and closes the window. The closing handler then records the "do not warn"
 * checkbox state. Because that handler runs on every close path, including the title-bar close,
 * ShouldNotWarnAgain is captured even when the user declines to send.
 */
using System;
using System.Windows;
using NLog;

namespace Elvilia.Office.Presentation
{
    /// <summary>
    /// Interaction logic for OfflineEmailWindow.xaml
    /// </summary>
    public partial class OfflineEmailWindow : IOfflineEmailWindow
    {
        private static Logger _logger;

        private static Logger Logger
        {
            // Created on first access and then shared by all instances of the window.
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        public bool ShouldNotWarnAgain { get; protected set; }
        public bool ShouldSendAnyway { get; protected set; }

        public OfflineEmailWindow()
        {
            InitializeComponent();
        }

        private void SendAnywayClick(object sender, RoutedEventArgs e)
        {
            try
            {
                ShouldSendAnyway = true;
                // Close raises Closing, so the checkbox state is recorded after ShouldSendAnyway
                // is already true.
                Close();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void OfflineEmailWindow_OnClosing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // IsChecked is nullable, so an unset or indeterminate checkbox counts as false.
                ShouldNotWarnAgain = DoNotWarnCheckBox.IsChecked.GetValueOrDefault();
            }
            catch(Exception ex)
            {
                Logger.Error(ex);
            }
        }
    }
}
