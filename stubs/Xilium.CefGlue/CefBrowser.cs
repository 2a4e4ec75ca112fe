// Stand-in for Xilium.CefGlue, the Chromium renderer binding, which cannot be had here: a browser
// has one main frame that loads nothing real; it records the address it was sent to and the
// scripts it was asked to run.
using System;
using System.Collections.Generic;

namespace Xilium.CefGlue
{
    public enum CefTerminationStatus
    {
        AbnormalTermination,
        ProcessWasKilled,
        ProcessCrashed
    }

    public sealed class CefBrowser
    {
        private readonly CefFrame _mainFrame;

        /// <summary>
        /// onLoad runs after each load of the main frame, on the thread that asked for it.
        /// </summary>
        internal CefBrowser(Action<CefFrame> onLoad)
        {
            _mainFrame = new CefFrame(this, onLoad);
        }

        public CefFrame GetMainFrame()
        {
            return _mainFrame;
        }
    }

    public sealed class CefFrame
    {
        private readonly object _sync = new object();
        private readonly Action<CefFrame> _onLoad;
        private readonly List<string> _executedScripts = new List<string>();
        private string _url = "about:blank";
        private CefRequest _lastRequest;

        internal CefFrame(CefBrowser browser, Action<CefFrame> onLoad)
        {
            Browser = browser;
            _onLoad = onLoad;
        }

        public CefBrowser Browser { get; private set; }

        public bool IsMain
        {
            get { return true; }
        }

        public string Url
        {
            get { lock (_sync) return _url; }
        }

        /// <summary>
        /// Stand-in record: the request of the latest load (address, method, body, headers).
        /// </summary>
        public CefRequest LastRequest
        {
            get { lock (_sync) return _lastRequest; }
        }

        /// <summary>
        /// Stand-in record: every script run in this frame, oldest first.
        /// </summary>
        public IList<string> ExecutedScripts
        {
            get { lock (_sync) return _executedScripts.ToArray(); }
        }

        public void LoadUrl(string url)
        {
            var request = CefRequest.Create();
            request.Url = url;
            LoadRequest(request);
        }

        /// <summary>
        /// The request is offered to a registered scheme handler factory, then the frame takes its
        /// address and the load is reported as finished.
        /// </summary>
        public void LoadRequest(CefRequest request)
        {
            CefRuntime.OfferToSchemeHandler(Browser, this, request);
            lock (_sync)
            {
                _url = request.Url;
                _lastRequest = request;
            }
            _onLoad(this);
        }

        public void ExecuteJavaScript(string code, string url, int line)
        {
            lock (_sync)
                _executedScripts.Add(code);
        }
    }
}
