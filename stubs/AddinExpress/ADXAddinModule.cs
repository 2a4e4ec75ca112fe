// Stand-in for Add-in Express, the add-in's host inside Outlook, which cannot be had here. The
// module base: what Outlook's loader does with it (create it, hand it the host application, load
// the ribbons, raise start-up and shutdown) is done here by public host-side methods.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using AddinExpress.OL;
using AddinExpress.OL.Stuff;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;

namespace AddinExpress.MSO
{
    public delegate void ADXEvents_EventHandler(object sender, EventArgs e);

    public delegate void ADXError_EventHandler(ADXErrorEventArgs e);

    public delegate void ADXRibbonBeforeLoad_EventHandler(object sender, ADXRibbonBeforeLoadEventArgs e);

    public delegate void ADXRibbonLoaded_EventHandler(object sender, IRibbonUI ribbon);

    /// <summary>The Office applications a module can load into; only Outlook hosts it here.</summary>
    [Flags]
    public enum ADXOfficeHostApp
    {
        ohaOutlook = 0x10
    }

    /// <summary>An exception thrown by one of the module's event handlers.</summary>
    public class ADXErrorEventArgs : EventArgs
    {
        public ADXErrorEventArgs(Exception error)
        {
            ADXError = error;
        }

        public Exception ADXError { get; }

        /// <summary>Set by a handler that dealt with the error; otherwise it goes on to the host.</summary>
        public bool Handled { get; set; }
    }

    /// <summary>The XML of one of the host's ribbons, before it is loaded; a handler may change it.</summary>
    public class ADXRibbonBeforeLoadEventArgs : EventArgs
    {
        public ADXRibbonBeforeLoadEventArgs(string ribbonId, string xml)
        {
            RibbonId = ribbonId;
            Xml = xml;
        }

        /// <summary>The ribbon's name, e.g. "Microsoft.Outlook.Mail.Compose".</summary>
        public string RibbonId { get; }

        public string Xml { get; set; }
    }

    /// <summary>
    /// The add-in module. The designer half of a subclass creates its components (ribbon controls,
    /// application events, forms managers) and wires their events; the host then calls
    /// <see cref="Startup"/> (or its steps one by one) and <see cref="Shutdown"/>.
    /// </summary>
    public class ADXAddinModule : Component
    {
        private static readonly Dictionary<ADXRibbons, string> RibbonIds = new Dictionary<ADXRibbons, string>
        {
            { ADXRibbons.msrOutlookExplorer, "Microsoft.Outlook.Explorer" },
            { ADXRibbons.msrOutlookMailRead, "Microsoft.Outlook.Mail.Read" },
            { ADXRibbons.msrOutlookMailCompose, "Microsoft.Outlook.Mail.Compose" },
            { ADXRibbons.msrOutlookAppointment, "Microsoft.Outlook.Appointment" },
            { ADXRibbons.msrOutlookMeetingRequestRead, "Microsoft.Outlook.MeetingRequest.Read" },
            { ADXRibbons.msrOutlookMeetingRequestSend, "Microsoft.Outlook.MeetingRequest.Send" }
        };

        [ThreadStatic]
        private static int _raiseDepth;

        private RibbonUI _ribbonUI;

        /// <summary>The module just created becomes the current instance.</summary>
        public ADXAddinModule()
        {
            CurrentInstance = this;
        }

        public static ADXAddinModule CurrentInstance { get; private set; }

        /// <summary>COM registration of the module; nothing is registered here.</summary>
        public static void ADXRegister(Type t)
        {
        }

        public static void ADXUnregister(Type t)
        {
        }

        public string AddinName { get; set; }

        public string Description { get; set; }

        public ADXOfficeHostApp SupportedApps { get; set; } = ADXOfficeHostApp.ohaOutlook;

        /// <summary>The host's Application object (an Outlook Application); null until the host connects.</summary>
        public object HostApplication { get; private set; }

        /// <summary>Host side: whether the add-in was installed by ClickOnce; false unless the host says so.</summary>
        public bool NetworkDeployed { get; set; }

        /// <summary>
        /// Host side: whether the add-in was installed by an MSI-based web deployment. The loader takes it
        /// from the loader manifest beside the add-in when it connects (an msi section that names the
        /// installation URL), unless the host has said so already.
        /// </summary>
        public bool MSINetworkDeployed { get; set; }

