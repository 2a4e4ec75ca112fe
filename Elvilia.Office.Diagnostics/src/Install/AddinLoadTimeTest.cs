/*
 * Reads the add-in's recorded Outlook load times from the current user's registry and fails if any
 * reached the threshold. Run tries the Office 15.0 key, then 16.0, and stops at the first key that
 * opens and parses. ParseLoadTimes turns the binary value into 32-bit integers. No times at all
 * gives Warning, a time of 1000 ms or more gives Fail, and anything else gives Pass.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Elvilia.Office.Diagnostics.Install
{
    /// <summary>
    /// Tests for
    /// https://msdn.microsoft.com/en-us/library/bb176437(v=office.12).aspx#odc_hm_disableaddins_procs
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class AddinLoadTimeTest : TestBase
    {
        /// <summary>
        /// Name of the binary value that holds the load times under each AddinLoadTimes key.
        /// </summary>
        private const string RegistryValueName = "Elvilia.Office.Outlook.Addin.AddinModule";
        private static readonly string[] RegistryPaths = {
            @"SOFTWARE\Microsoft\Office\15.0\Outlook\AddinLoadTimes",
            @"SOFTWARE\Microsoft\Office\16.0\Outlook\AddinLoadTimes"
        };
        /// <summary>
        /// Load time in milliseconds at or above which the test fails; the comparison is &gt;=, so
        /// exactly 1000 fails.
        /// </summary>
        private const int DisableThreshold = 1000;

        public override void Run()
        {
            int[] loadTimes = null;
            foreach (var registryPath in RegistryPaths)
            {
                try
                {
                    using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(registryPath))
                    {
                        // A missing key skips straight to the next version path.
                        if (registryKey == null)
                        {
                            continue;
                        }

                        // A missing value casts to null, and ParseLoadTimes then throws when
                        // ToArray enumerates it; the catch logs Info and the loop tries the next
                        // path instead of breaking.
                        loadTimes = ParseLoadTimes((byte[])registryKey.GetValue(RegistryValueName)).ToArray();
                    }

                    // Reached only after a key was opened and parsed, so a 15.0 result keeps the
                    // 16.0 path from being read even if it parsed to no times.
                    break;
                }
                catch(Exception ex)
                {
                    UpdateStatus(TestResult.Info,
                        "Could not read addin load times from {0}. Exception: {1}", 
                        registryPath, ex);
                }
            }

            // Null means no key was read on either path; empty means the value held fewer than 8
            // bytes.
            if (loadTimes == null || !loadTimes.Any())
            {
                UpdateStatus(TestResult.Warning, "No load times found. Most likely this is Outlook 2010.");
                Result = TestResult.Warning;
                return;
            }

            UpdateStatus("Load times found: {0} ms", string.Join(",", loadTimes));
            // 0 stands for "none found" here; a real time of 0 can never meet the threshold, so
            // the two cases can't be confused.
            var firstSlowLoadTime = loadTimes.FirstOrDefault(t => t >= DisableThreshold);
            if (firstSlowLoadTime != default(int))
            {
                UpdateStatus(TestResult.Fail, 
                    "Found a load time greater than theshold time: {0} ms. Theshold is {1} ms",
                    firstSlowLoadTime,
                    DisableThreshold);
                Result = TestResult.Fail;
                return;
            }
            
            // done. is loaded on system
            Result = TestResult.Pass;
        }

        private IEnumerable<int> ParseLoadTimes(byte[] registryValue)
        {
            // load times are array of ints. bytes were interleaved in case of ucs-2 chars
            // so we seek i*4 and read 4 bytes
            byte[] intBytes = new byte[4];
            // Starts at i = 1, so the first four bytes are skipped, and a trailing partial group
            // is dropped. Example: a 14-byte value gives Length/4 = 3, so ints are read from bytes
            // 4–7 and 8–11.
            for (var i = 1; i < registryValue.Length/4; i++)
            {
                // if we are little endian, we are ok, else i*4+3,2,1,0
                if (BitConverter.IsLittleEndian)
                {
                    for (var j = 0; j < 4; j++)
                    {
                        intBytes[j] = registryValue[i*4 + j];
                    }
                }
                else
                {
                    // Reversing the four bytes on a big-endian host makes ToInt32 produce the same
                    // number a little-endian host reads directly.
                    for (var j = 0; j < 4; j++)
                    {
                        intBytes[3-j] = registryValue[i * 4 + j];
                    }
                }
                // intBytes is reused for every item; ToInt32 reads it before the next iteration
                // refills it.
                yield return BitConverter.ToInt32(intBytes, 0);
            }
        }
    }
}
