using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Elvilia.Data.Models
{
    /// <summary>
    /// Update manifest read with XmlSerializer; each entry is one published build.
    /// </summary>
    [XmlRoot]
    public class VersionInfoManifest
    {
        [XmlArray("versions")]
        public List<VersionInfo> Versions { get; set; }

        /// <summary>
        /// Returns the data for the newest application update that is applicable for 
        /// installation/download/update given the version provided. This allows us to publish
        /// multiple versions in our manifest and make sure we don't overinstall versions for users
        /// without sweat. 
        /// </summary>
        public VersionInfo GetLatestApplicableUpdate(Version currentVersion)
        {
            // Returns the highest version above currentVersion whose minimum is met or absent.
            // Example: at 1.3.0, with entries 1.6.1 (min 1.4.0) and 1.4.1, the result is 1.4.1.
            // Returns null when none apply. A malformed version string throws.
            return Versions.OrderByDescending(v => Version.Parse(v.Version)).FirstOrDefault(
                v =>
                Version.Parse(v.Version) > currentVersion &&
                (v.MinRequiredVersion == null || Version.Parse(v.MinRequiredVersion) <= currentVersion));
                
        }
    }
}
