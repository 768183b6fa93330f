/*
 * Adds merge and read-only view helpers to IDictionary: two methods copy every pair from another
 * dictionary into the target, and one exposes the target through IReadOnlyDictionary.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.CollectionExtensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// Insert all the <see cref="KeyValuePair{Tkey,TValue}"/> instances from the other dictionary into the current
        /// </summary>
        public static void UpdateDictionary<TKey, TValue>(this IDictionary<TKey, TValue> orig,
            IDictionary<TKey, TValue> other)
        {
            if (other == null) throw new ArgumentNullException("other");
            foreach (var pair in other)
            {
                // Indexer assignment overwrites instead of throwing like Add, so the other
                // dictionary wins on duplicate keys; for example, {a:1} merged with {a:2,b:3}
                // gives {a:2,b:3}.
                orig[pair.Key] = pair.Value;
            }
        }

        /// <summary>
        /// This is the same merge for a read-only source, which IDictionary parameters cannot
        /// accept.
        /// </summary>
        public static void UpdateDictionaryRO<TKey, TValue>(this IDictionary<TKey, TValue> orig,
            IReadOnlyDictionary<TKey, TValue> other)
        {
            if (other == null) throw new ArgumentNullException("other");
            foreach (var pair in other)
            {
                orig[pair.Key] = pair.Value;
            }
        }

        public static IReadOnlyDictionary<TKey, TValue> AsReadonly<TKey, TValue>(this IDictionary<TKey, TValue> orig)
        {
            // An instance that already implements the read-only interface, such as Dictionary, is
            // returned as is; anything else gets wrapped.
            return orig as IReadOnlyDictionary<TKey, TValue> ?? new RODictionaryWrapper<TKey, TValue>(orig);
        }
    }
}
