/*
 * Shows an instruction tooltip under a control in another application's window and reports which
 * of its two buttons the user pressed. AttachToControl finds the control through UI Automation,
 * computes the position, then on the dispatcher captured at construction places the tooltip, sets
 * the target window as owner, hooks that window's location changes and shows it. Either button
 * closes the tooltip and then raises OnFill or OnDismiss. Win32WindowFactory builds the White
 * window wrapper both coachmark windows use for the control lookup.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using NLog;
using TestStack.White.UIItems.Finders;
using TestStack.White.UIItems.WindowItems;
using Elvilia.Helpers;

namespace Elvilia.Coachmarks.Presentation
{
    /// <summary>
    /// Interaction logic for TutorialTooltip.xaml
    /// </summary>
    public partial class TutorialTooltip
    {
        private static Logger _logger;
        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        private IntPtr _windowHook;

        public TutorialTooltip(string instruction)
        {
            InitializeComponent();

            // Captures the constructing thread's dispatcher so AttachToControl, which may run on
            // another thread, can still marshal its window work back to it.
            Dispatcher = Dispatcher.CurrentDispatcher;

            ShowActivated = false;
            ShowInTaskbar = false;

            InstructionLabel.Content = instruction;
        }

        private Dispatcher Dispatcher { get; set; }

        public event RoutedEventHandler OnFill;
        public event RoutedEventHandler OnDismiss;

        private void FillInButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing first also runs OnClosing and removes the hook, so OnFill handlers see a
                // tooltip that is already closed; errors from closing or from the handlers are
                // logged, not rethrown.
                Close();
                
                Safe.Fire(OnFill, sender, e);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        private void CloseButton_OnClick(object sender, RoutedEventArgs e)
        {
            try
            {
                Close();

                // Raised after Close in the same way as OnFill, so a dismissed tooltip is gone
                // before listeners react.
                Safe.Fire(OnDismiss, sender, e);
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_windowHook != IntPtr.Zero)
            {
                Win32Helper.UnhookWindowsEvent(_windowHook);
            }

            base.OnClosing(e);
        }

        private Point GetTooltipPosition(Rect bounds)
        {
            // For bounds Left 100 and Bottom 80 the tooltip goes to (93, 80): just below the
            // control, shifted left by the padding.
            const int padding = 7;

            // Position the arrow of the tooltip at the bottom-left corner of the target control
            double left = bounds.Left - padding;
            double top = bounds.Bottom;

            return new Point(left, top);
        }

        public void AttachToControl(IntPtr windowHandle, SearchCriteria searchCriteria)
        {
            var window = new Win32WindowFactory().GetWindow(windowHandle);

            var control = window.Get(searchCriteria);
            // Unlike AttentionDot there is no surrounding try, so exceptions from the lookup reach
            // the caller; only a missing control is logged and returns quietly.
            if (control == null)
            {
                Logger.Warn("Could not find the control to attach tooltip, given searchCriteria: {0}", searchCriteria);
                return;
            }

            // The first position is computed on the calling thread; the hook callback below
            // recomputes it from fresh bounds on each location change of the target window.
            var position = GetTooltipPosition(control.Bounds);
            Safe.Invoke(Dispatcher, () =>
                                        {
                                            Top = position.Y;
                                            Left = position.X;

                                            new WindowInteropHelper(this) {Owner = windowHandle};

                                            _windowHook = Win32Helper.SetWinEventHook(
                                                windowHandle,
                                                Win32Helper.WinEvent.EVENT_OBJECT_LOCATIONCHANGE,
                                                hwnd =>
                                                    {
                                                        position = GetTooltipPosition(control.Bounds);
                                                        Top = position.Y;
                                                        Left = position.X;
                                                    });

                                            Show();
                                        });
        }
    }
}

namespace Elvilia.Coachmarks
{
    [ExcludeFromCodeCoverage]
    public class Win32WindowFactory
    {
        /// <summary>
        /// Wraps the UI Automation element of a native handle in a White Win32Window using the
        /// desktop window factory, no caching and a null window session, so coachmarks can search
        /// any top-level window by SearchCriteria.
        /// </summary>
        public Win32Window GetWindow(IntPtr hwnd)
        {
            var element = System.Windows.Automation.AutomationElement.FromHandle(hwnd);
            return new Win32Window(element, TestStack.White.Factory.WindowFactory.Desktop, TestStack.White.Factory.InitializeOption.NoCache, new TestStack.White.Sessions.NullWindowSession());
        }
    }
}
