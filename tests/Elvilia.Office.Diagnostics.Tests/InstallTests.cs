/*
 * Checks two Outlook add-in diagnostics against values written under the current user's Office
 * registry key. AddinLoadTimeTest judges the load-time blob that Outlook records, and
 * AlwaysEnabledTest takes the add-in off the disabled list and keeps it enabled. Each test begins
 * and ends with RemoveAddinValues, which deletes only the values these tests use and then prunes
 * keys left empty, so the machine's other entries are kept. LoadTimes builds the binary blob the
 * first test writes.
 */
using System;
using System.Linq;
using System.Text;
using Elvilia.Office.Diagnostics.Install;
using Microsoft.Win32;
using Xunit;

namespace Elvilia.Office.Diagnostics.Tests
{
    /// <summary>
    /// The tests work on the user's registry (under Mono its emulation in ~/.mono/registry): each
    /// starts without the add-in's values and removes what it wrote, with any key left empty.
    /// </summary>
    public class InstallTests : IDisposable
    {
        private const string ProgId = "Elvilia.Office.Outlook.Addin.AddinModule";
        private const string Office = @"SOFTWARE\Microsoft\Office";
        private const string DisabledAddin = "ElviliaTestDisabled";
        private const string OtherAddin = "ElviliaTestOther";
        /// <summary>
        /// Paths below Office that the tests or the product write to; the paired 15.0 and 16.0
        /// entries cover both Office versions.
        /// </summary>
        private static readonly string[] Keys =
        {
            @"15.0\Outlook\AddinLoadTimes", @"16.0\Outlook\AddinLoadTimes",
            @"15.0\Outlook\Resiliency\DisabledItems", @"16.0\Outlook\Resiliency\DisabledItems",
            @"15.0\Outlook\Resiliency\DoNotDisableAddinList", @"16.0\Outlook\Resiliency\DoNotDisableAddinList",
            @"Outlook\Addins\" + ProgId
        };

        public InstallTests()
        {
            RemoveAddinValues();
        }

        public void Dispose()
        {
            RemoveAddinValues();
        }

        [Fact]
        public void AnAddinLoadTimeOfOneSecondOrMoreFails()
        {
            // With no load-time value at all, the test only warns.
            var test = new AddinLoadTimeTest();
            test.Run();
            Assert.Equal(TestResult.Warning, test.Result);

            using (var key = Registry.CurrentUser.CreateSubKey(Office + @"\15.0\Outlook\AddinLoadTimes"))
            {
                // A blob of 250 ms and 999 ms passes. Replacing 999 with 1000 fails, and the
                // message names that 1000 ms.
                key.SetValue(ProgId, LoadTimes(250, 999), RegistryValueKind.Binary);
                test.Run();
                Assert.Equal(TestResult.Pass, test.Result);

                key.SetValue(ProgId, LoadTimes(250, 1000), RegistryValueKind.Binary);
                test.Run();
                Assert.Equal(TestResult.Fail, test.Result);
                Assert.Contains("1000 ms", test.Status.Message);
            }
        }

        [Fact]
        public void TheAddinIsTakenOffTheDisabledListAndKeptEnabled()
        {
            using (var disabled = Registry.CurrentUser.CreateSubKey(Office + @"\16.0\Outlook\Resiliency\DisabledItems"))
            {
                // A disabled item is a NUL-terminated UTF-16 path. This one holds the ProgId in
                // lower case inside a folder path, and the test expects it to be found and removed
                // all the same.
                disabled.SetValue(DisabledAddin, Encoding.Unicode.GetBytes(@"C:\Elvilia\" + ProgId.ToLower() + "\0"), RegistryValueKind.Binary);
                // An unrelated entry that must survive both the product's cleanup and the
                // assertions below.
                disabled.SetValue(OtherAddin, Encoding.Unicode.GetBytes(@"C:\Other\other.addin" + "\0"), RegistryValueKind.Binary);
            }

            // The true argument lets the test change the registry, unlike the parameterless check
            // further down.
            var test = new AlwaysEnabledTest(true);
            test.Run();

            Assert.Equal(TestResult.Pass, test.Result);
            using (var office = Registry.CurrentUser.OpenSubKey(Office))
            {
                // Only the other add-in's entry remains. The add-in is marked 1 in both versions'
                // DoNotDisableAddinList, and its LoadBehavior is 3.
                Assert.Equal(new[] { OtherAddin }, office.OpenSubKey(@"16.0\Outlook\Resiliency\DisabledItems").GetValueNames());
                foreach (var version in new[] { "15.0", "16.0" })
                    Assert.Equal(1, office.OpenSubKey(version + @"\Outlook\Resiliency\DoNotDisableAddinList").GetValue(ProgId));
                Assert.Equal(3, office.OpenSubKey(@"Outlook\Addins\" + ProgId).GetValue("LoadBehavior"));
            }

            // A second run finds everything in place.
            test.Run();
            Assert.Equal(TestResult.Pass, test.Result);
            Assert.Equal("Addin is already active.", test.Status.Message);

            // Without ForceSet an add-in on the disabled list is only reported, and the test fails.
            using (var disabled = Registry.CurrentUser.CreateSubKey(Office + @"\15.0\Outlook\Resiliency\DisabledItems"))
                disabled.SetValue(DisabledAddin, Encoding.Unicode.GetBytes(@"C:\Elvilia\" + ProgId.ToLower() + "\0"), RegistryValueKind.Binary);
            var check = new AlwaysEnabledTest();
            check.Run();
            Assert.Equal(TestResult.Fail, check.Result);
        }

        private static void RemoveAddinValues()
        {
            // For each key, the four value names this class uses are deleted first, and a missing
            // key gives an empty list. The walk then climbs toward Office, deleting each key left
            // empty.
            foreach (var path in Keys.Select(k => Office + "\\" + k))
            {
                using (var key = Registry.CurrentUser.OpenSubKey(path, true))
                {
                    foreach (var name in key?.GetValueNames().Where(n => n == ProgId || n == "LoadBehavior" || n == DisabledAddin || n == OtherAddin) ?? new string[0])
                        key.DeleteValue(name);
                }
                // From Office\15.0\Outlook\AddinLoadTimes, the walk tries that key, then
                // 15.0\Outlook, then 15.0 and then Office itself. It skips missing keys, stops at
                // the first key that holds subkeys or values, and ends once the path is shorter
                // than Office.
                for (var p = path; p.Length >= Office.Length; p = p.Substring(0, p.LastIndexOf('\\')))
                {
                    using (var key = Registry.CurrentUser.OpenSubKey(p))
                    {
                        if (key == null) continue;
                        if (key.SubKeyCount > 0 || key.ValueCount > 0) break;
                    }
                    // The deletion comes after the using block, so the handle is closed first.
                    // DeleteSubKey removes only a key without subkeys, which the check above
                    // ensures.
                    Registry.CurrentUser.DeleteSubKey(p);
                }
            }
        }

        /// <summary>
        /// Outlook's blob: 32-bit integers, of which the first is not a load time.
        /// </summary>
        private static byte[] LoadTimes(params int[] milliseconds)
        {
            // Each int becomes four bytes in the machine's byte order, little-endian on x86;
            // LoadTimes(250, 999) gives 12 bytes: a leading 0, then 250, then 999.
            return new[] { 0 }.Concat(milliseconds).SelectMany(BitConverter.GetBytes).ToArray();
        }
    }
}
