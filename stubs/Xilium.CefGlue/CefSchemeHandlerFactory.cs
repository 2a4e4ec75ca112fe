// Stand-in for Xilium.CefGlue, the Chromium renderer binding, which cannot be had here: requests
// are offered to the registered factory, and whatever handler it returns serves nothing.

namespace Xilium.CefGlue
{
    /// <summary>
    /// Serves the content of one request; null from a factory lets the request go on as usual.
    /// </summary>
    public abstract class CefResourceHandler
    {
    }

    public abstract class CefSchemeHandlerFactory
    {
        protected abstract CefResourceHandler Create(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request);

        internal CefResourceHandler CreateHandler(CefBrowser browser, CefFrame frame, string schemeName, CefRequest request)
        {
            return Create(browser, frame, schemeName, request);
        }
    }
}
