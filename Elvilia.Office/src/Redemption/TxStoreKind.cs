/*
 * Store kinds with implicit values counting up from 0, so skUnknown is 0 and the default, skIMAP4
 * is 7 and skEAS is 9; inserting a member would shift every later value.
 */
using System.Runtime.InteropServices;

namespace Redemption
{
    [Guid("AA3C3922-10BE-4DF1-B005-AA57468B63BB")]
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.TxStoreKind")]
    public enum TxStoreKind
    {
        skUnknown,
        skPstAnsi,
        skPstUnicode,
        skPrimaryExchangeMailbox,
        skDelegateExchangeMailbox,
        skPublicFolders,
        skBCM,
        skIMAP4,
        skHotmail,
        skEAS
    }
}