        public event ADXEvents_EventHandler AddinStartupComplete;

        public event ADXEvents_EventHandler AddinBeginShutdown;

        public event ADXError_EventHandler OnError;

        public event ADXRibbonBeforeLoad_EventHandler OnRibbonBeforeLoad;

        public event ADXRibbonLoaded_EventHandler OnRibbonLoaded;

        /// <summary>Host side: raised when the add-in invalidates the whole ribbon (IRibbonUI.Invalidate).</summary>
        public event EventHandler RibbonInvalidated;

        /// <summary>The container that holds the designer's components; a subclass supplies it.</summary>
        public virtual IContainer GetContainer()
        {
            return null;
        }

        public virtual void UninstallControls()
        {
        }

        public bool IsNetworkDeployed()
        {
            return NetworkDeployed;
        }

        public bool IsMSINetworkDeployed()
        {
            return MSINetworkDeployed;
        }

        /// <summary>The window handle of an explorer or inspector; the stand-in's windows have none (zero).</summary>
        public IntPtr GetOutlookWindowHandle(object window)
        {
            return IntPtr.Zero;
        }

        /// <summary>
        /// Every component of the module: those in its container and those its fields hold (the
        /// designer keeps each in a field), each once.
        /// </summary>
        public IEnumerable<Component> Components
        {
            get
            {
                var found = new List<Component>();
                var container = GetContainer();
                if (container != null)
                    found.AddRange(container.Components.OfType<Component>());
                foreach (var moduleField in ModuleFields())
                {
                    if (moduleField.GetValue(this) is Component component && !ReferenceEquals(component, this) && !found.Contains(component))
                        found.Add(component);
                }
                return found;
            }
        }

        /// <summary>
        /// Host side: the ribbon control held by the module's field of this name, or else the one
        /// whose Id is this (menus' items included, dynamic ones once created); null when none is.
        /// </summary>
        public ADXRibbonCustomControl FindRibbonControl(string nameOrId)
        {
            var field = ModuleFields().FirstOrDefault(f => f.Name == nameOrId && typeof(ADXRibbonCustomControl).IsAssignableFrom(f.FieldType));
            if (field?.GetValue(this) is ADXRibbonCustomControl named)
                return named;
            return RibbonControls().FirstOrDefault(control => control.Id == nameOrId);
        }

        /// <summary>Host side: the name of the module's field that holds the component, or null.</summary>
        public string NameOf(Component component)
        {
            return ModuleFields().FirstOrDefault(f => ReferenceEquals(f.GetValue(this), component))?.Name;
        }

        /// <summary>Host side: every ribbon control of the module, and the items of its tabs, groups and menus.</summary>
        public IEnumerable<ADXRibbonCustomControl> RibbonControls()
        {
            var seen = new HashSet<ADXRibbonCustomControl>();
            var pending = new Stack<ADXRibbonCustomControl>(Components.OfType<ADXRibbonCustomControl>().Reverse());
            while (pending.Count > 0)
            {
                var control = pending.Pop();
                if (!seen.Add(control))
                    continue;
                yield return control;
                foreach (var child in control.Controls.Reverse())
                    pending.Push(child);
            }
        }

        /// <summary>
        /// Host side, what Outlook's loader does: connects the module to the application, loads the
        /// ribbons its tabs are on, and raises AddinStartupComplete.
        /// </summary>
        public void Startup(object hostApplication)
        {
            Connect(hostApplication);
            foreach (var ribbonId in RibbonIdsInUse())
                RaiseRibbonBeforeLoad(ribbonId);
            RaiseRibbonLoaded();
            RaiseAddinStartupComplete();
        }

