// Stand-in for the Xceed WPF Toolkit (not served by NuGet here): the drop-down button the
// calendar-sync page uses, under the toolkit's XAML namespace. WPF does not run here; this lets
// the page compile and keeps the button's state.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A button (its Content) that opens DropDownContent below it. Setting IsOpen to false closes
    /// the drop-down and raises Closed.
    /// </summary>
    public class DropDownButton : ContentControl
    {
        public static readonly DependencyProperty DropDownContentProperty = DependencyProperty.Register(
            nameof(DropDownContent), typeof(object), typeof(DropDownButton), new PropertyMetadata(null));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DropDownButton), new PropertyMetadata(false, OnIsOpenChanged));

        public static readonly RoutedEvent ClosedEvent = EventManager.RegisterRoutedEvent(
            nameof(Closed), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        public object DropDownContent
        {
            get { return GetValue(DropDownContentProperty); }
            set { SetValue(DropDownContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public event RoutedEventHandler Closed
        {
            add { AddHandler(ClosedEvent, value); }
            remove { RemoveHandler(ClosedEvent, value); }
        }

        private static void OnIsOpenChanged(DependencyObject button, DependencyPropertyChangedEventArgs e)
        {
            if (!(bool)e.NewValue)
                ((DropDownButton)button).RaiseEvent(new RoutedEventArgs(ClosedEvent, button));
        }
    }
}
