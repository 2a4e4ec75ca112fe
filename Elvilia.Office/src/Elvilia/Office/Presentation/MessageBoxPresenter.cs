using System.Windows;

namespace Elvilia.Office.Presentation
{
    /// <summary>
    /// Shows a message to the user in a message box captioned "Elvilia". Contexts hold one as a
    /// property so a different presenter can stand in where no window may open.
    /// </summary>
    public class MessageBoxPresenter
    {
        public virtual void Show(string message)
        {
            MessageBox.Show(message, "Elvilia");
        }
    }
}
