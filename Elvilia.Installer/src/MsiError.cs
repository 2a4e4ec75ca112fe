namespace Elvilia.Installer
{
    /// <summary>
    /// The Windows Installer exit codes of msiexec that the installer tells apart or returns itself.
    /// </summary>
    public enum MsiError
    {
        ERROR_SUCCESS = 0,
        ERROR_INSTALL_FAILURE = 1603,
        ERROR_INSTALL_ALREADY_RUNNING = 1618,
        ERROR_INSTALL_PACKAGE_REJECTED = 1625,
        ERROR_PRODUCT_VERSION = 1638,
        ERROR_INVALID_COMMAND_LINE = 1639,
        ERROR_SUCCESS_REBOOT_REQUIRED = 3010
    }
}
