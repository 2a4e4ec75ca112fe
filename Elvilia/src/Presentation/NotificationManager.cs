using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Elvilia.Data.Models;

namespace Elvilia.Presentation
{
  /// <summary>
  /// Shows event notifications (opens, clicks, …) as small toasts in the bottom-right corner of
  /// the screen, stacked upwards. A toast closes when clicked or after a few seconds. Call on the
  /// UI thread.
  /// </summary>
  public static class NotificationManager
  {
    private const double ToastWidth = 320;
    private const double Margin = 8;
    private static readonly TimeSpan ShowFor = TimeSpan.FromSeconds(8);

    // The event type of a notification mapped to the symbol shown beside it.
    private static readonly Dictionary<string, string> Icons = new Dictionary<string, string>
    {
      { "open", "\u2709" },
      { "click", "\u279A" },
      { "file", "\u2398" },
      { "view", "\u25C9" },
      { "reply", "\u21A9" }
    };

    private static readonly List<Window> OpenToasts = new List<Window>();

    public static void Show(EventNotification notification)
    {
      var toast = new Window
      {
        Width = ToastWidth,
        SizeToContent = SizeToContent.Height,
        WindowStyle = WindowStyle.None,
        ResizeMode = ResizeMode.NoResize,
        Topmost = true,
        ShowInTaskbar = false,
        ShowActivated = false,
        Background = Brushes.White,
        BorderBrush = Brushes.LightGray,
        BorderThickness = new Thickness(1),
        Content = CreateContent(notification)
      };

      toast.MouseLeftButtonUp += (s, e) => toast.Close();
      var timer = new DispatcherTimer { Interval = ShowFor };
      timer.Tick += (s, e) => toast.Close();
      toast.Closed += (s, e) =>
      {
        timer.Stop();
        OpenToasts.Remove(toast);
      };
      // The height is known once the content is measured, so the toast is placed when loaded.
      toast.Loaded += (s, e) => Place(toast);

      // Off screen until placed, so it does not flash in the default position.
      toast.Left = -10000;
      toast.Top = -10000;
      toast.Show();
      OpenToasts.Add(toast);
      timer.Start();
    }

    private static void Place(Window toast)
    {
      var workArea = SystemParameters.WorkArea;
      var top = OpenToasts.Where(t => t != toast && t.IsLoaded)
                          .Select(t => t.Top)
                          .DefaultIfEmpty(workArea.Bottom)
                          .Min();
      toast.Left = workArea.Right - toast.ActualWidth - Margin;
      toast.Top = top - toast.ActualHeight - Margin;
    }

    private static UIElement CreateContent(EventNotification notification)
    {
      string icon;
      if (notification.Icon == null || !Icons.TryGetValue(notification.Icon, out icon))
        icon = "\u2022";

      var grid = new Grid { Margin = new Thickness(10) };
      grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
      grid.ColumnDefinitions.Add(new ColumnDefinition());

      var iconBlock = new TextBlock
      {
        Text = icon,
        FontSize = 22,
        Foreground = Brushes.SteelBlue,
        Margin = new Thickness(0, 0, 10, 0),
        VerticalAlignment = VerticalAlignment.Top
      };
      grid.Children.Add(iconBlock);

      var lines = new StackPanel();
      Grid.SetColumn(lines, 1);
      // Headline is FirstLine, plus SecondLine (e.g. the clicked link) on a line of its own.
      AddLine(lines, notification.Headline, FontWeights.SemiBold, Brushes.Black);
      AddLine(lines, notification.Subject, FontWeights.Normal, Brushes.Black);
      AddLine(lines, notification.Location, FontWeights.Normal, Brushes.Gray);
      grid.Children.Add(lines);

      return grid;
    }

    private static void AddLine(Panel panel, string text, FontWeight weight, Brush foreground)
    {
      if (string.IsNullOrEmpty(text))
        return;
      panel.Children.Add(new TextBlock
      {
        Text = text,
        FontWeight = weight,
        Foreground = foreground,
        TextWrapping = TextWrapping.Wrap,
        TextTrimming = TextTrimming.CharacterEllipsis,
        MaxHeight = 60
      });
    }
  }
}
