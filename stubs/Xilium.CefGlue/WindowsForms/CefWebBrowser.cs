// Stand-in for Xilium.CefGlue.WindowsForms, the Chromium browser control, which cannot be had
// here: it renders nothing; each load records the address and raises AddressChanged and LoadEnd
// on the thread that asked for it.
using System;
using System.Windows.Forms;

namespace Xilium.CefGlue.WindowsForms
{
    public class CefWebBrowser : Control
    {
        /// <summary>
        /// The browser behind the control; null until the control's window exists.
        /// </summary>
        public CefBrowser Browser { get; private set; }

        /// <summary>
        /// The address loaded as soon as the browser is created.
        /// </summary>
        public string StartUrl { get; set; }

        public event EventHandler BrowserCreated;
        public event EventHandler<AddressChangedEventArgs> AddressChanged;
        public event EventHandler<LoadEndEventArgs> LoadEnd;
        public event EventHandler<RenderProcessTerminatedEventArgs> RenderProcessTerminated;

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            if (Browser != null)
                return;
            if (!CefRuntime.IsInitialized)
                throw new InvalidOperationException("CefRuntime is not initialized.");

            Browser = new CefBrowser(OnFrameLoaded);
            OnBrowserCreated(EventArgs.Empty);
            if (!string.IsNullOrEmpty(StartUrl))
                Browser.GetMainFrame().LoadUrl(StartUrl);
        }

        /// <summary>
        /// Stand-in hook: raises RenderProcessTerminated as the control does when its renderer dies.
        /// </summary>
        public void TerminateRenderProcess(CefTerminationStatus status)
        {
            OnRenderProcessTerminated(new RenderProcessTerminatedEventArgs(status));
        }

        protected virtual void OnBrowserCreated(EventArgs e)
        {
            var handler = BrowserCreated;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnAddressChanged(AddressChangedEventArgs e)
        {
            var handler = AddressChanged;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnLoadEnd(LoadEndEventArgs e)
        {
            var handler = LoadEnd;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnRenderProcessTerminated(RenderProcessTerminatedEventArgs e)
        {
            var handler = RenderProcessTerminated;
            if (handler != null) handler(this, e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Browser = null;
            base.Dispose(disposing);
        }

        private void OnFrameLoaded(CefFrame frame)
        {
            OnAddressChanged(new AddressChangedEventArgs(frame, frame.Url));
            OnLoadEnd(new LoadEndEventArgs(frame, 200));
        }
    }

    public sealed class AddressChangedEventArgs : EventArgs
    {
        public AddressChangedEventArgs(CefFrame frame, string address)
        {
            Frame = frame;
            Address = address;
        }

        public CefFrame Frame { get; private set; }
        public string Address { get; private set; }
    }

    public sealed class LoadEndEventArgs : EventArgs
    {
        public LoadEndEventArgs(CefFrame frame, int httpStatusCode)
        {
            Frame = frame;
            HttpStatusCode = httpStatusCode;
        }

        public CefFrame Frame { get; private set; }
        public int HttpStatusCode { get; private set; }
    }

    public sealed class RenderProcessTerminatedEventArgs : EventArgs
    {
        public RenderProcessTerminatedEventArgs(CefTerminationStatus status)
        {
            Status = status;
        }

        public CefTerminationStatus Status { get; private set; }
    }
}
