/*
 * Copies and combines generic dictionaries, and turns nested string-keyed dictionaries into
 * ExpandoObjects for dynamic member access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Dynamic;

namespace Elvilia.Extensions
{
    public static class DictionaryExtensions
    {
        public static void AddRange<T, TKey, TValue>(this T me, IDictionary<TKey, TValue> other)
            where T : IDictionary<TKey, TValue>
        {
            if (other == null)
                throw new ArgumentNullException("other");
            // Uses Add rather than the indexer, so a key already present in me is not overwritten,
            // and Dictionary throws on it.
            foreach (var pair in other)
                me.Add(pair.Key, pair.Value);
        }

        public static T Merge<T, TKey, TValue>(this T me, params IDictionary<TKey, TValue>[] others)
            where T : IDictionary<TKey, TValue>, new()
        {
            var newMap = new T();
            List<IDictionary<TKey, TValue>> list = new List<IDictionary<TKey, TValue>>();
            list.Add(me);
            // Sources are applied in order with me first, so later ones win: {a:1} merged with
            // {a:2,b:3} gives {a:2,b:3}.
            foreach (var src in list.Concat(others))
            {
                // A null source, including me itself, is reported as a null others argument.
                if (src == null)
                    throw new ArgumentNullException("others");
                foreach (var p in src)
                    newMap[p.Key] = p.Value;
            }
            return newMap;
        }

        /// <summary>
        /// Recursively convert IDictionary and IEnumerable objects to ExpandoObjects.
        /// </summary>
        public static ExpandoObject ToExpandoObject(this IDictionary<string, object> dictionary)
        {
            var expandoObject = new ExpandoObject();
            var expandoDictionary = (IDictionary<String, object>) expandoObject;

            foreach (var entry in dictionary)
            {
                if (entry.Value is IDictionary<string, object>)
                {
                    // The recursion converts dictionaries at any depth of dictionary nesting.
                    expandoDictionary.Add(entry.Key, ((IDictionary<String, object>) entry.Value).ToExpandoObject());
                }
                else if (entry.Value is System.Collections.ICollection)
                {
                    // Arrays and lists become a List<object>; strings are not ICollection, so they
                    // fall through to the last branch unchanged.
                    var itemList = new List<object>();
                    foreach (var item in (System.Collections.ICollection) entry.Value)
                    {
                        // Only dictionaries directly inside the collection are converted; a
                        // collection nested in a collection is added as is.
                        if (item is IDictionary<string, object>)
                        {
                            itemList.Add(((IDictionary<string, object>) item).ToExpandoObject());
                        }
                        else
                            itemList.Add(item);
                    }
                    expandoDictionary.Add(entry.Key, itemList);
                }
                else
                {
                    expandoDictionary.Add(entry);
                }
            }

            return expandoObject;
        }
    }
}
