/*
 * Shows progress in a dialog whose message text and progress bar are set through properties. Its
 * Cancel button raises the Cancelled event for the owner to handle. When CloseButtonHidden is set
 * before the window loads, OnLoaded removes the system-menu style from the native window through
 * user32 calls, which takes away the title-bar close button. Invoke and Invoke<T> let code on
 * other threads act on the window: they run the delegate directly on the owning thread and
 * otherwise pass it to Safe.Invoke along with the window's Dispatcher.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Windows;
using Elvilia.Extensions;
using Elvilia.Helpers;
using NLog;

namespace Elvilia.Office.Presentation
{
    /// <summary>
    /// Interaction logic for ProgressWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class ProgressWindow
    {
        #region Import(s)

        [DllImport("user32.dll", SetLastError = true)]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        #endregion

        #region Constructor(s)

        public ProgressWindow()
        {
            InitializeComponent();

            CancelButton.Click += OnCancelButtonClick;
            // Loaded fires after the native window handle exists, so the style change in OnLoaded
            // has a real window to work on.
            Loaded += OnLoaded;
        }

        #endregion

        #region Event Handler(s)

        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                // Hide the close button if we want to disable it.
                if (CloseButtonHidden)
                {
                    var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
                    // The current style is read, only the WS_SYSMENU bit is cleared, and the
                    // result is written back, so every other style bit is kept. CloseButtonHidden
                    // is read only here, so setting it after load has no effect.
                    SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_SYSMENU);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error in OnLoaded", ex);
            }
        }

        private void OnCancelButtonClick(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                // Nothing is raised when no handler is attached, and an exception from a handler
                // is logged instead of leaving the click handler.
                if (Cancelled != null)
                    Cancelled(this, routedEventArgs);
            }
            catch (Exception ex)
            {
                Logger.Error("Error in OnCancelButtonClick", ex);
            }
        }

        #endregion

        #region Event(s)

        public event EventHandler Cancelled;

        #endregion

        #region Properties

        public string Message
        {
            get { return MessageTextBlock.Text; }
            set
            {
                MessageTextBlock.Text = value;
            }
        }

        /// <summary>
        /// Gives direct access to the text block's inlines for formatted content; setting Message
        /// replaces them.
        /// </summary>
        public System.Windows.Documents.InlineCollection MessageInlines
        {
            get { return MessageTextBlock.Inlines; }
        }

        public double Value
        {
            get { return ProgressBar.Value; }
            set
            {
                // Assigning any value switches the bar out of indeterminate mode, and this setter
                // never switches it back.
                ProgressBar.Value = value;
                ProgressBar.IsIndeterminate = false;
            }
        }

        public bool CloseButtonHidden { get; set; }

        #endregion

        #region Method(s)

        public void Invoke(Action action)
        {
            action.ThrowArgumentNullIfNull("action");

            // CheckAccess is false on any thread other than the window's own, and only then is the
            // work routed through the Dispatcher.
            if (!CheckAccess())
            {
                Safe.Invoke(Dispatcher, action);
            }
            else
            {
                action();
            }
        }

        public T Invoke<T>(Func<T> function)
        {
            function.ThrowArgumentNullIfNull("function");

            // The generic form follows the same thread rule and returns the function's result to
            // the caller.
            return !CheckAccess() ?
                Safe.Invoke(Dispatcher, function) :
                function();
        }

        #endregion

        #region Non-Public Members

        #region Constants

        const int GWL_STYLE = (-16); //get hwnd style
        const int WS_SYSMENU = 524288; //hex 00080000 
        #endregion

        #region Field(s)

        static Logger _logger;

        #endregion


        #region Properties

        static Logger Logger
        {
            [SuppressMessage("Microsoft.Security", "CA2122:DoNotIndirectlyExposeMethodsWithLinkDemands")]
            get
            {
                // The logger is created lazily and shared by all instances.
                return _logger ?? (_logger = LogManager.GetCurrentClassLogger());
            }
        }
        #endregion

        #endregion
    }
}
