/*
 * Collects a link's display text, URL, title and new-window flag, then hands them to the
 * CreateTrackedLinkContext supplied by the caller and runs its Execute. Saving goes through the
 * ApplicationCommands.Save routed command. Save_CanExecute enables it only when both required
 * fields are filled and their text boxes report no validation error, and Save_Execute copies the
 * values into the context. OnWindowKeyUp turns a released Return key into the same command.
 * Exceptions from these handlers are logged, not rethrown.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using NLog;
using Elvilia.Office.Contexts;

namespace Elvilia.Office.Presentation
{
    /// <summary>
    /// Interaction logic for TrackedLinkWindow.xaml
    /// </summary>
    [ExcludeFromCodeCoverage]
    public partial class TrackedLinkWindow
    {
        #region Constructor(s)

        public TrackedLinkWindow(CreateTrackedLinkContext context)
        {
            _createTrackedLinkContext = context;
            InitializeComponent();
        }

        #endregion

        #region Event Handler(s)

        private void OnWindowKeyUp(object sender, KeyEventArgs e)
        {
            try
            {
                // CanExecute is checked first, so Return does nothing while the fields are empty
                // or invalid; the handler acts on key release, not key press.
                if (ApplicationCommands.Save.CanExecute(null, this) && e.Key == Key.Return)
                    ApplicationCommands.Save.Execute(null, this);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }
        }

        private void Save_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            try
            {
                // If this check throws, CanExecute keeps its default of false, so Save stays
                // disabled.
                e.CanExecute = !string.IsNullOrEmpty(TextToDisplay) &&
                    !string.IsNullOrEmpty(Url) &&
                    !Validation.GetHasError(TextToDisplayTextBox) &&
                    !Validation.GetHasError(UrlTextBox);
            }
            catch (Exception ex)
            {
                Logger.Warn(ex);
            }
        }

        private void Save_Execute(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                InsertTrackedLink();
            }
            catch (Exception ex)
            {
                Logger.Error(ex);
            }
        }

        #endregion

        #region Properties

        public string Url { get; set; }
        public string TextToDisplay { get; set; }
        /// <summary>
        /// LinkTitle and NewWindow are not part of the CanExecute check, so they may be left empty
        /// or false.
        /// </summary>
        public string LinkTitle { get; set; }
        public bool NewWindow { get; set; }

        #endregion

        #region Method(s)

        void InsertTrackedLink()
        {
            _createTrackedLinkContext.DisplayText = TextToDisplay;
            _createTrackedLinkContext.Url = Url;
            _createTrackedLinkContext.Title = LinkTitle;
            _createTrackedLinkContext.ShouldOpenInNewWindow = NewWindow;
            // Close runs only after Execute returns; if Execute throws, Save_Execute logs the
            // error and the window stays open with the entered values.
            _createTrackedLinkContext.Execute();
            Close();
        }

        #endregion

        #region Non-Public Members

        #region Field(s)

        readonly CreateTrackedLinkContext _createTrackedLinkContext;
        static Logger _logger;

        #endregion

        #region Properties

        static Logger Logger
        {
            get
            {
                return _logger ?? (_logger = LogManager.GetCurrentClassLogger());
            }
        }

        #endregion

        #endregion
    }
}
