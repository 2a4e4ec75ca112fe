/*
 * Pairs an add-in's manifest file path with the registry key in which it was found.
 */
using Microsoft.Win32;

namespace meltebex.Vsto
{
    public class AddinInfo
    {
        public string ManifestFilePath { get; set; }

        public RegistryKey RegistryKey { get; set; }
    }
}
