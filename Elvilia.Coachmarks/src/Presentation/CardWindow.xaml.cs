/*
 * Window that shows whatever UserControl it is given inside its CardContent host.
 */
using System.Windows.Controls;

namespace Elvilia.Coachmarks.Presentation
{
    /// <summary>
    /// Interaction logic for CardWindow.xaml
    /// </summary>
    public partial class CardWindow
    {
        public CardWindow(UserControl content)
        {
            InitializeComponent();

            CardContent.Content = content;
        }
    }
}
