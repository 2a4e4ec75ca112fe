// Stand-in for Outlook as the add-in's host (a host program, not rebuilt): the commands a user gives it,
// each done on the Outlook stand-in as Outlook would do it, and what the add-in did in answer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Application = System.Windows.Forms.Application;
using AddinExpress.MSO;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
using Elvilia.Data.Settings;
using Elvilia.Office.Contexts;
using Elvilia.Services;
using Elvilia.StateMachine;
using Elvilia.Office.Outlook.Addin;
using Elvilia.Office.Outlook.Addin.Wrappers;
using Elvilia.Office.Wrappers;
using Microsoft.Office.Interop.Outlook;
using NLog;
using NLog.Config;
using NLog.Targets;
using Exception = System.Exception;

namespace Elvilia.Stubs.OutlookHost
{
    internal class Host
    {
        private const string Help =
            "explorer                      open the Inbox in an explorer\n" +
            "receive FROM | SUBJECT [| HTML]  a mail arrives in the Inbox\n" +
            "answer [N]                    the N-th mail sent (1 = the last) is answered: the answer arrives in its conversation\n" +
            "signin CODE                   sign in with the code the sign-in page shows (in place of the onboarding window)\n" +
            "select N                      select the N-th mail of the Inbox (1 = newest) in the explorer\n" +
            "open N                        open the N-th mail of the Inbox in a window\n" +
            "compose [TO] [| SUBJECT]      open a new mail\n" +
            "reply                         reply inline to the selected mail\n" +
            "appointment [SUBJECT]         open a new appointment; meeting ATTENDEE [| SUBJECT] a new meeting\n" +
            "ribbon [CONTROL ...]          the ribbon of the active window: label, visible, enabled, pressed\n" +
            "click CONTROL                 click a ribbon control (field name or id) in the active window\n" +
            "menu CONTROL                  open a dynamic menu and list its items\n" +
            "item                          the active item: subject, recipients, HTML; sent: the last mail sent\n" +
            "format html|plain|rich        choose the active mail's message format\n" +
            "template ID | SUBJECT | HTML   pick a template, in place of the templates window\n" +
            "availability START [| START]  pick free hours (yyyy-MM-dd HH:mm), in place of the availability window\n" +
            "link URL | TEXT               fill the tracked-link window and press OK\n" +
            "file PATH                     attach a tracked file, in place of the file dialog\n" +
            "send | close | windows | wait SECONDS | quit";

        private readonly string _email;
        private readonly TextWriter _out;
        private readonly MemoryTarget _log = new MemoryTarget { Layout = "${level}|${logger}|${message}${onexception:|${exception:format=message}}" };
        private ApplicationClass _outlook;
        private ElviliaAddinModule _module;
        private ExplorerClass _explorer;
        private readonly HashSet<Form> _forms = new HashSet<Form>();

        public Host(string email, TextWriter output)
        {
            _email = email;
            _out = output;
        }

        private MAPIFolderClass Inbox
        {
            get { return _outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderInbox); }
        }

        /// <summary>The window a click acts in: the last window activated that is still open.</summary>
        private object ActiveWindow
        {
            // An open inspector, as ActiveInspector gives it, always wins over the explorer here,
            // whichever was activated last, whereas Outlook's own Application.ActiveWindow gives
            // the window that is in front.
            get { return (object)_outlook.ActiveInspector() ?? _outlook.ActiveExplorer(); }
        }

        /// <summary>What Outlook does when it starts with the add-in installed.</summary>
        public void Start()
        {
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            config.AddRule(LogLevel.Info, LogLevel.Fatal, _log);
            LogManager.Configuration = config;

            _outlook = new ApplicationClass();
            _outlook.Session.AddAccount(_email.Split('@')[0], _email, OlAccountType.olExchange);
            _module = new ElviliaAddinModule();
            _module.Startup(_outlook);
            _out.WriteLine("Outlook started for {0} with the add-in; `help` lists the commands", _email);
            Report();
        }

