/*
 * Hosts a browser control that shows installer status pages: installing, installation error or
 * installed, each picked by a query string on one page. The window stays hidden until a navigation
 * completes, and then the Navigated handler shows it, so it appears only once a page has loaded.
 */
using System.Windows;

namespace meltebex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private const string Source = "https://outlook-install.vendor.example/install_2.0.html";

        public MainWindow()
        {
            InitializeComponent();

            Browser.Navigated += (sender, args) =>
            {
                if (this.Visibility != Visibility.Visible)
                {
                    Show();
                }
            };
        }

        public void ShowInstalling()
        {
            Browser.Navigate(Source);
        }

        public void ShowNotInstalled()
        {
            Browser.Navigate("https://outlook-install.vendor.example/install_2.0.html?error=installation");
        }

        public void ShowInstalled()
        {
            Browser.Navigate("https://outlook-install.vendor.example/install_2.0.html?installed=true");
        }
    }
}
