/*
 * Maps the loader manifest XML to typed objects with XmlSerializer, and reads or rewrites that
 * manifest in an injected folder. ReadManifest returns the parsed configuration, or null on any
 * failure. WriteManifest first copies the current file to a .bak beside it and then serializes the
 * new manifest over the original. If writing fails, it copies the backup back and returns false.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Elvilia.Contexts
{
    public class AdxLoaderMsiProperty
    {
        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("value")]
        public string Value { get; set; }
    }

    public class AdxLoaderMsiConfig
    {
        [XmlElement("installationUrl")]
        public string InstallationUrl { get; set; }

        [XmlElement("language")]
        public string Language { get; set; }

        [XmlElement("version")]
        public string Version { get; set; }

        [XmlElement("productCode")]
        public string ProductCode { get; set; }

        [XmlElement("versionInfoFileName")]
        public string VersionInfoFileName { get; set; }

        /// <summary>
        /// Without an XmlArrayItem attribute, each entry is read and written as a child element
        /// named AdxLoaderMsiProperty inside customProperties.
        /// </summary>
        [XmlArray("customProperties")]
        public System.Collections.Generic.List<AdxLoaderMsiProperty> CustomProperties { get; set; }
    }

    public class AdxLoaderAssemblyIdentity
    {
        [XmlAttribute("name")]
        public string Name { get; set; }
    }

    public class AdxLoaderSettings
    {
        [XmlAttribute("generateLogFile")]
        public bool GenerateLogFile { get; set; }

        [XmlAttribute("shadowCopyEnabled")]
        public bool ShadowCopyEnabled { get; set; }

        [XmlAttribute("privileges")]
        public string Privileges { get; set; }

        [XmlAttribute("configFileName")]
        public string ConfigFileName { get; set; }

        /// <summary>
        /// A value that is not an integer makes Deserialize throw, which ReadManifest turns into a
        /// null result.
        /// </summary>
        [XmlAttribute("minOfficeVersionSupported")]
        public int MinOfficeVersionSupported { get; set; }
    }

    /// <summary>
    /// The document's root element must be named configuration, or Deserialize throws.
    /// </summary>
    [XmlRoot("configuration")]
    public class AdxLoaderManifest
    {
        /// <summary>
        /// A child element absent from the file leaves its property null, so AssemblyIdentity,
        /// LoaderSettings and MsiConfig can each be null after a successful read.
        /// </summary>
        [XmlElement("assemblyIdentity", typeof(AdxLoaderAssemblyIdentity))]
        public AdxLoaderAssemblyIdentity AssemblyIdentity { get; set; }

        [XmlElement("loaderSettings", typeof(AdxLoaderSettings))]
        public AdxLoaderSettings LoaderSettings { get; set; }

        [XmlElement("msi")]
        public AdxLoaderMsiConfig MsiConfig { get; set; }
    }

    public class AdxLoaderManifestContext
    {
        public const string FileName = "adxloader.dll.manifest";

        private const string BackupSuffix = ".bak";

        /// <summary>
        /// Filled by property injection. It must be set before either public method runs, since
        /// Path.Combine rejects null.
        /// </summary>
        [Ninject.Inject]
        public string ManifestFolder { get; set; }

        public AdxLoaderManifest ReadManifest()
        {
            try
            {
                var serializer = new XmlSerializer(typeof(AdxLoaderManifest));

                // A missing or malformed file throws here, and ReadManifest returns null instead.
                using (var xmlReader = XmlReader.Create(Path.Combine(ManifestFolder, FileName)))
                {
                    return (AdxLoaderManifest)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error while reading adx loader manifest", ex);
            }
            return null;
        }

        public bool WriteManifest(AdxLoaderManifest newManifest)
        {
            try
            {
                // A failed backup stops the write before the manifest is touched and returns
                // false. This includes the case where the manifest does not exist yet, because
                // there is nothing to copy.
                if (!BackupManifest())
                    return false;

                var serializer = new XmlSerializer(typeof(AdxLoaderManifest));
                var writerSettings = new XmlWriterSettings { Indent = true };

                // XmlWriter.Create truncates the existing manifest, so an exception during
                // Serialize leaves a partial file until RestoreManifest copies the backup over it.
                using (var xmlWriter = XmlWriter.Create(Path.Combine(ManifestFolder, FileName), writerSettings))
                    serializer.Serialize(xmlWriter, newManifest);

                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Error while writing adx loader manifest", ex);
                RestoreManifest();
            }

            return false;
        }

        /// <summary>
        /// Backup our manifest.
        /// </summary>
        /// <returns>True if backup operation is successful, false otherwise.</returns>
        private bool BackupManifest()
        {
            try
            {
                var manifestSourcePath = Path.Combine(ManifestFolder, FileName);
                var manifestBackupPath = Path.Combine(ManifestFolder, FileName + BackupSuffix);

                // Overwrites any older .bak, so only the copy taken just before the latest write
                // is kept.
                File.Copy(manifestSourcePath, manifestBackupPath, true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not create manifest backup", ex);
                return false;
            }
        }

        /// <summary>
        /// Restore our manifest.
        /// </summary>
        private bool RestoreManifest()
        {
            try
            {
                var backupPath = Path.Combine(ManifestFolder, FileName + BackupSuffix);
                var manifestPath = Path.Combine(ManifestFolder, FileName);

                File.Copy(backupPath, manifestPath, true);
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Could not create manifest backup", ex);
                return false;
            }
        }

        private static NLog.Logger _logger;

        private static NLog.Logger Logger
        {
            get
            {
                // Created on first use and shared by every instance of the class.
                return _logger ?? (_logger = NLog.LogManager.GetCurrentClassLogger());
            }
        }
    }
}
