using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using System.Web;
using Newtonsoft.Json;
using Elvilia.Config;
using Elvilia.Data.Models.Templates;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Presentation.Chromium;
using Xilium.CefGlue;

namespace Elvilia.Presentation
{
  /// <summary>
  /// The template library, picked from by the user. The page is loaded ahead, hidden, and the
  /// window is kept between uses: closing it hides it, and only ForceClose ends it. The page
  /// hands the chosen template over by requesting https://inserttemplate/?template={json}&amp;view={name}.
  /// </summary>
  public class TemplatesWindow : ChromiumWindow
  {
    public const string InsertTemplateDomain = "inserttemplate";

    private readonly ChromiumBrowserImpl _browser;
    private bool _forceClose;

    public TemplatesWindow()
    {
      Title = "Elvilia Templates";
      Width = 900;
      Height = 640;
      ShowInTaskbar = false;
      _browser = new ChromiumBrowserImpl { Dock = DockStyle.Fill, AttemptReconnectionAction = Safe.Wrap(LoadPage) };
      Content = new WindowsFormsHost { Child = _browser };
      Closing += OnClosing;
    }

    /// <summary>
    /// Raised on the window's thread when the user picks a template.
    /// </summary>
    public event EventHandler<TemplateInsertEventArgs> TemplateInsert;

    /// <summary>
    /// Creates the window and loads the page without showing it: shown once off screen and
    /// hidden again, so that its browser exists and the page is ready when it is asked for.
    /// </summary>
    public void InstantiateHidden()
    {
      CefRuntime.RegisterSchemeHandlerFactory("https", InsertTemplateDomain,
        new NativeCallbackSchemeHandlerFactory(url => Safe.BeginInvoke(Dispatcher, () => OnInsertTemplate(url))));

      WindowStartupLocation = WindowStartupLocation.Manual;
      Left = -32000;
      Top = -32000;
      ShowActivated = false;
      Show();
      Hide();

      LoadPage();
    }

    /// <summary>
    /// Shows the window over the Outlook window given, as a dialog.
    /// </summary>
    public bool? ShowDialog(bool activate, IntPtr owner)
    {
      new WindowInteropHelper(this).Owner = owner;
      ShowActivated = activate;
      Left = (SystemParameters.WorkArea.Width - Width) / 2;
      Top = (SystemParameters.WorkArea.Height - Height) / 2;
      return ShowDialog();
    }

    /// <summary>
    /// Closes the window for good (a plain close only hides it).
    /// </summary>
    public void ForceClose()
    {
      _forceClose = true;
      Close();
    }

    private void LoadPage()
    {
      _browser.Navigate(UrlConfig.TemplatesUrl, null, SettingsManager.Instance.AuthorizationHeader);
    }

    private void OnClosing(object sender, CancelEventArgs e)
    {
      if (_forceClose)
        return;

      e.Cancel = true;
      Hide();
    }

    private void OnInsertTemplate(string url)
    {
      var query = HttpUtility.ParseQueryString(new Uri(url).Query);
      var template = JsonConvert.DeserializeObject<Template>(query.Get("template"));
      Logger.Info("Template {0} picked", template.Id);

      Hide();
      var handler = TemplateInsert;
      if (handler != null)
        handler(this, new TemplateInsertEventArgs { Template = template, View = query.Get("view") });
    }
  }

  public class TemplateInsertEventArgs : EventArgs
  {
    public Template Template { get; set; }

    /// <summary>
    /// The library view it was picked in (e.g. "recent", "team"), for the analytics event.
    /// </summary>
    public string View { get; set; }
  }
}
