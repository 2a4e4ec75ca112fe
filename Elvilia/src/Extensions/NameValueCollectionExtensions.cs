/*
 * Flattens a NameValueCollection into a query string or a header block, writing one pair per
 * value, so key a with values 1 and 2 gives a=1&a=2.
 */
using System.Collections.Specialized;
using System.Linq;
using System.Web;

namespace Elvilia.Extensions
{
    public static class NameValueCollectionExtensions
    {
        public static string ToQueryString(this NameValueCollection nvc)
        {
            var pairs = nvc.AllKeys
                .SelectMany(key => nvc.GetValues(key),
                            (key, value) => string.Format("{0}={1}",
                                                          HttpUtility.UrlEncode(key),
                                                          HttpUtility.UrlEncode(value)));
            return string.Join("&", pairs);
        }

        public static string ToHttpHeaders(this NameValueCollection nvc)
        {
            // Header names and values are written as is, without encoding, and the lines are
            // joined by CRLF with none after the last.
            var lines = nvc.AllKeys
                .SelectMany(key => nvc.GetValues(key),
                            (key, value) => string.Format("{0}: {1}", key,value));
            return string.Join("\r\n", lines);
        }
    }
}
