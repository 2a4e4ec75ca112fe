namespace Elvilia.Office.Diagnostics.Tool.TestSuites.HealthCheck
{
    using System.Diagnostics;
    using System.Windows;

    // Note: ReSharper isn't able to resolve properties called by binding
    // ReSharper disable UnusedAutoPropertyAccessor.Global
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Gets or sets the view model.
        /// </summary>
        public MainViewModel ViewModel { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            ViewModel = new MainViewModel();
            // XAML bindings to Instruction and TestStatusList resolve against this object.
            DataContext = ViewModel;
        }

        private void BtnDiagnose_Click(object sender, RoutedEventArgs e)
        {
            // Returns at once while the tests run in the background.
            ViewModel.StartDiagnostic();
        }

        private void BtnCopy_Click(object sender, RoutedEventArgs e)
        {
            // Copies all runs so far, because the log is never cleared.
            Clipboard.SetText(ViewModel.GetTestLog());
        }

        private void BtnEmail_Click(object sender, RoutedEventArgs e)
        {
            // The shell opens the default mail client for a mailto URI.
            Process.Start("mailto:your_IT_administrator@example.com");
        }

        private void BtnContact_OnClick(object sender, RoutedEventArgs e)
        {
            Process.Start("http://help.elvilia.example");
        }
    }
}
