/*
 * Runs the service availability test, logs each status message at error or info level according to
 * its level, and collects every message, one per line, into ResultMessage. If the overall result
 * is Fail, it shows a dialog through the Dispatcher. The dialog is ErrorForm when one is assigned,
 * otherwise a form built from ResultMessage.
 */
using System;
using System.Text;
using System.Windows.Threading;
using Ninject;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Elvilia.Office.Diagnostics;
using Elvilia.Office.Diagnostics.Network;
using Elvilia.Office.Outlook.Addin.Presentation;
using Elvilia.Presentation;

namespace Elvilia.Office.Outlook.Addin.Contexts.Diagnostics
{
    class ServiceAvailabilityTestContext : ContextBase
    {
        [Inject]
        public ServiceAvailabilityTest Test { get; set; }

        [Inject]
        public Dispatcher Dispatcher { get; set; }

        public string ResultMessage { get; private set; }

        internal IDialogWindow ErrorForm { get; set; }

        public override void Execute()
        {
            Test.ThrowInvalidOperationIfNull("AvailabilityTest must not be null");

            var messageBuilder = new StringBuilder();

            // Each message is followed by CRLF, so statuses "A" and "B" produce "A\r\nB\r\n".
            EventHandler<StatusChangedEventArgs> appendMessage = Safe.Wrap<StatusChangedEventArgs>((s, e) =>
            {
                if (e.NewStatus.Level == TestResult.Fail)
                {
                    Logger.Error(e.NewStatus.Message);
                }
                else
                {
                    Logger.Info(e.NewStatus.Message);
                }

                messageBuilder.Append(e.NewStatus.Message);
                messageBuilder.Append("\r\n");
            });

            Test.StatusChanged += appendMessage;
            Test.Run();
            // ResultMessage must be set before the dialog step, because BuildForm reads it for the
            // form's detail text.
            ResultMessage = messageBuilder.ToString();

            if (Test.Result == TestResult.Fail)
            {
                Logger.Error("ElviliaAvailabilityTest failed.");
                Safe.Invoke(Dispatcher,() =>
                {
                    var form = ErrorForm ?? BuildForm();
                    form.ShowDialog();
                });
            }
        }

        private IDialogWindow BuildForm()
        {
            return new VerboseErrorForm("Elvilia Service Availability Test",
                "Elvilia has detected a problem with your network. Elvilia may not function correctly until the problem is resolved.  Please contact your IT with the following information in order to resolve the issue.",
                ResultMessage);
        }
    }
}
