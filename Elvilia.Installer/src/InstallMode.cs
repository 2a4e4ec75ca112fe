/*
 * Tells the embedded installer whether to install or uninstall the MSI.
 */
namespace Elvilia.Installer
{
    public enum InstallMode
    {
        Install,
        Uninstall
    }
}
