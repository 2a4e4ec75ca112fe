// Stand-in for Add-in Express, the add-in's host inside Outlook, which cannot be had here. The
// ribbon controls: tabs, groups, buttons, menus (static or built when opened), separators and
// repurposed built-in commands. Nothing is drawn; the host asks a control for a property in a
// window (GetProperty, which raises PropertyChanging as the ribbon's callbacks do), clicks it
// (Click, raising OnClick), opens a menu (Create, raising OnCreate) or runs a command (Execute).
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Threading;

namespace AddinExpress.MSO
{
    /// <summary>The ribbon a control is on: the window the user acted in (an Outlook Explorer or Inspector), its Id and Tag.</summary>
    public interface IRibbonControl
    {
        object Context { get; }

        string Id { get; }

        string Tag { get; }
    }

    public interface IRibbonUI
    {
        /// <summary>Asks every control's callbacks again.</summary>
        void Invalidate();

        void InvalidateControl(string ControlID);
    }

    /// <summary>The ribbons of Outlook's windows a tab can be on.</summary>
    [Flags]
    public enum ADXRibbons
    {
        msrOutlookMailRead = 0x1,
        msrOutlookMailCompose = 0x2,
        msrOutlookAppointment = 0x4,
        msrOutlookMeetingRequestRead = 0x8,
        msrOutlookMeetingRequestSend = 0x10,
        msrOutlookExplorer = 0x20
    }

    /// <summary>The properties a ribbon callback asks for; Checked is a toggle button's pressed state.</summary>
    public enum ADXRibbonControlPropertyType
    {
        Label,
        Visible,
        Enabled,
        Checked,
        Screentip,
        Supertip,
        Image
    }

    public enum ADXRibbonXControlSize
    {
        Regular,
        Large
    }

    /// <summary>Which kind of built-in control a command repurposes.</summary>
    public enum ADXRibbonCommandTarget
    {
        NonToggleButton,
        ToggleButton
    }

    public delegate void ADXRibbonOnAction_EventHandler(object sender, IRibbonControl control, bool pressed);

    public delegate void ADXRibbonCommandOnAction_EventHandler(object sender, IRibbonControl control, bool pressed, ADXCancelEventArgs e);

    public delegate void ADXRibbonPropertyChanging_EventHandler(object sender, ADXRibbonPropertyChangingEventArgs e);

    public delegate void ADXRibbonCreateMenu_EventHandler(object sender, ADXRibbonCreateMenuEventArgs e);

    public class ADXCancelEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    /// <summary>A ribbon callback asking for a property: Value comes with the designer's value, and a handler may change it.</summary>
    public class ADXRibbonPropertyChangingEventArgs : EventArgs
    {
        public ADXRibbonPropertyChangingEventArgs(ADXRibbonControlPropertyType propertyType, object value, object context)
        {
            PropertyType = propertyType;
            Value = value;
            Context = context;
        }

        public ADXRibbonControlPropertyType PropertyType { get; }

        public object Value { get; set; }

        /// <summary>The window whose ribbon asks (an Outlook Explorer or Inspector).</summary>
        public object Context { get; }
    }

    /// <summary>A dynamic menu being opened: handlers fill it anew.</summary>
    public class ADXRibbonCreateMenuEventArgs : EventArgs
    {
        private readonly ADXRibbonMenu _menu;

        public ADXRibbonCreateMenuEventArgs(ADXRibbonMenu menu, object context)
        {
            _menu = menu;
            Context = context;
        }

        public object Context { get; }

        /// <summary>Takes every item off the menu.</summary>
        public void Clear()
        {
            _menu.Controls.Clear();
        }

        public void AddControl(ADXRibbonCustomControl control)
        {
            _menu.Controls.Add(control);
        }
    }

    /// <summary>The items of a tab, group or menu, in order.</summary>
    public class ADXRibbonControls : Collection<ADXRibbonCustomControl>
    {
    }

    /// <summary>
    /// What every ribbon control has: an Id (unique; a new control gets one of its own), the
    /// designer's values of the properties the ribbon asks for, its items, and PropertyChanging.
    /// </summary>
    [DesignTimeVisible(false), ToolboxItem(false)]
    public abstract class ADXRibbonCustomControl : Component
    {
        private static int _created;

        protected ADXRibbonCustomControl()
        {
            Id = "adx" + GetType().Name.Replace("ADXRibbon", string.Empty) + Interlocked.Increment(ref _created);
        }

        protected ADXRibbonCustomControl(IContainer container) : this()
        {
            container?.Add(this);
        }

