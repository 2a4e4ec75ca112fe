// Stand-in for msiexec.exe, Windows Installer's command line, which does not exist here. It reads the
// command line the installer passes ({/qb!|/qf|/qn} {/i|/x} package [PROPERTY=value ...]) as msiexec does
// and exits with Windows Installer's codes: 1639 (ERROR_INVALID_COMMAND_LINE) for a command line it cannot
// read, 1619 (ERROR_INSTALL_PACKAGE_OPEN_FAILED) when the package file is missing, otherwise 0, or the code
// in the environment variable MSIEXEC_EXIT_CODE, which plays an installation that fails there (e.g. 1603,
// or 1618 while another runs, 1625 when policy forbids it). It changes nothing on the machine. On Linux a
// process exit status keeps only the low 8 bits, so a caller here sees a code above 255 modulo 256.
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Elvilia.Stubs.Msiexec
{
    internal static class Program
    {
        private const int ErrorInstallPackageOpenFailed = 1619;
        private const int ErrorInvalidCommandLine = 1639;

        private static int Main(string[] args)
        {
            string action = null, package = null;
            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                if (Regex.IsMatch(arg, @"^[/-]q[nbrf]?[+!-]?$", RegexOptions.IgnoreCase))
                    continue;   // UI level
                if (Regex.IsMatch(arg, @"^[A-Za-z_][A-Za-z0-9_.]*="))
                    continue;   // PROPERTY=value; a value may be empty
                if (action == null && i + 1 < args.Length && Regex.IsMatch(arg, @"^[/-][ix]$", RegexOptions.IgnoreCase))
                {
                    action = arg.Substring(1).ToLowerInvariant() == "i" ? "install" : "uninstall";
                    package = args[++i];
                    continue;
                }
                return Exit(ErrorInvalidCommandLine, "cannot read argument " + arg);
            }
            if (action == null)
                return Exit(ErrorInvalidCommandLine, "no /i or /x package given");
            if (!File.Exists(package))
                return Exit(ErrorInstallPackageOpenFailed, "cannot open package " + package);

            var code = Environment.GetEnvironmentVariable("MSIEXEC_EXIT_CODE");
            return Exit(String.IsNullOrEmpty(code) ? 0 : Int32.Parse(code), action + " " + package);
        }

        private static int Exit(int code, string what)
        {
            Console.Error.WriteLine("msiexec: {0}: exit code {1}", what, code);
            return code;
        }
    }
}
