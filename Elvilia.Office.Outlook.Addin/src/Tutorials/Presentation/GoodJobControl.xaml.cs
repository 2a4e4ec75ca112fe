using System.Diagnostics.CodeAnalysis;
using System.Windows;

namespace Elvilia.Office.Outlook.Addin.Tutorials.Presentation
{
    /// <summary>
    /// The last card of the templates tutorial, shown in a CardWindow once the test mail is sent.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class GoodJobControl
    {
        public GoodJobControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes the card window, which ends the tutorial.
        /// </summary>
        private void DismissButton_OnClick(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.Close();
            }
        }
    }
}