        /// <summary>
        /// Host side: hands the module its host application. The module's Outlook application
        /// events and forms managers start listening to it (forms go into windows as they
        /// activate, and into those already open after start-up), and the add-in is listed among
        /// the host's COM add-ins under the module's ProgId.
        /// </summary>
        public void Connect(object hostApplication)
        {
            HostApplication = hostApplication;
            var manifest = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(GetType().Assembly.Location), "adxloader.dll.manifest");
            MSINetworkDeployed |= System.IO.File.Exists(manifest)
                && System.Xml.Linq.XDocument.Load(manifest).Root?.Element("msi")?.Element("installationUrl") != null;
            var application = hostApplication as ApplicationClass;
            foreach (var component in Components)
            {
                if (component is ADXOutlookAppEvents appEvents && application != null)
                    appEvents.ConnectTo(application);
                else if (component is ADXOlFormsManager formsManager)
                    formsManager.Connect(this);
            }

            var progId = GetType().GetCustomAttribute<ProgIdAttribute>()?.Value ?? GetType().FullName;
            application?.COMAddIns.Register(progId, Description ?? AddinName ?? progId);
            Log.AddMessage("Connected " + progId + " to " + (hostApplication?.GetType().Name ?? "no host"));
        }

        /// <summary>
        /// Host side: raises OnRibbonBeforeLoad with the XML of the module's tabs on that ribbon
        /// and returns the XML as the handlers left it.
        /// </summary>
        public string RaiseRibbonBeforeLoad(string ribbonId)
        {
            var e = new ADXRibbonBeforeLoadEventArgs(ribbonId, RibbonXml(ribbonId));
            var handler = OnRibbonBeforeLoad;
            if (handler != null)
                Raise(() => handler(this, e));
            return e.Xml;
        }

        /// <summary>Host side: raises OnRibbonLoaded with the ribbon's IRibbonUI and returns it.</summary>
        public IRibbonUI RaiseRibbonLoaded()
        {
            var ribbon = _ribbonUI ?? (_ribbonUI = new RibbonUI(this));
            var handler = OnRibbonLoaded;
            if (handler != null)
                Raise(() => handler(this, ribbon));
            return ribbon;
        }

        /// <summary>
        /// Host side: raises AddinStartupComplete; after it the forms managers put their forms
        /// into the windows already open.
        /// </summary>
        public void RaiseAddinStartupComplete()
        {
            Log.AddMessage("AddinStartupComplete");
            var handler = AddinStartupComplete;
            if (handler != null)
                Raise(() => handler(this, EventArgs.Empty));
            foreach (var formsManager in Components.OfType<ADXOlFormsManager>())
                formsManager.ShowFormsInOpenWindows();
        }

        public void RaiseAddinBeginShutdown()
        {
            Log.AddMessage("AddinBeginShutdown");
            var handler = AddinBeginShutdown;
            if (handler != null)
                Raise(() => handler(this, EventArgs.Empty));
        }

        /// <summary>
        /// Host side, what Outlook does when it closes: raises AddinBeginShutdown, stops the
        /// application events and forms, and disposes the module.
        /// </summary>
        public void Shutdown()
        {
            RaiseAddinBeginShutdown();
            foreach (var component in Components)
            {
                if (component is ADXOutlookAppEvents appEvents)
                    appEvents.Disconnect();
                else if (component is ADXOlFormsManager formsManager)
                    formsManager.Disconnect();
            }
            Dispose();
            if (ReferenceEquals(CurrentInstance, this))
                CurrentInstance = null;
        }

        /// <summary>
        /// Host side: hands an exception to OnError, as the host does with what an event handler
        /// of the add-in throws; returns whether a handler marked it handled.
        /// </summary>
        public bool RaiseError(Exception error)
        {
            var e = new ADXErrorEventArgs(error);
            OnError?.Invoke(e);
            Log.AddMessage((e.Handled ? "Handled error: " : "Unhandled error: ") + error);
            return e.Handled;
        }

        /// <summary>
        /// Runs an event handler of the add-in as the host does: what it throws goes to OnError,
        /// and on to the caller unless handled there (where the real host shows its error
        /// dialog). Handlers raised from inside a handler leave that to the outermost one.
        /// </summary>
        internal static void Raise(Action raise)
        {
            _raiseDepth++;
            try
            {
                raise();
            }
            catch (Exception error) when (_raiseDepth == 1 && CurrentInstance != null)
            {
                if (!CurrentInstance.RaiseError(error))
                    throw;
            }
            finally
            {
                _raiseDepth--;
            }
        }

        internal void RaiseRibbonInvalidated()
        {
            RibbonInvalidated?.Invoke(this, EventArgs.Empty);
        }

