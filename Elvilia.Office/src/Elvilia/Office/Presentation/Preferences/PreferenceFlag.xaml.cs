/*
 * Wraps a labelled check box as a reusable preference control. Value and Label are WPF dependency
 * properties so XAML can bind them, and their CLR setters also raise PropertyChanged.
 * SetUIAutomationData gives the inner check box a name built from the control's own Name.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;

namespace Elvilia.Office.Presentation.Preferences
{
    /// <summary>
    /// Interaction logic for PreferenceFlag.xaml
    /// </summary>
    public partial class PreferenceFlag : INotifyPropertyChanged
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof (bool), typeof (PreferenceFlag));

        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
            "Label", typeof (string), typeof(PreferenceFlag));

        public PreferenceFlag()
        {
            InitializeComponent();
        }

        public bool Value
        {
            get { return (bool)GetValue(ValueProperty); }
            set
            {
                // WPF bindings write through SetValue directly and skip this setter, so
                // PropertyChanged fires only when code assigns the property.
                SetValue(ValueProperty, value);
                OnPropertyChanged("Value");
            }
        }

        public string Label
        {
            get { return (string)GetValue(LabelProperty); }
            set
            {
                SetValue(LabelProperty, value);
                OnPropertyChanged("Label");
            }
        }

        /// <summary>
        /// Call once, after Name is set, because RegisterName throws if the built name is already
        /// registered in the name scope.
        /// </summary>
        public void SetUIAutomationData()
        {
            CheckBox.Name = Name + "CheckBox";
            RegisterName(CheckBox.Name, CheckBox);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string property)
        {
            // The local copy keeps a handler removed after the null check from causing a null
            // call.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
