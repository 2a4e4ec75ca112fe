/*
 * Connection modes with explicit values stepping by 100, from olNoExchange at 0 to olOnline at
 * 800, with the cached modes at 200 and 400 through 700.
 */
using System.Runtime.InteropServices;

namespace Redemption
{
    [TypeIdentifier("2d5e2d34-bed5-4b9f-9793-a31e26e6806e", "Redemption.rdoExchangeConnectionMode")]
    public enum rdoExchangeConnectionMode
    {
        olNoExchange = 0,
        olOffline = 100,
        olCachedOffline = 200,
        olDisconnected = 300,
        olCachedDisconnected = 400,
        olCachedConnectedHeaders = 500,
        olCachedConnectedDrizzle = 600,
        olCachedConnectedFull = 700,
        olOnline = 800
    }
}
