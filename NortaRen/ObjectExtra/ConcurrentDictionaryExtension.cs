/*
 * Deep-copies a concurrent dictionary by cloning every value through ICloneable into a new
 * dictionary under the same keys; a null source yields an empty dictionary.
 */
using System;
using System.Collections.Concurrent;

namespace NortaRen.ObjectExtra
{
    public static class ConcurrentDictionaryExtension
    {
        public static ConcurrentDictionary<TKey, TValue> Clone<TKey, TValue>(this ConcurrentDictionary<TKey, TValue> value) where TValue : ICloneable
        {
            ConcurrentDictionary<TKey, TValue> target = new ConcurrentDictionary<TKey, TValue>();
            if (value != null)
            {
                // Enumerating a ConcurrentDictionary does not take a snapshot, so entries written
                // to the source while this loop runs may or may not be copied.
                foreach (var kvp in value)
                {
                    var tmp = (TValue)kvp.Value.Clone();
                    try
                    {
                        target.AddOrUpdate(kvp.Key, tmp, (key, old) => { return tmp; });
                    }
                    catch
                    {
                        // Ignore
                    }
                }
            }
            return target;
        }
    }
}
