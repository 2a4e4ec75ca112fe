using Redemption;

namespace Elvilia.Office.Helpers
{
    /// <summary>
    /// Reads whether the session's Exchange connection is up. The connection modes grow with the
    /// connection, so every mode from cached-and-connected (headers only) up to online counts.
    /// </summary>
    public class ExchangeConnected
    {
        public virtual bool IsConnected(RDOSession session)
        {
            return session.ExchangeConnectionMode >= rdoExchangeConnectionMode.olCachedConnectedHeaders;
        }
    }
}
