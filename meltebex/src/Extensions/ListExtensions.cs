/*
 * Adds an item only when it is not null, so lookups that may return null can be collected without
 * checks.
 */
using System.Collections.Generic;

namespace meltebex.Extensions
{
    public static class ListExtensions
    {
        public static void AddIfNotNull<T>(this List<T> list, T item) where T : class
        {
            if (item != null)
            {
                list.Add(item);
            }
        }
    }
}
