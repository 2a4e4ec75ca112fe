using System;
using System.Collections.Generic;
using System.Web;

namespace Elvilia.Extensions
{
    public static class UriExtensions
    {
        /// <summary>
        /// A copy of the URI whose query also holds the given pairs, URL-encoded; a pair whose name
        /// is already in the query replaces it.
        /// </summary>
        public static Uri ExtendQuery(this Uri uri, IDictionary<string, string> values)
        {
            var builder = new UriBuilder(uri);
            var query = HttpUtility.ParseQueryString(builder.Query);
            foreach (var pair in values)
                query[pair.Key] = pair.Value;

            builder.Query = query.ToQueryString();
            return builder.Uri;
        }
    }
}
