/*
 * Drives an appointment's calendar-sync panel, where the user picks a "who" (contact or lead) and
 * a "what" (account or opportunity) from search results and the choices are recorded in an event
 * map through CalendarSyncService. On Loaded it either creates an event map and stores the new id
 * on the appointment wrapper, or fetches the existing map and shows its selections. The Search
 * routed command searches the side named by its parameter. Picking a result updates the matching
 * dependency property and, once a map id exists, sends the change to the service. SearchService,
 * NetworkStatusManager and ItemWrapper are read without null checks, so they need to be set before
 * the control loads or searches.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;
using NLog;

using Elvilia.BigBrotherClient;
using Elvilia.Data.Models.CalendarSync;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Services;
using Elvilia.Net;
using Elvilia.Office.Helpers;

namespace Elvilia.Office.Presentation
{
    /// <summary>
    /// Interaction logic for CalendarSyncControl.xaml
    /// </summary>
    public partial class CalendarSyncControl
    {
        #region Logging

        /// <summary>
        /// Created on first use by the Logger getter.
        /// </summary>
        private static Logger _logger;
        private static Logger Logger
        {
            get
            {
                return _logger ?? (_logger = NLog.LogManager.GetCurrentClassLogger());
            }
        }

        #endregion

        #region Public Properties

        public SalesforceObjectsService SearchService { get; set; }
        public CalendarSyncService CalendarSyncService { get; set; }

        public NetworkStatusManager NetworkStatusManager { get; set; }

        public Wrappers.AppointmentItemWrapper ItemWrapper { get; set; }

        #endregion

        #region Private Properties

        /// <summary>
        /// The id lives on the appointment wrapper, not in the control. OnLoaded and
        /// CanExecuteSearch treat null as "no event map yet".
        /// </summary>
        private string EventMapId
        {
            get { return ItemWrapper.CalendarSyncEventMapId; }
            set { ItemWrapper.CalendarSyncEventMapId = value; }
        }

        #endregion

        #region Search Commands

        /// <summary>
        /// A parameter of "Who" targets the who-side controls; any other value targets the what
        /// side.
        /// </summary>
        public static readonly RoutedCommand Search = new RoutedCommand(
                "Search",
                typeof(CalendarSyncControl));

        #endregion

        #region DependencyProperties

        public static readonly System.Windows.DependencyProperty MessageProperty =
                System.Windows.DependencyProperty.Register(
                        "Message",
                        typeof(string),
                        typeof(CalendarSyncControl));

        public string Message
        {
            get { return (string)GetValue(MessageProperty); }
            set { SetValue(MessageProperty, value); }
        }

        public static readonly System.Windows.DependencyProperty SelectedWhoProperty =
                System.Windows.DependencyProperty.Register(
                        "SelectedWho",
                        typeof(IDictionary<string, object>),
                        typeof(CalendarSyncControl));

        /// <summary>
        /// WPF bindings call SetValue directly and skip this setter, so the button updates below
        /// only happen when code assigns through the property.
        /// </summary>
        public IDictionary<string, object> SelectedWho
        {
            get { return (IDictionary<string, object>)GetValue(SelectedWhoProperty); }
            set
            {
                SetValue(SelectedWhoProperty, value);

                // A null who restores the prompt and re-enables the what button, which a lead may
                // have disabled.
                if (value == null)
                {
                    WhoDropDownButton.Content = "Selected Contact or Lead";
                    WhatDropDownButton.IsEnabled = true;
                }
                else
                {
                    WhoDropDownButton.Content = GetSobjectDescription(value);

                    // A lead clears and locks the what side. Any other record, including one with
                    // no type, keeps the what side usable.
                    if (GetSobjectTypeString(value) == "Lead")
                    {
                        SelectedWhat = null;
                        WhatDropDownButton.IsEnabled = false;
                    }
                    else
                    {
                        // An existing what pick is never overwritten. For example, a contact whose
                        // "Account" entry is a dictionary fills an empty what with that account,
                        // but only in the UI: this path does not call UpdateWhatInEventMap. A
                        // non-dictionary entry becomes null through "as".
                        if (SelectedWhat == null && value.ContainsKey("Account"))
                            SelectedWhat = value["Account"] as IDictionary<string, object>;

                        WhatDropDownButton.IsEnabled = true;
                    }
                }
            }
        }

        public static readonly System.Windows.DependencyProperty SelectedWhatProperty =
                System.Windows.DependencyProperty.Register(
                        "SelectedWhat",
                        typeof(IDictionary<string, object>),
                        typeof(CalendarSyncControl));

        /// <summary>
        /// Like SelectedWho, this setter only adjusts the button caption; the event map is updated
        /// elsewhere.
        /// </summary>
        public IDictionary<string, object> SelectedWhat
        {
            get { return (IDictionary<string, object>)GetValue(SelectedWhatProperty); }
            set
            {
                SetValue(SelectedWhatProperty, value);

                if (value == null)
                    WhatDropDownButton.Content = "Select Account or Opportunity";
                else
                {
                    WhatDropDownButton.Content = GetSobjectDescription(value);
                }
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// InitializeComponent must run first: InitializeDefaults assigns SelectedWho and
        /// SelectedWhat, whose setters touch the named drop-down buttons that InitializeComponent
        /// creates.
        /// </summary>
        public CalendarSyncControl()
        {
            InitializeComponent();
            InitializeDefaults();
            HookEvents();
            AddCommandBindings();
        }

        #endregion

        #region Helpers

        private void InitializeDefaults()
        {
            Message = "This meeting will be synced to the first recipient in the To: field or you can search for a contact/lead below.";
            SelectedWho = null;
            SelectedWhat = null;
        }

        private void HookEvents()
        {
            Loaded += OnLoaded;

            WhoDropDownButton.Closed += OnWhoDropDownButtonClosed;
            WhatDropDownButton.Closed += OnWhatDropDownButtonClosed;
            WhoSearchTextBox.KeyDown += OnWhoSearchTextBoxKeyDown;
            WhatSearchTextBox.KeyDown += OnWhatSearchTextBoxKeyDown;
            WhoResultsListBox.SelectionChanged += OnWhoResultsListBoxSelectionChanged;
            WhatResultsListBox.SelectionChanged += OnWhatResultsListBoxSelectionChanged;
            WhoResultsListBox.MouseLeftButtonUp += OnWhoResultsListBoxMouseLeftButtonUp;
            WhatResultsListBox.MouseLeftButtonUp += OnWhatResultsListBoxMouseLeftButtonUp;
        }

        private void AddCommandBindings()
        {
            // Search commands raised by buttons inside this control route up to this binding,
            // which supplies both the handler and its enabled state.
            CommandBindings.Add(new CommandBinding(Search, ExecuteSearch, CanExecuteSearch));
        }

        /// <summary>
        /// The continuation runs without a captured context and hands UpdateSelections to
        /// Safe.Invoke with the control's Dispatcher. Faulted or cancelled fetches are dropped
        /// without logging.
        /// </summary>
        private void GetEventMap()
        {
            CalendarSyncService.GetEventMap(EventMapId).ContinueWith(
                    task =>
                    {
                        if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                        {
                            var eventMap = task.Result;

                            Elvilia.Helpers.Safe.Invoke(Dispatcher, () => UpdateSelections(eventMap));
                        }
                    });
        }

        private void CreateEventMap()
        {
            // Until this completes, EventMapId stays null. That keeps Search disabled and stops
            // selections from being written to the event map. The id is set on the UI thread; a
            // failed create is logged and leaves it null.
            CalendarSyncService.CreateEventMap().ContinueWith(
                    task =>
                    {
                        if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion)
                            Elvilia.Helpers.Safe.Invoke(Dispatcher, () => EventMapId = task.Result);
                        else
                            Logger.Error(task.Exception);
                    });
        }

        /// <summary>
        /// Only parts with a non-null Id are applied, so a map without a who or what leaves the
        /// current selection, null by default. Converting to ExpandoObject gives the same
        /// IDictionary shape as search results, which GetSobjectDescription and
        /// GetSobjectTypeString expect.
        /// </summary>
        private void UpdateSelections(EventMapModel eventMap)
        {
            if (eventMap.Who != null && eventMap.Who.Id != null)
                SelectedWho = eventMap.Who.ToSobject().ToExpandoObject();

            if (eventMap.What != null && eventMap.What.Id != null)
                SelectedWhat = eventMap.What.ToSobject().ToExpandoObject();
        }

        /// <summary>
        /// Sends a partial map holding just the map Id and the who part. The record must contain
        /// "Id", "Name" and "Email" keys or the indexer throws. Values that are not strings become
        /// null, and Class comes from the record's attributes type.
        /// </summary>
        private void UpdateWhoInEventMap(IDictionary<string, object> who)
        {
            who.ThrowArgumentNullIfNull("who");

            var eventMap = new EventMapModel
            {
                Id = EventMapId,
                Who = new EventMapModel.WhoModel
                {
                    Id = who["Id"] as string,
                    Name = who["Name"] as string,
                    Class = GetSobjectTypeString(who),
                    EmailAddress = who["Email"] as string
                }
            };

            // Telemetry records the chosen record's class, for example "Contact" or "Lead".
            BigBrother.Instance.LogEvent(Event.ConvertLeadToWho,
                new Dictionary<string, object> {
                { EventCommonDetails.SalesforceObjectType.ToString(),
                eventMap.Who.Class}
            });

            CalendarSyncService.UpdateEventMap(eventMap);
        }

        /// <summary>
        /// Same pattern as the who update, without an email: only the map Id and the what part are
        /// sent.
        /// </summary>
        private void UpdateWhatInEventMap(IDictionary<string, object> what)
        {
            what.ThrowArgumentNullIfNull("what");

            var eventMap = new EventMapModel
            {
                Id = EventMapId,
                What = new EventMapModel.WhatModel
                {
                    Id = what["Id"] as string,
                    Name = what["Name"] as string,
                    Class = GetSobjectTypeString(what)
                }
            };

            // Logs the same event name that the who update uses, here tagged with the what
            // record's class.
            BigBrother.Instance.LogEvent(Event.ConvertLeadToWho,
                new Dictionary<string, object> {
                { EventCommonDetails.SalesforceObjectType.ToString(),
                eventMap.What.Class}
            });

            CalendarSyncService.UpdateEventMap(eventMap);
        }

        /// <summary>
        /// Runs on the UI thread and blocks it for up to ten seconds while the wait cursor shows.
        /// Any exception, including one thrown when a search task faults during WaitAll, is logged
        /// and the results list is left unchanged.
        /// </summary>
        private void ExecuteSearch(object sender, ExecutedRoutedEventArgs eventArgs)
        {
            try
            {
                using (var waitCursor = new WaitCursor())
                {
                    var objectTypes = GetSearchCommandObjectTypes(eventArgs.Parameter).ToList();

                    var resultsTasks =
                            SearchService.Search(objectTypes, GetSearchCommandText(eventArgs.Parameter));

                    // Telemetry category derived from the checked types. Who side with only Leads
                    // checked gives "Contact_Or_Lead"; what side with both boxes checked gives
                    // "Account_Or_Opportunity"; nothing checked gives "Unspecified".
                    string layoutType = "Unspecified";
                    if (objectTypes.Contains("Contact") || objectTypes.Contains("Lead"))
                        layoutType = "Contact_Or_Lead";
                    else if (objectTypes.Contains("Account") || objectTypes.Contains("Opportunity"))
                        layoutType = "Account_Or_Opportunity";

                    BigBrother.Instance.LogEvent(Event.SalesforceObjectsSearch,
                        new Dictionary<string, object> { 
                        { EventCommonDetails.SalesforceObjectType.ToString(), 
                        layoutType }
                    });

                    // WaitAll returns false on timeout, in which case nothing is shown and the
                    // list keeps its previous items.
                    if (Task.WaitAll(resultsTasks, TimeSpan.FromSeconds(10)))
                    {
                        // Results are concatenated in task order, so the list shows one object
                        // type's results after another rather than interleaved.
                        var results = new List<ExpandoObject>();
                        foreach (var resultsTask in resultsTasks)
                        {
                            results.AddRange(resultsTask.Result);
                        }

                        var resultsListBox = GetSearchCommandListBox(eventArgs.Parameter);
                        resultsListBox.ItemsSource = new ObservableCollection<ExpandoObject>(results);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Enabled only when online, once the event map exists, and when the trimmed text is longer
        /// than two characters. For example, " ab " trims to "ab", length 2, and stays disabled,
        /// while "abc" enables.
        /// </summary>
        private void CanExecuteSearch(object sender, CanExecuteRoutedEventArgs eventArgs)
        {
            var searchText = GetSearchCommandText(eventArgs.Parameter);

            eventArgs.CanExecute = NetworkStatusManager.IsOnline && EventMapId != null
                    && searchText.Length > 2;
        }

        /// <summary>
        /// A CheckBox IsChecked value of null counts as unchecked, so an indeterminate box adds no
        /// type.
        /// </summary>
        private IEnumerable<string> GetSearchCommandObjectTypes(object commandParameter)
        {
            var objectTypes = new List<string>();

            if (commandParameter.ToString() == "Who")
            {
                if (WhoContactsCheckBox.IsChecked ?? false) objectTypes.Add("Contact");
                if (WhoLeadsCheckBox.IsChecked ?? false) objectTypes.Add("Lead");
            }
            else
            {
                if (WhatAccountsCheckBox.IsChecked ?? false) objectTypes.Add("Account");
                if (WhatOpportunitiesCheckBox.IsChecked ?? false) objectTypes.Add("Opportunity");
            }

            return objectTypes;
        }

        private string GetSearchCommandText(object commandParameter)
        {
            var searchText = commandParameter.ToString() == "Who" ? WhoSearchTextBox.Text : WhatSearchTextBox.Text;
            return searchText.Trim();
        }

        private ListBox GetSearchCommandListBox(object commandParameter)
        {
            return commandParameter.ToString() == "Who" ? WhoResultsListBox : WhatResultsListBox;
        }

        /// <summary>
        /// Closing the drop-down nulls ItemsSource, which can lead to a selection change. While
        /// ItemsSource is null, this guard leaves SelectedWho and the event map alone.
        /// </summary>
        private void OnWhoResultsListBoxSelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            try
            {
                if (WhoResultsListBox.ItemsSource != null)
                {
                    SelectedWho = WhoResultsListBox.SelectedItem as IDictionary<string, object>;

                    // Without a service or a created map, only the UI selection changes; nothing
                    // is persisted.
                    if (CalendarSyncService != null && EventMapId != null)
                    {
                        UpdateWhoInEventMap(SelectedWho);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnWhatResultsListBoxSelectionChanged(object sender, SelectionChangedEventArgs eventArgs)
        {
            try
            {
                if (WhatResultsListBox.ItemsSource != null)
                {
                    SelectedWhat = WhatResultsListBox.SelectedItem as IDictionary<string, object>;

                    // Same guard as the who handler: the what pick is only sent once a map id
                    // exists.
                    if (CalendarSyncService != null && EventMapId != null)
                    {
                        UpdateWhatInEventMap(SelectedWhat);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnWhoDropDownButtonClosed(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                // Clearing the results means the next opening starts with an empty list, and the
                // who selection handler's guard then ignores the resulting change.
                WhoResultsListBox.ItemsSource = null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnWhatDropDownButtonClosed(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                WhatResultsListBox.ItemsSource = null;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnWhoSearchTextBoxKeyDown(object sender, KeyEventArgs eventArgs)
        {
            try
            {
                // Enter runs the same command as the search button and checks CanExecute first, so
                // the same enabling rules apply.
                if (eventArgs.Key == Key.Return)
                {
                    if (WhoSearchButton.Command.CanExecute(WhoSearchButton.CommandParameter))
                    {
                        WhoSearchButton.Command.Execute(WhoSearchButton.CommandParameter);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnWhatSearchTextBoxKeyDown(object sender, KeyEventArgs eventArgs)
        {
            try
            {
                if (eventArgs.Key == Key.Return)
                {
                    if (WhatSearchButton.Command.CanExecute(WhatSearchButton.CommandParameter))
                    {
                        WhatSearchButton.Command.Execute(WhatSearchButton.CommandParameter);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnWhoResultsListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArgs)
        {
            try
            {
                // A click on a result closes the drop-down. The selection itself is handled by the
                // SelectionChanged handler.
                WhoDropDownButton.IsOpen = false;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        private void OnWhatResultsListBoxMouseLeftButtonUp(object sender, MouseButtonEventArgs eventArgs)
        {
            try
            {
                WhatDropDownButton.IsOpen = false;
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        /// <summary>
        /// Without a CalendarSyncService the control does nothing on load, so search stays disabled
        /// unless a map id is already present.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs routedEventArgs)
        {
            try
            {
                if (CalendarSyncService != null)
                {

                    if (EventMapId == null)
                    {
                        CreateEventMap();
                    }
                    else
                    {
                        GetEventMap();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error(e);
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Example: Name "Acme" with attributes type "Account" gives "Account: Acme". With no type
        /// it gives just "Acme". A "Name" key is required.
        /// </summary>
        private static string GetSobjectDescription(IDictionary<string, object> sobject)
        {
            sobject.ThrowArgumentNullIfNull("sobject");

            var name = sobject["Name"].ToString();
            var type = GetSobjectTypeString(sobject);

            return type != null ? String.Format("{0}: {1}", type, name) : name;

        }

        /// <summary>
        /// The type comes from the nested "attributes" dictionary's "type" entry. The method
        /// returns null when attributes is missing or not a dictionary, or has no type. The
        /// SelectedWho setter treats null as "not a lead".
        /// </summary>
        private static string GetSobjectTypeString(IDictionary<string, object> sobject)
        {
            sobject.ThrowArgumentNullIfNull("sobject");

            if (sobject.ContainsKey("attributes"))
            {
                var attributes = sobject["attributes"] as IDictionary<string, object>;

                if (attributes != null && attributes.ContainsKey("type"))
                    return attributes["type"].ToString();
            }

            return null;
        }

        #endregion
    }
}
