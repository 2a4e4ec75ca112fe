using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using NLog;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// The native window of an Outlook explorer or inspector, for parenting dialogs to it. Outlook
    /// windows expose their handle through IOleWindow; any other object, or a failed call, gives
    /// IntPtr.Zero, which opens the dialog without an owner.
    /// </summary>
    public class OutlookWin32Window : IWin32Window, IWin32OfficeWindow
    {
        private static Logger _logger;

        private static Logger Logger
        {
            get { return _logger ?? (_logger = LogManager.GetCurrentClassLogger()); }
        }

        [ComImport]
        [Guid("00000114-0000-0000-C000-000000000046")]
        [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        private interface IOleWindow
        {
            void GetWindow(out IntPtr phwnd);
            void ContextSensitiveHelp([MarshalAs(UnmanagedType.Bool)] bool fEnterMode);
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool IsWindowVisible(IntPtr hWnd);

        /// <summary>
        /// The handle is read once, here; the window object is not kept.
        /// </summary>
        public OutlookWin32Window(object outlookWindow)
        {
            var oleWindow = outlookWindow as IOleWindow;
            if (oleWindow == null)
                return;

            try
            {
                IntPtr handle;
                oleWindow.GetWindow(out handle);
                Handle = handle;
            }
            catch (Exception e)
            {
                Logger.Warn("Could not get the window handle of the Outlook window", e);
            }
        }

        public IntPtr Handle { get; private set; }

        public bool IsVisible()
        {
            return Handle != IntPtr.Zero && IsWindowVisible(Handle);
        }
    }
}