        public string Id { get; set; }

        /// <summary>A number the add-in keeps with the control.</summary>
        public int Tag { get; set; }

        public string Caption { get; set; }

        public bool Visible { get; set; } = true;

        public bool Enabled { get; set; } = true;

        public string ScreenTip { get; set; }

        public string SuperTip { get; set; }

        /// <summary>The window of the latest callback, click or menu opening on this control.</summary>
        public object Context { get; private set; }

        public ADXRibbonControls Controls { get; } = new ADXRibbonControls();

        public event ADXRibbonPropertyChanging_EventHandler PropertyChanging;

        /// <summary>Host side: raised when the add-in invalidates the control.</summary>
        public event EventHandler Invalidated;

        /// <summary>Asks the control's callbacks again (in the host: raises Invalidated).</summary>
        public void Invalidate()
        {
            Invalidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Raises PropertyChanging for the property in the window given, with the value passed in;
        /// value then holds what the handlers left. The index is that of a list item, -1 for none.
        /// </summary>
        public void DoChangeProperty(ADXRibbonControlPropertyType propertyType, ref object value, object context, int index)
        {
            var handler = PropertyChanging;
            if (handler == null)
                return;
            var e = new ADXRibbonPropertyChangingEventArgs(propertyType, value, context);
            ADXAddinModule.Raise(() => handler(this, e));
            value = e.Value;
        }

        /// <summary>
        /// Host side, a ribbon callback: the property as the ribbon of the window given shows it,
        /// that is the designer's value as PropertyChanging leaves it. The window becomes the
        /// Context of the control and of its items.
        /// </summary>
        public object GetProperty(ADXRibbonControlPropertyType propertyType, object context)
        {
            SetContext(context);
            var value = DesignerValue(propertyType);
            DoChangeProperty(propertyType, ref value, context, -1);
            return value;
        }

        public string GetLabel(object context)
        {
            return GetProperty(ADXRibbonControlPropertyType.Label, context) as string;
        }

        public bool GetVisible(object context)
        {
            return Convert.ToBoolean(GetProperty(ADXRibbonControlPropertyType.Visible, context));
        }

        public bool GetEnabled(object context)
        {
            return Convert.ToBoolean(GetProperty(ADXRibbonControlPropertyType.Enabled, context));
        }

        public string GetScreentip(object context)
        {
            return GetProperty(ADXRibbonControlPropertyType.Screentip, context) as string;
        }

        public override string ToString()
        {
            return GetType().Name + " " + Id + (Caption == null ? string.Empty : " \"" + Caption + "\"");
        }

        /// <summary>The designer's value of a property, before any handler sees it.</summary>
        protected virtual object DesignerValue(ADXRibbonControlPropertyType propertyType)
        {
            switch (propertyType)
            {
                case ADXRibbonControlPropertyType.Label:
                    return Caption;
                case ADXRibbonControlPropertyType.Visible:
                    return Visible;
                case ADXRibbonControlPropertyType.Enabled:
                    return Enabled;
                case ADXRibbonControlPropertyType.Screentip:
                    return ScreenTip;
                case ADXRibbonControlPropertyType.Supertip:
                    return SuperTip;
                default:
                    return null;
            }
        }

        protected internal void SetContext(object context)
        {
            Context = context;
            foreach (var control in Controls)
                control.SetContext(context);
        }

        /// <summary>What a click or command hands the add-in about the control.</summary>
        internal IRibbonControl RibbonControl(object context)
        {
            return new RibbonControlInfo(Id, context, Tag.ToString());
        }

        private sealed class RibbonControlInfo : IRibbonControl
        {
            public RibbonControlInfo(string id, object context, string tag)
            {
                Id = id;
                Context = context;
                Tag = tag;
            }

            public object Context { get; }

            public string Id { get; }

            public string Tag { get; }
        }
    }

    /// <summary>A tab: one of Outlook's own (IdMso) or the add-in's, on the ribbons of the windows given.</summary>
    public class ADXRibbonTab : ADXRibbonCustomControl
    {
        public ADXRibbonTab()
        {
        }

        public ADXRibbonTab(IContainer container) : base(container)
        {
        }

        public string IdMso { get; set; }

        public ADXRibbons Ribbons { get; set; }
    }

    public class ADXRibbonGroup : ADXRibbonCustomControl
    {
        public ADXRibbonGroup()
        {
        }

        public ADXRibbonGroup(IContainer container) : base(container)
        {
        }

        public string IdMso { get; set; }

