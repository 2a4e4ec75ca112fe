/*
 * Reads two attachment options from check boxes, hands them to a tracked-attachment context and
 * starts its asynchronous run behind a progress display. A button click leads to
 * CreateTrackedFileAttachment, so CreateTrackedAttachmentContext must be assigned before the
 * click. An exception raised during setup is logged and reported with a generic message box.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using Elvilia.Office.Contexts;
using Elvilia.Office.Helpers;
using Elvilia.Office.Properties;

namespace Elvilia.Office.Presentation
{
    /// <summary>
    /// Interaction logic for PresentationOptionsWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class PresentationOptionsWindow : Window
    {
        static NLog.Logger _logger;

        /// <summary>
        /// Creates the NLog logger on first use and reuses it afterwards.
        /// </summary>
        static NLog.Logger Logger {
            get {
                if (_logger == null)
                {
                    _logger = NLog.LogManager.GetCurrentClassLogger();
                }
                return _logger;
            }
        }

        public CreateTrackedAttachmentContext CreateTrackedAttachmentContext { get; set; }

        public PresentationOptionsWindow()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                CreateTrackedFileAttachment();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

            private void CreateTrackedFileAttachment()
            {
                try
                {
                    var progressWindow = new ProgressWindowHelper
                        {
                            Message = "Attaching tracked file..."
                        };
                    
                    // GetValueOrDefault turns an unchecked or indeterminate (null) box into false.
                    CreateTrackedAttachmentContext.IsDownloadable = DownloadableCheckBox.IsChecked.GetValueOrDefault();
                    CreateTrackedAttachmentContext.ShouldCollectNames = CollectNamesCheckBox.IsChecked.GetValueOrDefault();
                    // The continuation runs whether the task completes, faults or is cancelled, so
                    // the progress display is disposed in every case.
                    CreateTrackedAttachmentContext.ExecuteAsync()
                        .ContinueWith(finished => progressWindow.Dispose());

                    // This window closes before the progress display is shown.
                    Close();
                    progressWindow.ShowDialog();
                }
                catch (Exception ex)
                {
                    // Only errors raised while setting up and starting the task reach this
                    // handler, since the task's own outcome is not inspected.
                    Logger.Error(ex);
                    MessageBox.Show(Elvilia.Office.Properties.Resources.GenericErrorMessage,
                        "Elvilia");
                }
            }
    }
}
