using System;
using Ninject;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Office.Diagnostics;
using Elvilia.Office.Diagnostics.Install;

namespace Elvilia.Office.Outlook.Addin.Contexts.Diagnostics
{
    /// <summary>
    /// Reads the load times Outlook recorded for the add-in and logs them. Outlook disables an
    /// add-in that loads slowly, so a load time over the limit is logged as an error.
    /// </summary>
    public class AddinLoadTimeTestContext : ContextBase
    {
        [Inject]
        public AddinLoadTimeTest AddinLoadTimeTest { get; set; }

        public override void Execute()
        {
            AddinLoadTimeTest.ThrowInvalidOperationIfNull("AddinLoadTimeTest cannot be null");

            AddinLoadTimeTest.StatusChanged += LogStatus;
            try
            {
                AddinLoadTimeTest.Run();
            }
            finally
            {
                AddinLoadTimeTest.StatusChanged -= LogStatus;
            }

            Logger.Info("Add-in load time test result: {0}", AddinLoadTimeTest.Result);
        }

        private void LogStatus(object sender, StatusChangedEventArgs e)
        {
            try
            {
                if (e.NewStatus.Level == TestResult.Fail)
                {
                    Logger.Error(e.NewStatus.Message);
                }
                else
                {
                    Logger.Info(e.NewStatus.Message);
                }
            }
            catch (Exception exception)
            {
                Logger.Error(exception);
            }
        }
    }
}
