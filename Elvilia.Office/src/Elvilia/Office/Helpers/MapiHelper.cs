using System.Runtime.InteropServices;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// Tells MAPI failures caused by a lost connection to the mail server apart from other COM
    /// errors; callers log the former as warnings and retry on their next run.
    /// </summary>
    public static class MapiHelper
    {
        private const int MAPI_E_NETWORK_ERROR = unchecked((int)0x80040115);
        private const int MAPI_E_FAILONEPROVIDER = unchecked((int)0x8004011D);
        private const int MAPI_E_END_OF_SESSION = unchecked((int)0x80040200);
        private const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);
        private const int RPC_S_CALL_FAILED = unchecked((int)0x800706BE);
        private const int RPC_S_CALL_FAILED_DNE = unchecked((int)0x800706BF);

        public static bool IsMapiNetworkError(COMException exception)
        {
            if (exception == null)
                return false;

            switch (exception.ErrorCode)
            {
                case MAPI_E_NETWORK_ERROR:
                // Reported when the Exchange provider of the profile cannot reach its server.
                case MAPI_E_FAILONEPROVIDER:
                case MAPI_E_END_OF_SESSION:
                case RPC_S_SERVER_UNAVAILABLE:
                case RPC_S_CALL_FAILED:
                case RPC_S_CALL_FAILED_DNE:
                    return true;
                default:
                    return false;
            }
        }
    }
}
