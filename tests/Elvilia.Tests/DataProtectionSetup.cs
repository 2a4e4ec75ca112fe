using System;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Elvilia.Tests
{
    /// <summary>
    /// Under Mono the first use of data protection makes the user's key, and two threads doing so at
    /// once (a settings save in the background and a test) can each make a different one. Using it
    /// once when the test assembly loads, on one thread, leaves a single key.
    /// </summary>
    internal static class DataProtectionSetup
    {
        [ModuleInitializer]
        internal static void CreateTheUsersKey()
        {
            ProtectedData.Protect(new byte[1], null, DataProtectionScope.CurrentUser);
        }
    }
}
