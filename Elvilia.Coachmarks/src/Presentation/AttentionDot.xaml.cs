/*
 * Puts a small ownerless-looking overlay window over one control inside another application's
 * window and keeps it there. AttachToControl finds the control through UI Automation on the
 * calling thread, then on the given dispatcher places the dot, makes the target window its owner,
 * hooks location changes of that window and shows the dot. Each time the hook fires, the control's
 * bounds are read again and GetAttentionDotPosition recomputes the corner, so the dot follows the
 * control as it moves. OnClosing releases the hook held in _windowHook.
 */
using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using NLog;
using TestStack.White.UIItems;
using TestStack.White.UIItems.Finders;
using TestStack.White.UIItems.WindowItems;
using Elvilia.Helpers;
using Point = System.Windows.Point;

namespace Elvilia.Coachmarks.Presentation
{
    /// <summary>
    /// Interaction logic for AttentionDot.xaml
    /// </summary>
    public partial class AttentionDot
    {
        /// <summary>
        /// Which corner, the middle of the top edge, or the centre of the target control's bounds the
        /// dot is placed in, always inside those bounds.
        /// </summary>
        public enum Alignment
        {
            TopLeft,
            TopMiddle,
            TopRight,
            BottomLeft,
            BottomRight,
            Center
        }

        /// <summary>
        /// Created on first use and then shared by every instance, so constructing a dot never
        /// touches NLog until something is logged.
        /// </summary>
        private static Logger _logger;
        private static Logger Logger { get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); } }

        /// <summary>
        /// Handle returned by SetWinEventHook in AttachToControl; it stays IntPtr.Zero until a dot
        /// has been attached, which is how OnClosing knows whether there is a hook to release.
        /// </summary>
        private IntPtr _windowHook;

        public AttentionDot()
        {
            InitializeComponent();

            // The dot is shown over another application, so showing it must not take focus away
            // from that application's window.
            ShowActivated = false;
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            try
            {
                // The native handle exists only once the window source is initialized, which is
                // why this is done here and not in the constructor; any failure is logged and the
                // dot is still usable.
                var windowHandle = new WindowInteropHelper(this).Handle;
                Win32Helper.SetWindowTransparent(windowHandle);
            }
            catch(Exception ex)
            {
                Logger.Error("Error initializing attention dot", ex);
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (_windowHook != IntPtr.Zero)
            {
                // Stops the location callbacks before the window goes away, so they no longer move
                // a closed window.
                Win32Helper.UnhookWindowsEvent(_windowHook);
            }

            base.OnClosing(e);
        }

        public void AttachToControl(Dispatcher dispatcher, IntPtr windowHandle, SearchCriteria searchCriteria, Alignment alignment = Alignment.TopRight)
        {
            try
            {
                var window = new Win32WindowFactory().GetWindow(windowHandle);

                // Returns null when nothing in the target window matches, in which case the method
                // logs and leaves the dot hidden.
                var control = window.Get(searchCriteria);
                if (control == null)
                {
                    Logger.Warn("Could not find the control to attach attention dot, given searchCriteria: {0}", searchCriteria);
                    return;
                }

                // Finding the control happens on the calling thread, but setting Top and Left,
                // setting the owner and calling Show touch the WPF window, so that part is handed
                // to Safe.Invoke with the dispatcher passed in.
                Safe.Invoke(dispatcher, () =>
                                            {
                                                var position = GetAttentionDotPosition(control.Bounds, alignment);

                                                Top = position.Y;
                                                Left = position.X;

                                                // Making the target window the owner keeps the dot
                                                // above it and tied to it without the dot taking
                                                // activation.
                                                new WindowInteropHelper(this) {Owner = windowHandle};

                                                // The callback reassigns the captured position and
                                                // re-reads control.Bounds on every location change
                                                // of the target window, so the dot keeps its
                                                // alignment when that window is moved or resized.
                                                _windowHook = Win32Helper.SetWinEventHook(
                                                    windowHandle,
                                                    Win32Helper.WinEvent.EVENT_OBJECT_LOCATIONCHANGE,
                                                    hwnd =>
                                                        {
                                                            position = GetAttentionDotPosition(control.Bounds, alignment);
                                                            Top = position.Y;
                                                            Left = position.X;
                                                        });

                                                Show();
                                            });
            }
            catch (Exception ex)
            {
                Logger.Error("Error while attaching attention dot to control", ex);
            }
        }

        private Point GetAttentionDotPosition(Rect bounds, Alignment alignment)
        {
            double top, left;
            // Each case turns the control's screen bounds into the dot's top-left corner,
            // subtracting the dot's own Width or Height where it must sit against the right or
            // bottom edge; for bounds Left 100, Right 200, Top 50 and a 16-wide dot, TopRight
            // gives left 184, top 50.
            switch (alignment)
            {
                case Alignment.TopLeft:
                    top = bounds.Top;
                    left = bounds.Left;
                    break;
                case Alignment.TopMiddle:
                    top = bounds.Top;
                    // Centres the dot horizontally: with Left 100, Right 200 and Width 16, left is
                    // (100 + 200 - 16) / 2 = 142.
                    left = (bounds.Left + bounds.Right - Width) / 2d;
                    break;
                case Alignment.TopRight:
                    top = bounds.Top;
                    left = bounds.Right - Width;
                    break;
                case Alignment.BottomLeft:
                    top = bounds.Bottom - Width;
                    left = bounds.Left;
                    break;
                case Alignment.BottomRight:
                    top = bounds.Bottom - Height;
                    left = bounds.Right - Width;
                    break;
                case Alignment.Center:
                    // With Top 50, Bottom 90 and Height 16, top is (50 + 90 - 16) / 2 = 62, so the
                    // dot sits in the vertical middle.
                    top = (bounds.Top + bounds.Bottom - Height) / 2d;
                    left = (bounds.Left + bounds.Right - Width) / 2d;
                    break;
                default:
                    // Reached only for a value outside the enum, for example one cast from an int.
                    throw new NotSupportedException("Unsupported alignment: " + alignment);
            }

            return new Point(left, top);
        }
    }
}
