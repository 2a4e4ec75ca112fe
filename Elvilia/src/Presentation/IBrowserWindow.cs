/*
 * Declares a browser contract with a readiness flag, a DocumentLoaded event, script evaluation,
 * Execute with params arguments, and navigation with POST bytes and optional headers;
 * IBrowserWindow adds Show, Width and Title.
 */
using System.Collections.Specialized;

namespace Elvilia.Presentation
{
  public interface IBrowserBase
  {
    event System.EventHandler DocumentLoaded;
    bool IsReady { get; }
    void Evaluate(string block);
    void Execute(string hook, params object[] args);
    void Navigate(string url, byte[] postBytes, NameValueCollection headers = null);
  }

  public interface IBrowserWindow : IBrowserBase
  {
    void Show();
    double Width { get; set; }
    string Title { get; set; }
  }
}
