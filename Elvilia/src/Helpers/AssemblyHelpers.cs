using System;
using System.IO;
using System.Reflection;

namespace Elvilia.Helpers
{
    /// <summary>
    /// Where the product's assemblies are. The add-in host may run them from a shadow copy, so the
    /// folder they were loaded from can differ from the folder they were installed in.
    /// </summary>
    public static class AssemblyHelpers
    {
        private static Assembly Assembly
        {
            get { return typeof(AssemblyHelpers).Assembly; }
        }

        /// <summary>
        /// The install folder (the assembly's code base) when true; the folder it was loaded from
        /// (the shadow copy, if any) when false.
        /// </summary>
        public static string ExecutingAssemblyDirectory(bool installed = true)
        {
            var path = installed ? new Uri(Assembly.CodeBase).LocalPath : Assembly.Location;
            return Path.GetDirectoryName(path);
        }

        /// <summary>
        /// The shadow-copy folder the assembly runs from, or null when it runs where it was
        /// installed.
        /// </summary>
        public static string ShadowAssemblyDirectory
        {
            get
            {
                var loadedFrom = ExecutingAssemblyDirectory(false);
                return string.Equals(Path.GetFullPath(loadedFrom), Path.GetFullPath(ExecutingAssemblyDirectory()),
                    StringComparison.OrdinalIgnoreCase) ? null : loadedFrom;
            }
        }
    }
}
