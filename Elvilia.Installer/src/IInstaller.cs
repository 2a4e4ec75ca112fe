using System;

namespace Elvilia.Installer
{
    /// <summary>
    /// One run of the installer: the update, the embedded install or uninstall, or a single msiexec call.
    /// </summary>
    public interface IInstaller
    {
        InstallResult Execute();

        InstallResult Result { get; }

        /// <summary>
        /// The process exit code of the run; Windows Installer's codes (<see cref="MsiError"/>) where msiexec ran.
        /// </summary>
        int ExitCode { get; }

        /// <summary>
        /// The product version present after the run, or null when none is installed.
        /// </summary>
        Version InstalledVersion { get; }
    }
}
