namespace Elvilia.Installer
{
    public enum InstallResult
    {
        // First, so that a run which never sets its result does not read as a success.
        OtherError,
        Success,
        AlreadyInstalled,
        PrivilegeError,
        Cancelled
    }
}
