/*
 * Disposable progress dialog: callers set Title and a numeric Value, rebuild the message from WPF
 * Inline runs, and open it with BeginShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Threading;

namespace Elvilia.Office.Presentation
{
    public interface IProgressWindow:IDisposable
    {
        string Title { get; set; }
        /// <summary>
        /// WPF windows have thread affinity, so this Dispatcher is how updates reach the window
        /// from other threads.
        /// </summary>
        Dispatcher Dispatcher { get; set; }
        void ClearMessageInlines();
        void AddMessageInline(Inline item);
        double Value { get; set; }
        void DisableTitleBarControls();
        void BeginShowDialog();
    }
}