        /// <summary>Does one command; false when the user quits.</summary>
        public bool Run(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0].ToLowerInvariant())
                {
                    case "": return true;
                    case "help": _out.WriteLine(Help); return true;
                    case "quit": return false;
                    case "explorer":
                        _explorer = Inbox.GetExplorer();
                        _explorer.Display();
                        break;
                    case "receive":
                        var parts = Parts(rest, 3);
                        Receive(parts[0], parts[1], parts[2]);
                        break;
                    case "answer":
                        Answer(rest.Length > 0 ? int.Parse(rest) : 1);
                        break;
                    case "signin":
                        // Stands in for the onboarding window, a WPF window that does not run here: its
                        // sign-in page trades the code for the user's tokens, and the add-in stores them
                        // and moves its state machine to Authenticated, which starts its work for the user.
                        SettingsManager.Instance.UpdateUser(new UserService().PostValidate(_email, rest));
                        _module.Kernel.Get<ElviliaStateMachine>().Fire(Triggers.Authenticate);
                        break;
                    case "select":
                        Explorer().ClearSelection();
                        Explorer().AddToSelection(InboxMail(rest));
                        break;
                    case "open":
                        InboxMail(rest).Display();
                        break;
                    case "compose":
                        var compose = Parts(rest, 2);
                        var mail = (MailItemClass)_outlook.CreateItem(OlItemType.olMailItem);
                        mail.HTMLBody = "<html><body></body></html>";
                        if (compose[0].Length > 0) mail.Recipients.Add(compose[0]);
                        mail.Subject = compose[1];
                        mail.Display();
                        break;
                    case "reply":
                        var selected = ((SelectionClass)Explorer().Selection).Count > 0 ? Explorer().Selection[1] as MailItemClass : null;
                        if (selected == null) throw new InvalidOperationException("select a mail first");
                        Explorer().StartInlineResponse(selected.Reply());
                        break;
                    case "appointment":
                    case "meeting":
                        var meeting = Parts(rest, 2);
                        var appointment = (AppointmentItemClass)_outlook.CreateItem(OlItemType.olAppointmentItem);
                        appointment.Start = DateTime.Now.Date.AddDays(1).AddHours(10);
                        appointment.End = appointment.Start.AddHours(1);
                        appointment.Subject = words[0] == "meeting" ? meeting[1] : rest;
                        if (words[0] == "meeting")
                        {
                            appointment.MeetingStatus = OlMeetingStatus.olMeeting;
                            appointment.Recipients.Add(meeting[0]);
                        }
                        appointment.Display();
                        break;
                    case "ribbon":
                        PrintRibbon(rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries));
                        break;
                    case "click":
                        ((ADXRibbonButton)Control(rest)).Click(ActiveWindow);
                        break;
                    case "menu":
                        foreach (var control in ((ADXRibbonMenu)Control(rest)).Create(ActiveWindow))
                            _out.WriteLine("  {0} \"{1}\"", control.Id, control.GetLabel(ActiveWindow));
                        break;
                    case "item":
                        PrintItem(ActiveItem());
                        break;
                    case "sent":
                        PrintItem(_outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items.Cast<MailItemClass>().Last());
                        break;
                    case "format":
                        Format(rest);
                        break;
                    case "template":
                        // Stands in for the templates window, a WPF window that does not run here: its
                        // page hands over the template picked, and the window's TemplateInsert handler
                        // inserts it through the wrapper of the window it was opened from.
                        var picked = Parts(rest, 3);
                        var template = new Template { TemplateId = int.Parse(picked[0]), Subject = picked[1],
                            Bodies = new Bodies { UnsafeHtml = System.Net.WebUtility.HtmlEncode(picked[2]) } };
                        if (ActiveWindow is Inspector templateInspector)
                        {
                            if (templateInspector.CurrentItem is AppointmentItem)
                                _module.InspectorWrapperManager.GetAppointmentInspectorWrapper(templateInspector).InsertTemplate(template);
                            else
                                _module.InspectorWrapperManager.GetMailComposeInspectorWrapper(templateInspector).InsertTemplate(template);
                        }
                        else
                            _module.ExplorerWrapperManager.GetExplorerWrapper(Explorer()).InsertTemplate(template);
                        break;
                    case "availability":
                        // Stands in for the availability window (WPF): its page hands over the hours picked.
                        var times = Parts(rest, 10).Where(p => p.Length > 0).Select(p => DateTime.Parse(p).ToUniversalTime())
                            .Select(start => new AppointmentModel { StartTimeUtc = start, EndTimeUtc = start.AddHours(1) }).ToArray();
                        if (ActiveWindow is Inspector availabilityInspector)
                            _module.InspectorWrapperManager.GetMailComposeInspectorWrapper(availabilityInspector).InsertAvailability(times);
                        else
                            _module.ExplorerWrapperManager.GetExplorerWrapper(Explorer()).InsertAvailability(times);
                        break;
                    case "link":
                        // Stands in for the tracked-link window (WPF): the context the wrapper hands it,
                        // filled and run as its OK button does.
                        var link = Parts(rest, 2);
                        var linkWrappers = ComposeWrappers();
                        new CreateTrackedLinkContext
                        {
                            TrackId = SettingsManager.Instance.User.TrackId,
                            InspectorWrapper = linkWrappers.Item1,
                            ExplorerWrapper = linkWrappers.Item2,
                            MailItemWrapper = linkWrappers.Item3,
                            Index = linkWrappers.Item3.WordEditor.Hyperlinks.Count,
                            Url = link[0],
                            DisplayText = link[1],
                        }.Execute();
                        break;
                    case "file":
                        // Stands in for the file dialog of the tracked-file click (and for a presentation's
                        // options window, WPF): the click's context runs with the file chosen.
                        var fileWrappers = ComposeWrappers();
                        new CreateTrackedAttachmentContext
                        {
                            TrackId = SettingsManager.Instance.User.TrackId,
                            CapabilitySet = SettingsManager.Instance.User.CapabilitySet,
                            InspectorWrapper = fileWrappers.Item1,
                            ExplorerWrapper = fileWrappers.Item2,
                            MailItemWrapper = fileWrappers.Item3,
                            FileInfo = new FileInfo(rest),
                        }.ExecuteAsync().Wait();
                        break;
                    case "send":
                        var item = ActiveItem();
                        if (item is MailItemClass sent) sent.Send(); else ((AppointmentItemClass)item).Send();
                        break;
                    case "close":
                        _outlook.ActiveInspector()?.Close(OlInspectorClose.olSave);
                        break;
                    case "windows":
                        foreach (Form form in Application.OpenForms)
                            _out.WriteLine("  window \"{0}\" ({1}){2}", form.Text, form.GetType().Name, form.Visible ? "" : " hidden");
                        break;
                    case "wait":
                        // As Outlook's UI thread does while idle: it runs what is queued on its
                        // dispatcher (what the add-in marshals to it) and its window messages.
                        var until = DateTime.Now.AddSeconds(double.Parse(rest));
                        while (DateTime.Now < until)
                        {
                            var frame = new System.Windows.Threading.DispatcherFrame();
                            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background,
                                new Action(() => frame.Continue = false));
                            System.Windows.Threading.Dispatcher.PushFrame(frame);
                            Application.DoEvents();
                            System.Threading.Thread.Sleep(50);
                        }
                        break;
                    default:
                        _out.WriteLine("unknown command; `help` lists them");
                        return true;
                }
            }
            catch (System.Exception e)
            {
                _out.WriteLine("error: {0}", e.Message);
            }
            Report();
            return true;
        }

        /// <summary>What Outlook does when the user closes it.</summary>
        public void Quit()
        {
            _module.Shutdown();
            _outlook.Quit();
            Report();
            _out.WriteLine("Outlook closed");
        }

        private void Receive(string from, string subject, string html)
        {
            var mail = (MailItemClass)_outlook.CreateItem(OlItemType.olMailItem);
            mail.Sender = _outlook.Session.ResolveAddress(from);
            mail.Subject = subject;
            mail.HTMLBody = "<html><body>" + (html ?? "") + "</body></html>";
            mail.Recipients.Add(_email);
            mail.Deliver(Inbox);
        }

        /// <summary>
        /// The first recipient of the N-th mail sent (1 = the last) answers it; Outlook threads the answer
        /// into that mail's conversation, one level deeper.
        /// </summary>
        private void Answer(int number)
        {
            var sent = _outlook.Session.GetDefaultFolder(OlDefaultFolders.olFolderSentMail).Items.Cast<MailItemClass>().Reverse().ElementAt(number - 1);
            var answer = sent.Reply();
            answer.Sender = ((RecipientsClass)sent.Recipients)[1].AddressEntry;
            answer.Deliver(Inbox);
        }

        /// <summary>The parts of "a | b | c", trimmed; missing parts are empty.</summary>
        private static string[] Parts(string text, int count)
        {
            var parts = text.Split(new[] { '|' }, count).Select(p => p.Trim()).ToList();
            while (parts.Count < count)
                parts.Add("");
            return parts.ToArray();
        }

        private ExplorerClass Explorer()
        {
            return _explorer ?? throw new InvalidOperationException("open the explorer first");
        }

        private MailItemClass InboxMail(string number)
        {
            var mails = Inbox.Items.Cast<object>().OfType<MailItemClass>().OrderByDescending(m => m.ReceivedTime).ToList();
            return mails[int.Parse(number) - 1];
        }

        private object ActiveItem()
        {
            var inspector = _outlook.ActiveInspector();
            if (inspector != null)
                return inspector.CurrentItem;
            return Explorer().ActiveInlineResponse ?? throw new InvalidOperationException("no open item");
        }

        private ADXRibbonCustomControl Control(string name)
        {
            return _module.FindRibbonControl(name) ?? throw new InvalidOperationException("no ribbon control " + name);
        }

        private void PrintRibbon(string[] names)
        {
            var window = ActiveWindow;
            var controls = names.Length > 0 ? names.Select(Control) : TabsOf(window).SelectMany(Descendants).Where(c => c is ADXRibbonButton || c is ADXRibbonMenu).Distinct();
            foreach (var control in controls)
            {
                var button = control as ADXRibbonButton;
                _out.WriteLine("  {0} \"{1}\" visible={2} enabled={3}{4}", _module.NameOf(control) ?? control.Id, control.GetLabel(window),
                    control.GetVisible(window), control.GetEnabled(window), button != null && button.ToggleButton ? " pressed=" + button.GetPressed(window) : "");
            }
        }

        /// <summary>The module's tabs that Outlook shows in this window.</summary>
        private IEnumerable<ADXRibbonTab> TabsOf(object window)
        {
            var tabs = _module.RibbonControls().OfType<ADXRibbonTab>();
            if (window is Inspector inspector)
            {
                var ribbon = inspector.CurrentItem is AppointmentItem ? ADXRibbons.msrOutlookAppointment
                    : ((MailItem)inspector.CurrentItem).Sent ? ADXRibbons.msrOutlookMailRead : ADXRibbons.msrOutlookMailCompose;
                return tabs.Where(t => (t.Ribbons & ribbon) != 0);
            }
            var shown = ((ExplorerClass)window).ActiveInlineResponse != null ? new[] { "TabMail", "TabComposeTools" } : new[] { "TabMail" };
            return tabs.Where(t => (t.Ribbons & ADXRibbons.msrOutlookExplorer) != 0 && shown.Contains(t.IdMso));
        }

        /// <summary>The controls Outlook shows under this one: those inside a hidden one are not.</summary>
        private IEnumerable<ADXRibbonCustomControl> Descendants(ADXRibbonCustomControl control)
        {
            return control.Controls.Where(c => c.GetVisible(ActiveWindow)).SelectMany(c => new[] { c }.Concat(Descendants(c)));
        }

        /// <summary>The wrappers a ribbon click on the active mail uses: its compose window's, or the
        /// explorer's for an inline reply, and the mail's own.</summary>
        private Tuple<MailComposeInspectorWrapper, ExplorerWrapper, MailItemWrapper> ComposeWrappers()
        {
            var inspector = ActiveWindow as Inspector;
            return Tuple.Create(inspector != null ? _module.InspectorWrapperManager.GetMailComposeInspectorWrapper(inspector) : null,
                inspector == null ? _module.ExplorerWrapperManager.GetExplorerWrapper(Explorer()) : null,
                _module.MailItemWrapperManager.GetWrapper((MailItem)ActiveItem(), false));
        }

        /// <summary>Chooses a message format as the user does in the ribbon: the add-in's repurposed
        /// command runs first and may cancel; otherwise the item takes the format.</summary>
        private void Format(string format)
        {
            var formats = new Dictionary<string, OlBodyFormat> { { "html", OlBodyFormat.olFormatHTML }, { "plain", OlBodyFormat.olFormatPlain }, { "rich", OlBodyFormat.olFormatRichText } };
            var command = (ADXRibbonCommand)Control("MessageFormat" + (format == "html" ? "HTML" : format == "plain" ? "PlainText" : "RichText") + "Command");
            if (command.Execute(ActiveWindow))
                _out.WriteLine("  the add-in kept the format");
            else
                ((MailItemClass)ActiveItem()).BodyFormat = formats[format];
        }

        private void PrintItem(object item)
        {
            var mail = item as MailItemClass;
            var appointment = item as AppointmentItemClass;
            var recipients = mail != null ? mail.Recipients : appointment.Recipients;
            _out.WriteLine("  subject: {0}", mail != null ? mail.Subject : appointment.Subject);
            foreach (Recipient recipient in recipients)
                _out.WriteLine("  {0}: {1}", (OlMailRecipientType)recipient.Type, recipient.Address ?? recipient.Name);
            if (mail != null)
                foreach (var attachment in ((AttachmentsClass)mail.Attachments).Cast<AttachmentClass>())
                    _out.WriteLine("  attachment: {0} ({1} bytes)", attachment.FileName, attachment.Content.Length);
            _out.WriteLine("  html: {0}", ((ItemClass)item).HTMLBody);
        }

        /// <summary>Prints what the add-in logged and the windows it opened since the last command.</summary>
        private void Report()
        {
            foreach (var line in _log.Logs.ToList())
                _out.WriteLine("  log: " + line);
            _log.Logs.Clear();
            foreach (var form in Application.OpenForms.Cast<Form>().Where(_forms.Add).ToList())
                _out.WriteLine("  window opened: \"{0}\" ({1})", form.Text, form.GetType().Name);
        }
    }
}
