// Stand-in for Add-in Express, the add-in's host inside Outlook, which cannot be had here. The
// Outlook application's events, as one component: connected to the Outlook stand-in, it raises
// what its application, explorers and inspectors raise (a window opening, activating or closing,
// the selection changing, an inline reply, new mail, a send, Outlook quitting).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Office.Interop.Outlook;

namespace AddinExpress.MSO
{
    public delegate void ADXOlExplorer_EventHandler(object sender, object explorer);

    public delegate void ADXOlInspector_EventHandler(object sender, object inspector);

    public delegate void ADXOlItemSend_EventHandler(object sender, ADXOlItemSendEventArgs e);

    public delegate void ADXOlNewMailEx_EventHandler(object sender, string entryIDCollection);

    public delegate void ADXOlExplorerInlineResponseEx_EventHandler(object sender, object itemObject, object sourceObject);

    public delegate void ADXOlExplorerInlineResponseCloseEx_EventHandler(object sender, object sourceObject);

    /// <summary>An item about to be sent (a MailItem, or the MeetingItem of an appointment); Cancel keeps it unsent.</summary>
    public class ADXOlItemSendEventArgs : EventArgs
    {
        public ADXOlItemSendEventArgs(object item)
        {
            Item = item;
        }

        public object Item { get; }

        public bool Cancel { get; set; }
    }

    public class ADXOutlookAppEvents : Component
    {
        private readonly List<Action> _unhook = new List<Action>();
        private readonly HashSet<object> _hooked = new HashSet<object>();

        public ADXOutlookAppEvents()
        {
        }

        public ADXOutlookAppEvents(IContainer container) : this()
        {
            container?.Add(this);
        }

        public event ADXOlExplorer_EventHandler NewExplorer;

        public event ADXOlExplorer_EventHandler ExplorerActivate;

        public event ADXOlExplorer_EventHandler ExplorerClose;

        public event ADXOlExplorer_EventHandler ExplorerSelectionChange;

        public event ADXOlExplorerInlineResponseEx_EventHandler ExplorerInlineResponseEx;

        public event ADXOlExplorerInlineResponseCloseEx_EventHandler ExplorerInlineResponseCloseEx;

        public event ADXOlInspector_EventHandler NewInspector;

        public event ADXOlInspector_EventHandler InspectorActivate;

        public event ADXOlInspector_EventHandler InspectorClose;

        public event ADXOlItemSend_EventHandler ItemSend;

        public event ADXOlNewMailEx_EventHandler NewMailEx;

        public event ADXEvents_EventHandler Quit;

        /// <summary>The application the events come from; null while not connected.</summary>
        public ApplicationClass Application { get; private set; }

        /// <summary>
        /// Host side (the module does it when it connects): listens to the application, its
        /// explorers and inspectors, those open now and those opened later.
        /// </summary>
        public void ConnectTo(ApplicationClass application)
        {
            Disconnect();
            Application = application;

            ApplicationEvents_11_ItemSendEventHandler itemSend = OnItemSend;
            ApplicationEvents_11_NewMailExEventHandler newMailEx = OnNewMailEx;
            ApplicationEvents_11_QuitEventHandler quit = OnQuit;
            ExplorersEvents_NewExplorerEventHandler newExplorer = OnNewExplorer;
            InspectorsEvents_NewInspectorEventHandler newInspector = OnNewInspector;
            ApplicationEvents_11_Event events = application;
            events.ItemSend += itemSend;
            events.NewMailEx += newMailEx;
            events.Quit += quit;
            application.Explorers.NewExplorer += newExplorer;
            application.Inspectors.NewInspector += newInspector;
            _unhook.Add(() =>
            {
                events.ItemSend -= itemSend;
                events.NewMailEx -= newMailEx;
                events.Quit -= quit;
                application.Explorers.NewExplorer -= newExplorer;
                application.Inspectors.NewInspector -= newInspector;
            });

            foreach (var explorer in application.Explorers)
                Hook(explorer);
            foreach (var inspector in application.Inspectors)
                Hook(inspector);
        }

        /// <summary>Host side: stops listening.</summary>
        public void Disconnect()
        {
            foreach (var unhook in _unhook)
                unhook();
            _unhook.Clear();
            _hooked.Clear();
            Application = null;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Disconnect();
            base.Dispose(disposing);
        }

        private void OnItemSend(object item, ref bool cancel)
        {
            var handler = ItemSend;
            if (handler == null)
                return;
            var e = new ADXOlItemSendEventArgs(item) { Cancel = cancel };
            ADXAddinModule.Raise(() => handler(this, e));
            cancel = e.Cancel;
        }

        private void OnNewMailEx(string entryIds)
        {
            Raise(NewMailEx, handler => handler(this, entryIds));
        }

        private void OnQuit()
        {
            Raise(Quit, handler => handler(this, EventArgs.Empty));
        }

        private void OnNewExplorer(Explorer explorer)
        {
            Hook(explorer);
            Raise(NewExplorer, handler => handler(this, explorer));
        }

        private void OnNewInspector(Inspector inspector)
        {
            Hook(inspector);
            Raise(NewInspector, handler => handler(this, inspector));
        }

        private void Hook(Explorer explorer)
        {
            if (!_hooked.Add(explorer))
                return;
            ExplorerEvents_10_Event events = explorer;
            ExplorerEvents_10_ActivateEventHandler activate = () => Raise(ExplorerActivate, handler => handler(this, explorer));
            ExplorerEvents_10_SelectionChangeEventHandler selectionChange = () => Raise(ExplorerSelectionChange, handler => handler(this, explorer));
            ExplorerEvents_10_InlineResponseEventHandler inlineResponse = item => Raise(ExplorerInlineResponseEx, handler => handler(this, item, explorer));
            ExplorerEvents_10_InlineResponseCloseEventHandler inlineResponseClose = () => Raise(ExplorerInlineResponseCloseEx, handler => handler(this, explorer));
            ExplorerEvents_10_CloseEventHandler close = null;
            Action unhook = () =>
            {
                events.Activate -= activate;
                events.SelectionChange -= selectionChange;
                events.InlineResponse -= inlineResponse;
                events.InlineResponseClose -= inlineResponseClose;
                events.Close -= close;
                _hooked.Remove(explorer);
            };
            close = () =>
            {
                unhook();
                Raise(ExplorerClose, handler => handler(this, explorer));
            };
            events.Activate += activate;
            events.SelectionChange += selectionChange;
            events.InlineResponse += inlineResponse;
            events.InlineResponseClose += inlineResponseClose;
            events.Close += close;
            _unhook.Add(unhook);
        }

        private void Hook(Inspector inspector)
        {
            if (!_hooked.Add(inspector))
                return;
            InspectorEvents_10_Event events = inspector;
            InspectorEvents_10_ActivateEventHandler activate = () => Raise(InspectorActivate, handler => handler(this, inspector));
            InspectorEvents_10_CloseEventHandler close = null;
            Action unhook = () =>
            {
                events.Activate -= activate;
                events.Close -= close;
                _hooked.Remove(inspector);
            };
            close = () =>
            {
                unhook();
                Raise(InspectorClose, handler => handler(this, inspector));
            };
            events.Activate += activate;
            events.Close += close;
            _unhook.Add(unhook);
        }

        private static void Raise<T>(T handler, Action<T> raise) where T : class
        {
            if (handler != null)
                ADXAddinModule.Raise(() => raise(handler));
        }
    }
}
