/*
 * Exposes a single Redemption RDOSession through a read-only property, for code that needs a
 * session.
 */
using Redemption;

namespace Elvilia.Office.Helpers
{
    public interface IRDOSessionProvider
    {
        RDOSession RDOSession { get; }
    }
}
