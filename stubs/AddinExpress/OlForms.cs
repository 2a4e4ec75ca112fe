// Stand-in for Add-in Express, the add-in's host inside Outlook, which cannot be had here. Outlook
// forms: WinForms forms that Add-in Express embeds in regions of Outlook's explorers and
// inspectors. Here each enabled item of the forms manager makes its form for every matching
// window as the window activates (or on ApplyTo), raises ADXBeforeFormShow and shows it as a
// plain form; the explorer's selection changes reach the form, and the window closing closes it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using AddinExpress.MSO;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.OL
{
    /// <summary>Where a form sits in an explorer; Unknown puts it in no explorer.</summary>
    public enum ADXOlExplorerLayout
    {
        Unknown,
        RightSubpane,
        BottomSubpane,
        TopSubpane,
        LeftSubpane,
        DockRight,
        DockLeft,
        DockTop,
        DockBottom
    }

    /// <summary>Where a form sits in an inspector; Unknown puts it in no inspector.</summary>
    public enum ADXOlInspectorLayout
    {
        Unknown,
        RightSubpane,
        BottomSubpane,
        TopSubpane,
        LeftSubpane,
        InspectorRegion
    }

    /// <summary>The kinds of folder (explorer) or item (inspector) a form is shown for.</summary>
    [Flags]
    public enum ADXOlItemTypes
    {
        olMailItem = 0x1,
        olAppointmentItem = 0x2,
        olMeetingItem = 0x4
    }

    /// <summary>Whether an inspector form is shown when an item is read, composed, or both.</summary>
    [Flags]
    public enum ADXOlInspectorMode
    {
        imRead = 0x1,
        imCompose = 0x2,
        imReadCompose = imRead | imCompose
    }

    /// <summary>The state of a form's region: Hidden collapses it, Normal shows it.</summary>
    public enum ADXRegionState
    {
        Normal,
        Hidden,
        Minimized
    }

    /// <summary>An exception thrown by one of the forms' event handlers.</summary>
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception exception)
        {
            Exception = exception;
        }

        public Exception Exception { get; }

        public bool Handled { get; set; }
    }

    /// <summary>The items of a forms manager.</summary>
    public class ADXOlFormsCollection : Collection<ADXOlFormsCollectionItem>
    {
        private readonly ADXOlFormsManager _manager;

        internal ADXOlFormsCollection(ADXOlFormsManager manager)
        {
            _manager = manager;
        }

        protected override void InsertItem(int index, ADXOlFormsCollectionItem item)
        {
            base.InsertItem(index, item);
            item.FormsManager = _manager;
        }
    }

    /// <summary>
    /// Keeps the module's Outlook forms: it listens to the windows of the module's Outlook (from
    /// the module's Connect) and lets each of its items make and close its forms.
    /// </summary>
    public class ADXOlFormsManager : Component
    {
        private readonly List<Action> _unhook = new List<Action>();

        public ADXOlFormsManager()
        {
            Items = new ADXOlFormsCollection(this);
        }

        public ADXOlFormsManager(IContainer container) : this()
        {
            container?.Add(this);
        }

        public delegate void Error_EventHandler(object sender, ErrorEventArgs e);

        public ADXOlFormsCollection Items { get; }

        /// <summary>The module the forms belong to; set by SetOwner or when the module connects.</summary>
        public ADXAddinModule AddinModule { get; private set; }

        public event Error_EventHandler OnError;

        public void SetOwner(ADXAddinModule module)
        {
            AddinModule = module;
        }

        /// <summary>Host side (the module does it when it connects): starts following the module's Outlook windows.</summary>
        public void Connect(ADXAddinModule module)
        {
            Disconnect();
            AddinModule = module;
            if (!(module.HostApplication is ApplicationClass application))
                return;

            ExplorersEvents_NewExplorerEventHandler newExplorer = explorer => Follow(explorer);
            InspectorsEvents_NewInspectorEventHandler newInspector = inspector => Follow(inspector);
            application.Explorers.NewExplorer += newExplorer;
            application.Inspectors.NewInspector += newInspector;
            _unhook.Add(() =>
            {
                application.Explorers.NewExplorer -= newExplorer;
                application.Inspectors.NewInspector -= newInspector;
            });
            foreach (var explorer in application.Explorers)
                Follow(explorer);
            foreach (var inspector in application.Inspectors)
                Follow(inspector);
        }

        /// <summary>Puts the forms into the windows open now, the active one last (the module does it after start-up).</summary>
        public void ShowFormsInOpenWindows()
        {
            if (!(AddinModule?.HostApplication is ApplicationClass application))
                return;
            var active = application.ActiveWindow();
            foreach (var window in application.Explorers.Cast<object>().Concat(application.Inspectors).Where(w => w != active))
                ShowForms(window);
            if (active != null)
                ShowForms(active);
        }

        /// <summary>Host side: stops following the windows and closes every form.</summary>
        public void Disconnect()
        {
            foreach (var unhook in _unhook)
                unhook();
            _unhook.Clear();
            foreach (var item in Items)
                item.CloseAllForms();
        }

        /// <summary>Hands an exception from a form's handler to OnError; false when no handler marked it handled.</summary>
        internal bool RaiseError(Exception exception)
        {
            var e = new ErrorEventArgs(exception);
            OnError?.Invoke(this, e);
            return e.Handled;
        }

        /// <summary>Runs a form's event handler: what it throws goes to OnError, and on to the caller unless handled.</summary>
        internal void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                if (!RaiseError(exception))
                    throw;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Disconnect();
            base.Dispose(disposing);
        }

        private void Follow(Explorer explorer)
        {
            ExplorerEvents_10_Event events = explorer;
            ExplorerEvents_10_ActivateEventHandler activate = () => ShowForms(explorer);
            ExplorerEvents_10_SelectionChangeEventHandler selectionChange = () => SelectionChanged(explorer);
            ExplorerEvents_10_CloseEventHandler close = null;
            close = () =>
            {
                events.Activate -= activate;
                events.SelectionChange -= selectionChange;
                events.Close -= close;
                CloseForms(explorer);
            };
            events.Activate += activate;
            events.SelectionChange += selectionChange;
            events.Close += close;
            _unhook.Add(() => close());
        }

        private void Follow(Inspector inspector)
        {
            InspectorEvents_10_Event events = inspector;
            InspectorEvents_10_ActivateEventHandler activate = () => ShowForms(inspector);
            InspectorEvents_10_CloseEventHandler close = null;
            close = () =>
            {
                events.Activate -= activate;
                events.Close -= close;
                CloseForms(inspector);
            };
            events.Activate += activate;
            events.Close += close;
            _unhook.Add(() => close());
        }

        private void ShowForms(object window)
        {
            foreach (var item in Items.Where(i => i.Enabled && i.IsFor(window)))
                item.ApplyTo(window);
        }

        private void SelectionChanged(object explorer)
        {
            foreach (var item in Items)
                item.GetForm(explorer)?.RaiseSelectionChange();
        }

        private void CloseForms(object window)
        {
            foreach (var item in Items)
                item.CloseForm(window);
        }
    }

    /// <summary>
    /// One kind of form (FormClassName) and where it goes: the explorers and inspectors it is for,
    /// and its region in them. It makes one form per window.
    /// </summary>
    public class ADXOlFormsCollectionItem : Component
    {
        private readonly List<ADXOlForm> _forms = new List<ADXOlForm>();

        public ADXOlFormsCollectionItem()
        {
        }

        public ADXOlFormsCollectionItem(IContainer container) : this()
        {
            container?.Add(this);
        }

        /// <summary>The form's class by its full name (in any loaded assembly).</summary>
        public string FormClassName { get; set; }

        public ADXOlExplorerLayout ExplorerLayout { get; set; }

        /// <summary>The kinds of folder whose explorers get the form; none means every kind.</summary>
        public ADXOlItemTypes ExplorerItemTypes { get; set; }

        public ADXOlInspectorLayout InspectorLayout { get; set; }

        /// <summary>The kinds of item whose inspectors get the form; none means every kind.</summary>
        public ADXOlItemTypes InspectorItemTypes { get; set; }

        public ADXOlInspectorMode InspectorMode { get; set; } = ADXOlInspectorMode.imReadCompose;

        public bool AlwaysShowHeader { get; set; }

        public bool CloseButton { get; set; }

        /// <summary>Whether forms are made; a disabled item makes none but keeps those it made.</summary>
        public bool Enabled { get; set; } = true;

        public ADXOlFormsManager FormsManager { get; internal set; }

        public int FormInstanceCount
        {
            get { return _forms.Count; }
        }

        public ADXOlForm FormInstances(int index)
        {
            return _forms[index];
        }

        /// <summary>The form in the module's active window, or null.</summary>
        public ADXOlForm GetCurrentForm()
        {
            var application = FormsManager?.AddinModule?.HostApplication as ApplicationClass;
            var window = application?.ActiveWindow();
            return window == null ? null : GetForm(window);
        }

        /// <summary>The form in that explorer or inspector, or null.</summary>
        public ADXOlForm GetForm(object window)
        {
            return _forms.FirstOrDefault(form => ReferenceEquals(form.ExplorerObj ?? form.InspectorObj, window));
        }

        /// <summary>
        /// Puts the form into that window now (making it when the window has none yet): raises
        /// ADXBeforeFormShow, then shows it unless a handler made it invisible.
        /// </summary>
        public void ApplyTo(object window)
        {
            if (window == null)
                return;
            var form = GetForm(window);
            if (form == null)
            {
                form = MakeForm(window);
                if (form == null)
                    return;
                _forms.Add(form);
            }
            FormsManager.Run(form.ShowInRegion);
        }

        /// <summary>Whether the item puts its form into this window by itself.</summary>
        internal bool IsFor(object window)
        {
            if (window is ExplorerClass explorer)
            {
                if (ExplorerLayout == ADXOlExplorerLayout.Unknown)
                    return false;
                var kind = explorer.CurrentFolder?.DefaultItemType == OlItemType.olAppointmentItem ? ADXOlItemTypes.olAppointmentItem : ADXOlItemTypes.olMailItem;
                return ExplorerItemTypes == 0 || (ExplorerItemTypes & kind) != 0;
            }
            if (window is InspectorClass inspector)
            {
                if (InspectorLayout == ADXOlInspectorLayout.Unknown)
                    return false;
                var item = inspector.CurrentItem;
                var kind = item is AppointmentItem ? ADXOlItemTypes.olAppointmentItem
                    : item is MeetingItem ? ADXOlItemTypes.olMeetingItem
                    : ADXOlItemTypes.olMailItem;
                var mode = item is MailItem mail && !mail.Sent ? ADXOlInspectorMode.imCompose : ADXOlInspectorMode.imRead;
                return (InspectorItemTypes == 0 || (InspectorItemTypes & kind) != 0) && (InspectorMode & mode) != 0;
            }
            return false;
        }

        internal void CloseForm(object window)
        {
            var form = GetForm(window);
            if (form == null)
                return;
            _forms.Remove(form);
            FormsManager.Run(form.CloseInRegion);
        }

        internal void CloseAllForms()
        {
            foreach (var form in _forms.ToArray())
            {
                _forms.Remove(form);
                form.CloseInRegion();
            }
        }

        private ADXOlForm MakeForm(object window)
        {
            // What fails in finding or making the form (a class whose fields' types do not load too)
            // goes to the forms manager's OnError, and the window opens without the form.
            ADXOlForm form = null;
            FormsManager.Run(() =>
            {
                var type = AppDomain.CurrentDomain.GetAssemblies()
                    .Select(assembly => assembly.GetType(FormClassName ?? string.Empty, false))
                    .FirstOrDefault(t => t != null);
                if (type == null || !typeof(ADXOlForm).IsAssignableFrom(type))
                    throw new InvalidOperationException("No Outlook form class named \"" + FormClassName + "\".");
                form = (ADXOlForm)Activator.CreateInstance(type);
            });
            if (form == null)
                return null;
            form.Attach(this, window);
            return form;
        }
    }

    /// <summary>
    /// A form in a region of an explorer or inspector. Here it is a plain WinForms form: shown, it
    /// is a window of its own.
    /// </summary>
    public class ADXOlForm : Form
    {
        private bool _inBeforeShow;
        private bool _showRequested;
        private bool _active;

        public delegate void BeforeFormShow_EventHandler();

        public delegate void ADXAfterFormHideEventHandler(object sender, ADXAfterFormHideEventArgs e);

        public delegate void ADXSelectionChangeEventHandler();

        /// <summary>Raised before the form shows; a handler that sets Visible to false keeps it hidden.</summary>
        public event BeforeFormShow_EventHandler ADXBeforeFormShow;

        public event ADXAfterFormHideEventHandler ADXAfterFormHide;

        /// <summary>Raised when the selection of the form's explorer changes.</summary>
        public event ADXSelectionChangeEventHandler ADXSelectionChange;

        public ADXAddinModule AddinModule { get; private set; }

        /// <summary>The forms manager; null once the form's window has closed.</summary>
        public ADXOlFormsManager FormsManager { get; private set; }

        public ADXOlFormsCollectionItem Item { get; private set; }

        /// <summary>The explorer the form is in, or null.</summary>
        public object ExplorerObj { get; private set; }

        /// <summary>The inspector the form is in, or null.</summary>
        public object InspectorObj { get; private set; }

        public ADXRegionState RegionState { get; set; }

        /// <summary>Whether the form is the active window (between its Activated and Deactivate).</summary>
        public bool Active
        {
            get { return _active; }
        }

        /// <summary>The handle of the Outlook window the form is in; the stand-in's windows have none (zero).</summary>
        public IntPtr CurrentOutlookWindowHandle
        {
            get { return IntPtr.Zero; }
        }

        /// <summary>
        /// Whether the form shows. While ADXBeforeFormShow runs it tells and takes whether the form
        /// is to show once the handlers are done.
        /// </summary>
        public new bool Visible
        {
            get { return _inBeforeShow ? _showRequested : base.Visible; }
            set
            {
                if (_inBeforeShow)
                    _showRequested = value;
                else
                    base.Visible = value;
            }
        }

        /// <summary>Shows the form in its region.</summary>
        public new virtual void Show()
        {
            base.Show();
        }

        internal void Attach(ADXOlFormsCollectionItem item, object window)
        {
            Item = item;
            FormsManager = item.FormsManager;
            AddinModule = item.FormsManager.AddinModule;
            ExplorerObj = window as Explorer;
            InspectorObj = window as Inspector;
            // The host makes the form's window on Outlook's UI thread as it makes the form, so a form
            // that checks InvokeRequired from another thread is marshalled back to this one.
            CreateHandle();
        }

        internal void ShowInRegion()
        {
            _showRequested = true;
            _inBeforeShow = true;
            try
            {
                ADXBeforeFormShow?.Invoke();
            }
            finally
            {
                _inBeforeShow = false;
            }
            if (_showRequested && !Visible)
                Show();
        }

        /// <summary>The form's window goes: the host first takes the form out of its region (ADXAfterFormHide).</summary>
        internal void CloseInRegion()
        {
            if (base.Visible)
                Hide();
            else
                ADXAfterFormHide?.Invoke(this, new ADXAfterFormHideEventArgs());
            FormsManager = null;
            Close();
            Dispose();
        }

        internal void RaiseSelectionChange()
        {
            var handler = ADXSelectionChange;
            if (handler != null)
                FormsManager?.Run(() => handler());
        }

        /// <summary>Raises ADXAfterFormHide when the form goes from shown to hidden.</summary>
        protected override void SetVisibleCore(bool value)
        {
            var wasVisible = base.Visible;
            base.SetVisibleCore(value);
            if (wasVisible && !value)
                ADXAfterFormHide?.Invoke(this, new ADXAfterFormHideEventArgs());
        }

        protected override void OnActivated(EventArgs e)
        {
            _active = true;
            base.OnActivated(e);
        }

        protected override void OnDeactivate(EventArgs e)
        {
            _active = false;
            base.OnDeactivate(e);
        }

        public class ADXAfterFormHideEventArgs : EventArgs
        {
        }
    }
}
