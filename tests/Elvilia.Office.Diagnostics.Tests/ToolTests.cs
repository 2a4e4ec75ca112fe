using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using Elvilia.Config;
using Elvilia.Data.Settings;
using Elvilia.Helpers;
using Elvilia.Office.Diagnostics.Tool;
using Elvilia.Office.Diagnostics.Tool.TestSuites.MemoryDump;
using Ionic.Zip;
using Elvilia.Tests.Backend;
using Xunit;

namespace Elvilia.Office.Diagnostics.Tests
{
    public class ToolTests
    {
        [Fact]
        public void TheSuiteIsChosenByItsNameAndAnUnknownNameGivesMinusOne()
        {
            // Any name that matches no suite gives -1 rather than an exception.
            Assert.Equal(-1, Program.Main(new[] { "NoSuchSuite" }));

            // The add-in's call; with no Outlook running there is nothing to dump.
            Assert.Empty(Process.GetProcessesByName("OUTLOOK"));
            Assert.Equal((int)MemoryDumpTestSuite.Result.NotNecessary, Program.Main(new[] { "MemoryDumpTestSuite" }));
        }

        [Fact]
        public void TheMemoryDumpSuiteAsksFirstThenUploadsTheZippedDump()
        {
            // A process named OUTLOOK stands for Outlook.
            var folder = PathHelper.GetUniqueTempFolder();
            // Under the name OUTLOOK the copied binary is listed by GetProcessesByName("OUTLOOK"),
            // and the argument 60 keeps it alive for a minute, longer than the test needs.
            File.Copy("/bin/sleep", Path.Combine(folder, "OUTLOOK"));
            using (var outlook = Process.Start(new ProcessStartInfo(Path.Combine(folder, "OUTLOOK"), "60") { UseShellExecute = false }))
            {
                try
                {
                    // Polls at most 50 times, 100 ms apart (about five seconds), until the new
                    // process shows up in the process list.
                    for (var i = 0; i < 50 && !Process.GetProcessesByName("OUTLOOK").Any(); i++) Thread.Sleep(100);
                    // Starts from no recorded collection, so the null check after the declined run
                    // shows that a refusal stores nothing.
                    SettingsManager.Instance.Preferences.LastDumpCollection = null;
                    var asked = 0;
                    // The callback counts its calls and declines, so the first run must ask
                    // exactly once and then report NotNecessary.
                    var suite = new MemoryDumpTestSuite { AskConsent = sizeMB => { asked++; return false; } };

                    Assert.Equal((int)MemoryDumpTestSuite.Result.NotNecessary, suite.Run());
                    Assert.Equal(1, asked);

                    Assert.Null(SettingsManager.Instance.Preferences.LastDumpCollection);

                    // With consent the dump is written, zipped and uploaded to the logging bucket.
                    suite.AskConsent = sizeMB => true;
                    Assert.Equal((int)MemoryDumpTestSuite.Result.Success, suite.Run());
                    Assert.NotNull(SettingsManager.Instance.Preferences.LastDumpCollection);
                    var upload = BackendStandIn.Get("/_admin/uploads").Last(u => ((string)u["key"]).EndsWith("_outlook.zip"));
                    var zipped = new WebClient().DownloadData(UrlConfig.AppSite + "/_admin/uploads/" + upload["bucket"] + "/" + upload["key"]);
                    using (var zip = ZipFile.Read(new MemoryStream(zipped)))
                    {
                        // MDMP is the signature at the start of a Windows minidump file, and the
                        // zip must hold exactly that one entry.
                        Assert.StartsWith("MDMP", new StreamReader(zip.Entries.Single().OpenReader()).ReadLine());
                    }
                }
                finally
                {
                    // The process is ended and awaited before its folder is deleted along with the
                    // copied binary.
                    outlook.Kill();
                    outlook.WaitForExit();
                    Directory.Delete(folder, true);
                }
            }
        }
    }
}
