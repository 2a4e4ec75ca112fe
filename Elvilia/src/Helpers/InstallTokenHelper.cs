using System;

namespace Elvilia.Helpers
{
    /// <summary>
    /// Makes the token that names this installation to the backend (mail-merge client id, log
    /// upload folder). It goes into URLs and storage keys, so it is kept URL- and path-safe.
    /// </summary>
    public static class InstallTokenHelper
    {
        public static string GenerateInstallToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
