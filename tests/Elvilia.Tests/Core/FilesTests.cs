/*
 * Covers the loader manifest's read and rewrite with a backup, temporary files and the directory
 * copy, an appointment's range text in a given time zone, a capped Fibonacci sequence, and
 * key-based equality of accounts and teams.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Elvilia.Contexts;
using Elvilia.Data.Models;
using Elvilia.Data.Models.Templates;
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
            // With no manifest file in the folder, reading gives null and writing reports false.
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
            // The .bak file keeps the content that the rewrite replaced.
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
            // The third argument is true, and the copy includes the "sub" folder, with "copy"
            // created under a fresh parent.
            PathHelper.CopyDirectory(source, target, true);
            Assert.Equal("a", File.ReadAllText(Path.Combine(target, "sub", "a.txt")));
            // A missing source folder throws DirectoryNotFoundException.
            Assert.Throws<DirectoryNotFoundException>(() => PathHelper.CopyDirectory(Path.Combine(source, "none"), target, true));
        }

        [Fact]
        public void AnAppointmentShowsItsRangeWithTheZonesAbbreviation()
        {
            // On 2 March 2026, New York has not yet moved to daylight time, so it is UTC−5: 15:00
            // UTC shows as 10:00 AM and the end as 11:00 AM, both EST.
            Clock.InTimeZone("America/New_York", () =>
            {
                var start = new System.DateTime(2026, 3, 2, 15, 0, 0, System.DateTimeKind.Utc);
                var appointment = new Elvilia.Data.Models.AppointmentModel { StartTimeUtc = start, EndTimeUtc = start.AddHours(1) };

                Assert.Equal("Monday March 2, 10:00 AM - 11:00 AM (EST)", appointment.GetRangeDisplayText());

                // All-day dates are shown as they are, not moved to the day before.
                var allDay = new Elvilia.Data.Models.AppointmentModel { StartTimeUtc = start.Date, EndTimeUtc = start.Date.AddDays(2), AllDayEvent = true };
                // The end is shown as the stored date, March 4, two days after the start.
                Assert.Equal("Monday March 2 - Wednesday March 4", allDay.GetRangeDisplayText());
            });
        }

        [Fact]
        public void ACappedSequenceStaysAtItsCapAndNeverWraps()
        {
            // With a cap of 10, the terms run 0, 1, 1, 2, 3, 5, 8; the first term above the cap,
            // 13, is still yielded, and after it only 10 repeats.
            Assert.Equal(new[] { 0, 1, 1, 2, 3, 5, 8, 13, 10, 10, 10 }, SequenceGenerator.Fibonacci(10).Take(11));
            // Term 46 is 1836311903; term 47 would be 2971215073, above int.MaxValue, so it is
            // clamped to int.MaxValue instead of wrapping negative.
            Assert.Equal(new[] { 1836311903, int.MaxValue, int.MaxValue }, SequenceGenerator.Fibonacci().Skip(46).Take(3));
        }

        [Fact]
        public void AccountsAndTeamsCompareByTheirKeys()
        {
            Assert.False(new OutlookAccount().Equals(new OutlookAccount { SmtpAddress = "pat@example.test" }));
            // Two default accounts count as equal and differ from one that has an SmtpAddress, so
            // three become two.
            Assert.Equal(2, new[] { new OutlookAccount(), new OutlookAccount(), new OutlookAccount { SmtpAddress = "pat@example.test" } }.Distinct().Count());
            // Teams with the same TeamId are equal though only one has a name, so TeamId alone is
            // the key.
            Assert.Single(new[] { new Team { TeamId = 7, TeamName = "Sales" }, new Team { TeamId = 7 } }.Distinct());
        }
    }
}
