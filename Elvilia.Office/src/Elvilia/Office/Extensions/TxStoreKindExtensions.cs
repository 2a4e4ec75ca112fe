/*
 * Reports whether a Redemption store kind is Exchange-backed: primary or delegate mailboxes and
 * public folders give true, and any other kind gives false.
 */
using Redemption;

namespace Elvilia.Office.Extensions
{
    public static class TxStoreKindExtensions
    {
        public static bool IsExchangeStore(this TxStoreKind storeKind)
        {
            return storeKind == TxStoreKind.skPrimaryExchangeMailbox ||
                   storeKind == TxStoreKind.skDelegateExchangeMailbox ||
                   storeKind == TxStoreKind.skPublicFolders;
        }
    }
}
