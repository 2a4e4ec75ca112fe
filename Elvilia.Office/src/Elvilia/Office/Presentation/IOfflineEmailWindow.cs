/*
 * Modal dialog abstraction: ShowDialog returns the WPF nullable result, and the two flags carry
 * the user's choices back once it closes.
 */
using System.Windows;

namespace Elvilia.Office.Presentation
{
    public interface IOfflineEmailWindow
    {
        bool ShouldNotWarnAgain { get; }
        bool ShouldSendAnyway { get; }
        bool? ShowDialog();
        Window Owner { get; set; }
    }
}