        public object Glyph { get; set; }

        public Color ImageTransparentColor { get; set; }
    }

    /// <summary>A button, or a toggle button whose pressed state the ribbon asks for as Checked.</summary>
    public class ADXRibbonButton : ADXRibbonCustomControl
    {
        public ADXRibbonButton()
        {
        }

        public ADXRibbonButton(IContainer container) : base(container)
        {
        }

        /// <summary>The image; a Bitmap, or whatever the add-in's resources hold for it.</summary>
        public object Glyph { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXRibbonXControlSize Size { get; set; }

        public bool ToggleButton { get; set; }

        /// <summary>The designer's pressed state of a toggle button; a click sets it to the state it clicked into.</summary>
        public bool Pressed { get; set; }

        public event ADXRibbonOnAction_EventHandler OnClick;

        /// <summary>Host side: the pressed state the ribbon of that window shows (Checked through PropertyChanging).</summary>
        public bool GetPressed(object context)
        {
            return Convert.ToBoolean(GetProperty(ADXRibbonControlPropertyType.Checked, context));
        }

        /// <summary>
        /// Host side, the user clicking the button in the window given: raises OnClick. A toggle
        /// button goes to the state opposite the one its window shows, and OnClick gets that state.
        /// </summary>
        public void Click(object context)
        {
            var pressed = ToggleButton && !GetPressed(context);
            if (ToggleButton)
                Pressed = pressed;
            SetContext(context);
            var handler = OnClick;
            if (handler != null)
                ADXAddinModule.Raise(() => handler(this, RibbonControl(context), pressed));
        }

        protected override object DesignerValue(ADXRibbonControlPropertyType propertyType)
        {
            switch (propertyType)
            {
                case ADXRibbonControlPropertyType.Checked:
                    return Pressed;
                case ADXRibbonControlPropertyType.Image:
                    return Glyph;
                default:
                    return base.DesignerValue(propertyType);
            }
        }
    }

    /// <summary>A menu of buttons and separators; a dynamic one is filled by OnCreate each time it opens.</summary>
    public class ADXRibbonMenu : ADXRibbonCustomControl
    {
        public ADXRibbonMenu()
        {
        }

        public ADXRibbonMenu(IContainer container) : base(container)
        {
        }

        public object Glyph { get; set; }

        public Color ImageTransparentColor { get; set; }

        public ADXRibbonXControlSize Size { get; set; }

        public bool Dynamic { get; set; }

        public event ADXRibbonCreateMenu_EventHandler OnCreate;

        /// <summary>
        /// Host side, the user opening the menu in the window given: a dynamic menu raises
        /// OnCreate to be filled. Returns the menu's items as they then are.
        /// </summary>
        public ADXRibbonControls Create(object context)
        {
            SetContext(context);
            var handler = OnCreate;
            if (Dynamic && handler != null)
            {
                var e = new ADXRibbonCreateMenuEventArgs(this, context);
                ADXAddinModule.Raise(() => handler(this, e));
                SetContext(context);
            }
            return Controls;
        }

        protected override object DesignerValue(ADXRibbonControlPropertyType propertyType)
        {
            return propertyType == ADXRibbonControlPropertyType.Image ? Glyph : base.DesignerValue(propertyType);
        }
    }

    public class ADXRibbonMenuSeparator : ADXRibbonCustomControl
    {
        public ADXRibbonMenuSeparator()
        {
        }

        public ADXRibbonMenuSeparator(IContainer container) : base(container)
        {
        }
    }

    /// <summary>Repurposes one of Outlook's built-in commands (IdMso): OnAction runs before it, and may cancel it.</summary>
    public class ADXRibbonCommand : ADXRibbonCustomControl
    {
        public ADXRibbonCommand()
        {
        }

        public ADXRibbonCommand(IContainer container) : base(container)
        {
        }

        public string IdMso { get; set; }

        public ADXRibbonCommandTarget ActionTarget { get; set; }

        public event ADXRibbonCommandOnAction_EventHandler OnAction;

        /// <summary>
        /// Host side, the user running the built-in command in the window given: raises OnAction.
        /// Returns true when a handler cancelled the command (the host then leaves it undone).
        /// </summary>
        public bool Execute(object context, bool pressed = false)
        {
            SetContext(context);
            var handler = OnAction;
            if (handler == null)
                return false;
            var e = new ADXCancelEventArgs();
            ADXAddinModule.Raise(() => handler(this, RibbonControl(context), pressed, e));
            return e.Cancel;
        }
    }
}
