using System.Xml.Serialization;

namespace Elvilia.Data.Models
{
    /// <summary>
    /// Version strings must parse with System.Version or the manifest lookup throws.
    /// </summary>
    public class VersionInfo
    {
        [XmlAttribute("version")]
        public string Version { get; set; }

        [XmlAttribute("fileName")]
        public string FileName { get; set; }

        [XmlAttribute("inPlaceUpgrade")]
        public bool InPlaceUpgrade { get; set; }

        /// <summary>
        /// The minimum version required to install this application version. This is used
        /// to allow updates and skipping of multiple versions based on manifest configuration.
        /// 
        /// Setting this value to '1.4.0' in our 1.6.1 release will ensure any user that has anything
        /// below the 1.4.0 update will skip the 1.4.1 update installation.
        /// </summary>
        [XmlAttribute("minRequiredVersion")]
        public string MinRequiredVersion { get; set; }
    }
}
