/*
 * Checks the add-in's Resiliency and LoadBehavior registry entries for the current user and, when
 * ForceSet is on, repairs them. Run chains three steps: take the add-in off the DisabledItems
 * lists, make sure its DoNotDisableAddinList value is 1 under both Office versions, and make sure
 * its LoadBehavior is 3. The Is/Get helpers only read, and the Set/Undisable helpers open keys
 * with CreateSubKey and write. Registry errors are caught inside the helpers, logged as Info
 * statuses and turned into false, so the Ensure steps only see booleans.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;

namespace Elvilia.Office.Diagnostics.Install
{
    [ExcludeFromCodeCoverage]
    public class AlwaysEnabledTest : TestBase
    {
        /// <summary>
        /// Per-version Resiliency roots; DisabledItems and DoNotDisableAddinList are appended under
        /// each, and both versions are examined.
        /// </summary>
        private static readonly string[] RegistryPaths = {
              @"SOFTWARE\Microsoft\Office\15.0\Outlook\Resiliency",
              @"SOFTWARE\Microsoft\Office\16.0\Outlook\Resiliency"
        };

        /// <summary>
        /// Unversioned add-in key holding LoadBehavior, unlike the versioned Resiliency paths
        /// above.
        /// </summary>
        private const string LoadBehaviorKey = @"SOFTWARE\Microsoft\Office\Outlook\Addins\Elvilia.Office.Outlook.Addin.AddinModule";
        private const string AlwaysEnableSubKey = "DoNotDisableAddinList";
        private const string DisabledSubKey = "DisabledItems";
        private const string RegistryValueName = "Elvilia.Office.Outlook.Addin.AddinModule";
        /// <summary>
        /// Lowercase fragment searched for in each decoded DisabledItems entry after ToLower, which
        /// makes that match case-insensitive.
        /// </summary>
        private const string AddinLocationSuffix = "elvilia.office.outlook.addin.addinmodule";
        private const string LoadBehaviorName = "LoadBehavior";

        public AlwaysEnabledTest() { }

        public AlwaysEnabledTest(bool forceSet)
        {
            ForceSet = forceSet;
        }

        /// <summary>
        /// False makes Run a read-only check that fails on any problem it finds; true lets each
        /// step write the registry to correct the problem before it judges the result.
        /// </summary>
        public bool ForceSet { get; set; }

        public override void Run()
        {
            UpdateStatus("Starting AlwaysEnabledTest");

            // && short-circuits: if EnsureNotDisabled fails, neither EnsureAlwaysEnabled nor
            // EnsureActive runs, so nothing later is checked or written.
            Result = EnsureNotDisabled()
                && EnsureAlwaysEnabled()
                && EnsureActive()
                ? TestResult.Pass
                : TestResult.Fail;

            if (Result == TestResult.Fail)
            {
                // Posted after any Fail status the failing step already sent, so observers receive
                // both.
                UpdateStatus(TestResult.Fail, "Could not set always enable. This is probably Outlook 2010");
            }
        }

        /// <summary>
        /// Returns true when no DisabledItems entry names the add-in, or when ForceSet is on and
        /// every matching entry was deleted.
        /// </summary>
        private bool EnsureNotDisabled()
        {
            var result = true;
            var anyDisabled = false;
            // if found, delete all addin paths
            foreach (var baseReg in RegistryPaths)
            {
                var regPath = baseReg + @"\" + DisabledSubKey;

                // find whether we are in disabled items
                var relevantDisabledItems = from kv in GetDisabledAddins(regPath)
                    where kv.Value.ToLower().Contains(AddinLocationSuffix)
                    select kv;
                // GetDisabledAddins ran once when the query was built and returned a list. Any and
                // the foreach below therefore filter the same snapshot, and deleting registry
                // values inside the loop doesn't change what is enumerated.
                anyDisabled |= relevantDisabledItems.Any();

                // try to remove if requested
                if (ForceSet)
                {
                    foreach (var valNameAndData in relevantDisabledItems)
                    {
                        UpdateStatus(
                            "Undisabling addin with value name {0} and path {1}",
                            valNameAndData.Key,
                            valNameAndData.Value);
                        // &= keeps the loop going after a failed delete, so every match is
                        // attempted while a single failure still makes the result false.
                        result &= UndisableAddin(regPath, valNameAndData.Key);
                    }
                }
            }

            // if found in none of the disabled paths, don't fail; if found, fail unless it was removed
            return anyDisabled ? ForceSet && result : true;
        }

        /// <summary>
        /// Returns the value name and decoded text of each binary value under the key. Non-binary
        /// values are skipped, a missing key gives an empty list, and an exception returns whatever
        /// was gathered before it.
        /// </summary>
        private System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<string, string>> GetDisabledAddins(string registryPath)
        {
            var result = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>();
            try
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(registryPath))
                {
                    if (regKey != null)
                    {
                        foreach (var valueName in regKey.GetValueNames())
                        {
                            var data = regKey.GetValue(valueName) as byte[];
                            if (data != null)
                            {
                                // Decoded as little-endian UTF-16; the text is only searched with
                                // Contains later.
                                var addinPath = Encoding.Unicode.GetString(data);
                                result.Add(new System.Collections.Generic.KeyValuePair<string, string>(valueName, addinPath));
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Could not open key {0} for read. Exception: {1}",
                    registryPath,
                    ex);
            }

            return result;
        }

        private bool UndisableAddin(string registryPath, string valName)
        {
            try
            {
                // CreateSubKey opens the key writable and creates it if absent; DeleteValue throws
                // if the value is already gone, and the catch turns that into false.
                using (var regKey = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    if (regKey != null)
                    {
                        regKey.DeleteValue(valName);
                        UpdateStatus("Undisabled addin with value name {0}",
                           valName);

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Could not open key {0} for write. Exception: {1}",
                    registryPath,
                    ex);
            }
            return false;
        }

        /// <summary>
        /// Short-circuit order means SetAddinActive runs only when the add-in isn't already active
        /// and ForceSet is on; the leading false only starts the chain.
        /// </summary>
        private bool EnsureActive()
        {
            var result = false
                || IsAddinActive()
                || (ForceSet && SetAddinActive());

            if (!result)
            {
                var statusMessage = ForceSet
                    ? "Could not set the addin to active. This is probably Outlook 2010."
                    : "Addin was not active";
                UpdateStatus(TestResult.Fail, statusMessage);
            }

            return result;
        }

        private bool IsAddinActive()
        {
            try
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(LoadBehaviorKey))
                {
                    if (regKey != null)
                    {
                        // Unboxing to int throws if the value is missing (null) or not a DWORD;
                        // the catch turns either case into false, which EnsureActive treats like
                        // any inactive state.
                        var loadBehavior = (int)regKey.GetValue(LoadBehaviorName);
                        UpdateStatus("Found LoadBehavior of {0}", loadBehavior);
                        // Only exactly 3 counts as active; any other LoadBehavior is logged and
                        // returns false.
                        if (loadBehavior == 3)
                        {
                            UpdateStatus("Addin is already active.");
                            return true;
                        }
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Could not open key {0} for read. Exception: {1}",
                    LoadBehaviorKey,
                    ex);
            }
            // Also reached when the key doesn't exist at all.
            return false;
        }

        private bool SetAddinActive()
        {
            try
            {
                using (var regKey = Registry.CurrentUser.CreateSubKey(LoadBehaviorKey))
                {
                    if (regKey != null)
                    {
                        // Written as a DWORD so that IsAddinActive's int unboxing can read it
                        // back.
                        regKey.SetValue(LoadBehaviorName, 3, RegistryValueKind.DWord);
                        UpdateStatus("Activated addin");

                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Could not open key {0} for write. Exception: {1}",
                    LoadBehaviorKey,
                    ex);
            }
            return false;
        }

        private bool EnsureAlwaysEnabled()
        {
            var result = true;
            // Both version paths are processed; &= doesn't short-circuit, so a failing first path
            // still lets the second be checked and set.
            foreach (var registryPath in RegistryPaths.Select(p => p + @"\" + AlwaysEnableSubKey))
            {
                // For each path, a stored 1 passes; otherwise only ForceSet lets SetAlwaysEnabled
                // write it. Example: with 15.0 missing, 16.0 set and ForceSet false, the result
                // goes true & false = false, then false & true = false.
                result &= IsAlwaysEnabled(registryPath)
                    || (ForceSet && SetAlwaysEnabled(registryPath));
            }

            if (!result)
            {
                var statusMessage = ForceSet
                    ? "Could not set always enable. This is probably Outlook 2010."
                    : "\"Always enable\" was not set";
                UpdateStatus(TestResult.Fail, statusMessage);
            }

            return result;
        }

        private bool IsAlwaysEnabled(string registryPath)
        {
            try
            {
                using (var regKey = Registry.CurrentUser.OpenSubKey(registryPath))
                {
                    if (regKey != null)
                    {
                        // The int? cast gives null for a missing value and throws for a
                        // non-integer one, which the catch reports as false.
                        var alwaysEnable = (int?)regKey.GetValue(RegistryValueName);
                        // Only a stored value of exactly 1 counts as enabled.
                        if (alwaysEnable.HasValue && alwaysEnable == 1 && alwaysEnable != null)
                        {
                            UpdateStatus(@"Always enable already true for {0}\{1}",
                                registryPath,
                                RegistryValueName);
                            return true;
                        }
                    }

                    // Logged both when the key is missing and when the value isn't 1.
                    UpdateStatus("Always enable was not true for {0}\\{1}",
                        registryPath,
                        RegistryValueName);
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Could not open key {0} for read. Exception: {1}",
                    registryPath,
                    ex);
            }
            return false;
        }

        private bool SetAlwaysEnabled(string registryPath)
        {
            try
            {
                using (var regKey = Registry.CurrentUser.CreateSubKey(registryPath))
                {
                    if (regKey != null)
                    {
                        // DWORD 1 is the value IsAlwaysEnabled looks for.
                        regKey.SetValue(RegistryValueName, 1, RegistryValueKind.DWord);
                        UpdateStatus(@"Set always enable to true for {0}\{1}",
                            registryPath,
                            RegistryValueName);

                        return true;
                    }
                    else
                    {
                        // Falls through to the final return false.
                        UpdateStatus(@"Could not set always enable to true for {0}\{1}. Key was not created.",
                          registryPath,
                          RegistryValueName);
                    }
                }
            }
            catch (Exception ex)
            {
                UpdateStatus("Could not open key {0} for write. Exception: {1}",
                    registryPath,
                    ex);
            }
            return false;
        }
    }
}
