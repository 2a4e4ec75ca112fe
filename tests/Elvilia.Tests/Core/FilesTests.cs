using System.Collections.Generic;
using System.IO;
using Elvilia.Contexts;
using Elvilia.Extensions;
using Elvilia.Helpers;
using Xunit;

namespace Elvilia.Tests.Core
{
    public class FilesTests
    {
        [Fact]
        public void TheLoaderManifestIsRewrittenWithABackup()
        {
            var folder = PathHelper.GetUniqueTempFolder();
            var context = new AdxLoaderManifestContext { ManifestFolder = folder };
            Assert.Null(context.ReadManifest());
            Assert.False(context.WriteManifest(new AdxLoaderManifest()));

            File.WriteAllText(Path.Combine(folder, AdxLoaderManifestContext.FileName),
                "<configuration><assemblyIdentity name=\"Elvilia.Office.Outlook.Addin\" />" +
                "<msi><version>1.0.0</version></msi></configuration>");
            var manifest = context.ReadManifest();
            Assert.Equal("Elvilia.Office.Outlook.Addin", manifest.AssemblyIdentity.Name);

            manifest.MsiConfig.Version = "2.0.0";
            Assert.True(context.WriteManifest(manifest));

            Assert.Equal("2.0.0", context.ReadManifest().MsiConfig.Version);
            Assert.Contains("1.0.0", File.ReadAllText(Path.Combine(folder, AdxLoaderManifestContext.FileName + ".bak")));
        }

        [Fact]
        public void TempFilesAndFoldersAreCreatedAndCopied()
        {
            var file = PathHelper.GetTempFileNameWithExtension("xml");
            Assert.True(File.Exists(file));
            Assert.Equal(".xml", Path.GetExtension(file));

            var source = PathHelper.GetUniqueTempFolder();
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "sub", "a.txt"), "a");
            var target = Path.Combine(PathHelper.GetUniqueTempFolder(), "copy");
            PathHelper.CopyDirectory(source, target, true);
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
            Assert.Throws<DirectoryNotFoundException>(() => PathHelper.CopyDirectory(Path.Combine(source, "none"), target, true));
        }

        [Fact]
        public void AnAppointmentShowsItsRangeWithTheZonesAbbreviation()
        {
            var start = new System.DateTime(2026, 3, 2, 15, 0, 0, System.DateTimeKind.Utc);
            var appointment = new Elvilia.Data.Models.AppointmentModel { StartTimeUtc = start, EndTimeUtc = start.AddHours(1) };
            var zone = System.TimeZoneInfo.Local;
            var abbreviation = TimeZoneNames.TZNames.GetAbbreviationsForTimeZone(zone.Id, "en-US");

            var text = appointment.GetRangeDisplayText();

            Assert.StartsWith(start.ToLocalTime().ToString("dddd MMMM d, h:mm tt"), text);
            Assert.EndsWith("(" + (start.ToLocalTime().IsDaylightSavingTime() ? abbreviation.Daylight : abbreviation.Standard) + ")", text);
            Assert.DoesNotContain(" ", abbreviation.Standard);
        }

        [Fact]
        public void AQueryIsExtendedWithEncodedValues()
        {
            var uri = new System.Uri("http://127.0.0.1/objects/search?object_type=old&page=2")
                .ExtendQuery(new Dictionary<string, string> { { "object_type", "Lead" }, { "text", "a&b c" } });

            var query = System.Web.HttpUtility.ParseQueryString(uri.Query);
            Assert.Equal("Lead", query["object_type"]);
            Assert.Equal("2", query["page"]);
            Assert.Equal("a&b c", query["text"]);
        }
    }
}
