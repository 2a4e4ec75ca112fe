/*
 * Builds the preferences window and then calls SetUIAutomationData on the BccToCrm and
 * CrmEmailAddress controls.
 */
using System.Diagnostics.CodeAnalysis;

namespace Elvilia.Office.Presentation.Preferences
{
    /// <summary>
    /// Interaction logic for PreferencesWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class PreferencesWindow
    {
        public PreferencesWindow()
        {
            InitializeComponent();
            BccToCrm.SetUIAutomationData();
            CrmEmailAddress.SetUIAutomationData();
        } 
    }
}
