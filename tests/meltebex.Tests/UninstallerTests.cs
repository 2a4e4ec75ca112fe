/*
 * Checks Uninstaller.GetAddinInfos against add-in keys written under the current user's registry:
 * it matches the FriendlyName exactly, needs a Manifest value, strips the manifest's scheme and
 * suffix into a path, and takes one match per location. Each test records the keys it creates, and
 * Dispose deletes them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using meltebex.Vsto;
using Xunit;

namespace meltebex.Tests
{
    /// <summary>
    /// The bootstrapper's search for the old add-in (Cleanup asks for "ElviliaOutlook") over the
    /// per-user Outlook add-in keys of the emulated registry.
    /// </summary>
    public class UninstallerTests : IDisposable
    {
        private const string Addins = "Software\\Microsoft\\Office\\Outlook\\Addins";
        private const string WowAddins = "Software\\Wow6432Node\\Microsoft\\Office\\Outlook\\Addins";

        // The topmost key each AddAddin brought into being, removed again after the test.
        private readonly List<string> _created = new List<string>();

        [Fact]
        public void FindsTheOldAddinAndItsManifest()
        {
            AddAddin(Addins, "ElviliaOutlook.AddinModule", "ElviliaOutlook", "file:///C:/Program Files/Elvilia/ElviliaOutlook.vsto|vstolocal");

            AddinInfo found = Assert.Single(new Uninstaller().GetAddinInfos("ElviliaOutlook"));

            Assert.Equal("C:/Program Files/Elvilia/ElviliaOutlook.vsto", found.ManifestFilePath);
            Assert.Equal("ElviliaOutlook", found.RegistryKey.GetValue("FriendlyName"));
        }

        [Fact]
        public void TakesOneExactlyNamedAddinWithAManifestFromEachLocation()
        {
            // A differs only in case, and B has no manifest; neither is returned, so the name
            // match is case-sensitive and a manifest is required.
            AddAddin(Addins, "A.OtherCase", "elviliaoutlook", "other-case.vsto");
            AddAddin(Addins, "B.NoManifest", "ElviliaOutlook", null);
            AddAddin(WowAddins, "C.First", "ElviliaOutlook", "first.vsto");
            AddAddin(WowAddins, "D.Second", "ElviliaOutlook", "second.vsto");

            AddinInfo found = Assert.Single(new Uninstaller().GetAddinInfos("ElviliaOutlook"));

            // Both C and D match in the Wow6432Node location, but only one is returned, and either
            // may be the one.
            Assert.Contains(found.ManifestFilePath, new[] { "first.vsto", "second.vsto" });
        }

        private void AddAddin(string addinsPath, string name, string friendlyName, string manifest)
        {
            string path = addinsPath + "\\" + name;
            string[] parts = path.Split('\\');
            // Prefixes are tried from the shortest, and the first missing one is recorded;
            // deleting it later removes every key this call creates below it.
            for (int i = 1; i <= parts.Length; i++)
            {
                string ancestor = string.Join("\\", parts.Take(i));
                using (RegistryKey existing = Registry.CurrentUser.OpenSubKey(ancestor))
                {
                    if (existing == null)
                    {
                        _created.Add(ancestor);
                        break;
                    }
                }
            }

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(path))
            {
                key.SetValue("FriendlyName", friendlyName);
                if (manifest != null)
                    key.SetValue("Manifest", manifest);
            }
        }

        public void Dispose()
        {
            // Deleting in reverse order removes later keys first, and the false argument keeps a
            // key that is already gone from throwing.
            foreach (string path in Enumerable.Reverse(_created))
                Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }
    }
}
