/*
 * A user control that shows a labelled text preference. It exposes Value and Label as dependency
 * properties so XAML can bind to them. The CLR setters also raise PropertyChanged, but a binding
 * that writes the dependency property directly skips that event. SetUIAutomationData gives the
 * inner TextBox a name derived from the control's own name, so automation can locate it.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Elvilia.Office.Presentation.Preferences
{
    /// <summary>
    /// Interaction logic for PreferenceString.xaml
    /// </summary>
    public partial class PreferenceString : UserControl, INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(string), typeof(PreferenceString));
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(PreferenceString));

        public PreferenceString()
        {
            InitializeComponent();
        }

        public string Value
        {
            get { return (string)GetValue(ValueProperty);}
            set { SetValue(ValueProperty, value); OnPropertyChanged("Value"); }
        }
        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set { SetValue(LabelProperty, value); OnPropertyChanged("Label"); }
        }

        public void SetUIAutomationData()
        {
            // Name must already be set. For example, a control named "Email" yields
            // "EmailTextBox".
            TextBox.Name = Name + "TextBox";
            // The name is registered in the current name scope, so a second call with the same
            // name throws ArgumentException.
            RegisterName(TextBox.Name, TextBox);
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string property)
        {
            // Copying the delegate locally keeps a handler that unsubscribes between the null
            // check and the call from causing a null invocation.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(property));
        }
    }
}
