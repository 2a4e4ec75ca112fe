/*
 * Wraps an Outlook Explorer, exposing the raw Explorer, its selected mail item and the pressed
 * state of a track-email toggle.
 */
using Microsoft.Office.Interop.Outlook;

namespace Elvilia.Office.Wrappers
{
    public interface IExplorerWrapper
    {
        MailItem GetSelectedMailItem();
        Explorer Inner { get; }

        bool IsTrackEmailToggleButtonPressed { get; set; }
    }
}
