using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.VisualBasic.Devices;
using Microsoft.Win32;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// Facts about the program and the machine it runs on, for the client version header and the
    /// start-up analytics event. Values that cannot be read are left out rather than thrown.
    /// </summary>
    public static class EnvironmentHelper
    {
        /// <summary>
        /// The version of the assembly that holds T, e.g. GetApplicationVersion&lt;Agent&gt;().
        /// </summary>
        public static Version GetApplicationVersion<T>()
        {
            return typeof(T).Assembly.GetName().Version;
        }

        /// <summary>
        /// Major and minor version of the operating system, e.g. "6.1" for Windows 7 or "10.0".
        /// </summary>
        public static string OSVersionString
        {
            get
            {
                var version = Environment.OSVersion.Version;
                return string.Format("{0}.{1}", version.Major, version.Minor);
            }
        }

        /// <summary>
        /// The version of the installed Internet Explorer engine, which Office and WinForms web
        /// views render with; null when it is not installed.
        /// </summary>
        public static Version GetBrowserVersion()
        {
            using (var key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer"))
            {
                if (key == null)
                    return null;

                // Since IE 10 "Version" stays at 9.x and the real one is in "svcVersion".
                var text = (key.GetValue("svcVersion") ?? key.GetValue("Version")) as string;
                Version version;
                return Version.TryParse(text, out version) ? version : null;
            }
        }

        public static IDictionary<string, object> GetProcessorInfo()
        {
            var info = new Dictionary<string, object>
            {
                {"ProcessorCount", Environment.ProcessorCount},
                {"Is64BitOperatingSystem", Environment.Is64BitOperatingSystem}
            };

            using (var key = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\CentralProcessor\0"))
            {
                var name = key == null ? null : key.GetValue("ProcessorNameString") as string;
                if (name != null)
                    info["ProcessorName"] = name.Trim();
            }

            return info;
        }

        /// <summary>
        /// Size, free space and file system of the first fixed drive, which on Windows is the
        /// system drive.
        /// </summary>
        public static IDictionary<string, object> GetPrimaryHardDriveInfo()
        {
            var info = new Dictionary<string, object>();
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.DriveType == DriveType.Fixed && d.IsReady);

            if (drive != null)
            {
                info["PrimaryDriveTotalSize"] = drive.TotalSize;
                info["PrimaryDriveAvailableFreeSpace"] = drive.AvailableFreeSpace;
                info["PrimaryDriveFormat"] = drive.DriveFormat;
            }

            return info;
        }

        public static IDictionary<string, object> GetMemoryAndSystemInfo()
        {
            var computerInfo = new ComputerInfo();

            return new Dictionary<string, object>
            {
                {"TotalPhysicalMemory", computerInfo.TotalPhysicalMemory},
                {"AvailablePhysicalMemory", computerInfo.AvailablePhysicalMemory},
                {"OperatingSystem", computerInfo.OSFullName},
                {"OperatingSystemVersion", Environment.OSVersion.VersionString},
                {"ClrVersion", Environment.Version.ToString()}
            };
        }
    }
}