        private IEnumerable<FieldInfo> ModuleFields()
        {
            for (var type = GetType(); type != null && type != typeof(ADXAddinModule); type = type.BaseType)
            {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (typeof(Component).IsAssignableFrom(field.FieldType))
                        yield return field;
                }
            }
        }

        private IEnumerable<string> RibbonIdsInUse()
        {
            var ribbons = Components.OfType<ADXRibbonTab>().Aggregate((ADXRibbons)0, (all, tab) => all | tab.Ribbons);
            return RibbonIds.Where(pair => (ribbons & pair.Key) != 0).Select(pair => pair.Value);
        }

        /// <summary>
        /// The customUI markup the module's tabs give on a ribbon, one element a line: built-in
        /// tabs by idMso, the add-in's own by id, each shown through the getVisible callback.
        /// </summary>
        private string RibbonXml(string ribbonId)
        {
            var flag = RibbonIds.FirstOrDefault(pair => pair.Value == ribbonId).Key;
            var xml = new StringBuilder();
            xml.Append("<customUI xmlns=\"http://schemas.microsoft.com/office/2009/07/customui\" onLoad=\"ribbonLoaded_Callback\">").Append(Environment.NewLine);
            xml.Append("<ribbon>").Append(Environment.NewLine).Append("<tabs>").Append(Environment.NewLine);
            foreach (var tab in Components.OfType<ADXRibbonTab>().Where(tab => (tab.Ribbons & flag) != 0))
            {
                xml.Append("<tab ").Append(string.IsNullOrEmpty(tab.IdMso) ? "id=\"" + tab.Id + "\"" : "idMso=\"" + tab.IdMso + "\"")
                    .Append(" getLabel=\"getLabel_Callback\" getVisible=\"getVisible_Callback\">").Append(Environment.NewLine);
                foreach (var control in tab.Controls)
                    AppendControlXml(xml, control);
                xml.Append("</tab>").Append(Environment.NewLine);
            }
            xml.Append("</tabs>").Append(Environment.NewLine).Append("</ribbon>").Append(Environment.NewLine).Append("</customUI>");
            return xml.ToString();
        }

        private static void AppendControlXml(StringBuilder xml, ADXRibbonCustomControl control)
        {
            var element = control is ADXRibbonGroup ? "group"
                : control is ADXRibbonMenu menu ? (menu.Dynamic ? "dynamicMenu" : "menu")
                : control is ADXRibbonMenuSeparator ? "menuSeparator"
                : control is ADXRibbonButton button && button.ToggleButton ? "toggleButton"
                : "button";
            xml.Append('<').Append(element).Append(" id=\"").Append(control.Id).Append('"');
            if (element == "menuSeparator")
            {
                xml.Append("/>").Append(Environment.NewLine);
                return;
            }
            xml.Append(" getLabel=\"getLabel_Callback\" getVisible=\"getVisible_Callback\" getEnabled=\"getEnabled_Callback\"");
            if (element == "toggleButton")
                xml.Append(" getPressed=\"getPressed_Callback\"");
            if (element == "dynamicMenu")
                xml.Append(" getContent=\"getContent_Callback\"");
            if (element == "button" || element == "toggleButton")
            {
                xml.Append(" onAction=\"onAction_Callback\"/>").Append(Environment.NewLine);
                return;
            }
            xml.Append('>').Append(Environment.NewLine);
            if (element != "dynamicMenu")
            {
                foreach (var child in control.Controls)
                    AppendControlXml(xml, child);
            }
            xml.Append("</").Append(element).Append('>').Append(Environment.NewLine);
        }

        /// <summary>The ribbon as the add-in sees it after loading: invalidating it asks every callback again.</summary>
        private sealed class RibbonUI : IRibbonUI
        {
            private readonly ADXAddinModule _module;

            public RibbonUI(ADXAddinModule module)
            {
                _module = module;
            }

            public void Invalidate()
            {
                _module.RaiseRibbonInvalidated();
            }

            public void InvalidateControl(string controlId)
            {
                _module.RibbonControls().FirstOrDefault(control => control.Id == controlId)?.Invalidate();
            }
        }
    }
}
