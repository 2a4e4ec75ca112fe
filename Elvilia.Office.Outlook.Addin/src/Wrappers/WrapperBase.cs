/*
 * Gives every wrapper a logger named after its concrete type, plus a shared exception hook.
 * HandleWrapperException reacts only to a FileNotFoundException whose file name mentions the Word
 * interop assembly. In that case it tells the user to repair Office and, on OK, opens a help
 * topic. Every other exception passes through it with no effect, so callers log those themselves.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Windows.Forms;
using NLog;
using Elvilia.Config;

namespace Elvilia.Office.Outlook.Addin.Wrappers
{
    [ExcludeFromCodeCoverage]
    public abstract class WrapperBase
    {
        protected Logger Logger { get; private set; }
        protected WrapperBase()
        {
            // GetType returns the runtime type, so a subclass such as AppointmentInspectorWrapper
            // logs under its own name.
            Logger = LogManager.GetLogger(GetType().Name);
        }

        protected virtual void HandleWrapperException(Exception e)
        {
            var fileNotFoundException = e as FileNotFoundException;
            if (fileNotFoundException != null)
            {
                // A missing Word interop assembly is the only case that reaches the user; other
                // missing files are ignored here.
                if (fileNotFoundException.FileName.Contains("Microsoft.Office.Interop.Word"))
                {
                    // Office wasn't installed correctly/completely so let the user know what the deal is
                    Logger.Info("Showing user warning to repair Office");
                    if (MessageBox.Show("Elvilia detected something wrong with your Office installation. Please " +
                                        "repair your Office installation to use Elvilia.\r\n\r\nClick OK to get " +
                                        "instructions on how to do this.",
                            "Elvilia - Office Installation Error", MessageBoxButtons.OK, MessageBoxIcon.Hand)
                            == DialogResult.OK)
                    {
                        // Opens the ErrorInstalling help topic through the configured help URL format in the
                        // default browser.
                        System.Diagnostics.Process.Start(string.Format(UrlConfig.HelpTopicUrlFormat, (int)UrlConfig.HelpTopicId.ErrorInstalling));
                    }
                }
            }
        }
    }
}
