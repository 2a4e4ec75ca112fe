/*
 * Exposes only the pressed state of a track-email toggle in a mail compose window.
 */
namespace Elvilia.Office.Wrappers
{
    public interface IMailComposeInspectorWrapper
    {
        bool IsTrackEmailToggleButtonPressed { get; set; }
    }
}
