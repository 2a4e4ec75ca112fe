using System;
using System.Web;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using System.Windows.Interop;
using Newtonsoft.Json;
using Elvilia.Config;
using Elvilia.Data.Models;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Presentation.Chromium;
using Xilium.CefGlue;

namespace Elvilia.Presentation
{
  /// <summary>
  /// The availability picker: the user chooses free times from the calendar page, which hands
  /// them over by requesting https://insertavailability/?times={json array of appointments}. The
  /// window closes once they are handed on.
  /// </summary>
  public class InsertAvailabilityWindow : ChromiumWindow
  {
    public const string InsertAvailabilityDomain = "insertavailability";

    private readonly ChromiumBrowserImpl _browser;

    public InsertAvailabilityWindow()
    {
      Title = "Elvilia - Insert Availability";
      Width = 900;
      Height = 640;
      ShowInTaskbar = false;
      _browser = new ChromiumBrowserImpl { Dock = DockStyle.Fill, AttemptReconnectionAction = Safe.Wrap(LoadPage) };
      Content = new WindowsFormsHost { Child = _browser };
    }

    /// <summary>
    /// Raised on the window's thread with the times the user chose.
    /// </summary>
    public event EventHandler<AvailabilityInsertEventArgs> AvailabilityInsert;

    /// <summary>
    /// Loads the page and shows the window over the Outlook window given, as a dialog.
    /// </summary>
    public bool? ShowDialog(IntPtr owner)
    {
      CefRuntime.RegisterSchemeHandlerFactory("https", InsertAvailabilityDomain,
        new NativeCallbackSchemeHandlerFactory(url => Safe.BeginInvoke(Dispatcher, () => OnInsertAvailability(url))));

      new WindowInteropHelper(this).Owner = owner;
      WindowStartupLocation = owner == IntPtr.Zero ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
      LoadPage();
      return ShowDialog();
    }

    private void LoadPage()
    {
      _browser.Navigate(UrlConfig.InsertAvailabilityUrl, null, SettingsManager.Instance.AuthorizationHeader);
    }

    private void OnInsertAvailability(string url)
    {
      var query = HttpUtility.ParseQueryString(new Uri(url).Query);
      var times = JsonConvert.DeserializeObject<AppointmentModel[]>(query.Get("times"));
      Logger.Info("{0} available times picked", times.Length);

      var handler = AvailabilityInsert;
      if (handler != null)
        handler(this, new AvailabilityInsertEventArgs { AvailableTimes = times });
      Close();
    }
  }

  public class AvailabilityInsertEventArgs : EventArgs
  {
    public AppointmentModel[] AvailableTimes { get; set; }
  }
}
