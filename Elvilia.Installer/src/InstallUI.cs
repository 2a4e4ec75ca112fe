namespace Elvilia.Installer
{
    /// <summary>
    /// How much of its own window msiexec shows: Basic is a progress bar only (/qb!), Full every dialog (/qf),
    /// Silent none (/qn).
    /// </summary>
    public enum InstallUI
    {
        Basic,
        Full,
        Silent
    }
}
