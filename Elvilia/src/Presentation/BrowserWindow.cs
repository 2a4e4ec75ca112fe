/*
 * Hosts a ChromiumBrowserImpl in a WPF window through a WindowsFormsHost, and each public member
 * forwards to it, so navigation, scripts, readiness and the load event all come from the inner
 * control.
 */
using System;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using Elvilia.Presentation.Chromium;

namespace Elvilia.Presentation
{
  /// <summary>
  /// A plain window showing one web page, e.g. the plan upgrade or mail merge pages.
  /// </summary>
  public class BrowserWindow : ChromiumWindow, IBrowserWindow
  {
    private readonly ChromiumBrowserImpl _browser;

    public BrowserWindow()
    {
      Width = 1024;
      Height = 768;
      WindowStartupLocation = WindowStartupLocation.CenterScreen;
      _browser = new ChromiumBrowserImpl { Dock = DockStyle.Fill };
      Content = new WindowsFormsHost { Child = _browser };
    }

    public event EventHandler DocumentLoaded
    {
      // Handlers attach to the inner browser, so their sender is the ChromiumBrowserImpl, not this
      // window, and they run via ChromiumController.Post.
      add { _browser.DocumentLoaded += value; }
      remove { _browser.DocumentLoaded -= value; }
    }

    public bool IsReady
    {
      get { return _browser.IsReady; }
    }

    /// <summary>
    /// Calls made before the inner browser exists are queued and run in order once it is created.
    /// </summary>
    public void Navigate(string url)
    {
      _browser.Navigate(url);
    }

    public void Navigate(string url, byte[] postBytes, NameValueCollection headers = null)
    {
      _browser.Navigate(url, postBytes, headers);
    }

    public void Execute(string hook, params object[] args)
    {
      _browser.Execute(hook, args);
    }

    public void Evaluate(string block)
    {
      _browser.Evaluate(block);
    }
  }
}
