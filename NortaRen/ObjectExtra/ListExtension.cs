/*
 * Adds a deep copy and lock-guarded access to the last item for List<T>, and declares a comparer
 * interface and a matcher interface. The locks are taken on the list object itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace NortaRen.ObjectExtra
{
    public static class ListExtension
    {
        /// <summary>
        /// Define of "Interface for Comparer (2 Items)"
        /// </summary>
        public interface ICompareTo<T>
        {
            Int16 CompareTo(T obj1, T obj2);
        }
        /// <summary>
        /// Define of "Interface of matcher for Item"
        /// </summary>
        public interface IMatchCriteria<T>
        {
            bool IsMatch(T obj);
        }
        /// <summary>
        /// deep cloning a List
        /// </summary>
        /// <typeparam name="T">Type should be inherited from "ICloneable"</typeparam>
        public static List<T> Clone<T>(this List<T> value) where T : ICloneable
        {
            List<T> target = new List<T>();
            if(value != null)
            {
                foreach (var item in value)
                {
                    try
                    {
                        // An item whose Clone throws is skipped, and so is a null item, so the
                        // copy can be shorter than the source.
                        target.Add((T)item.Clone());
                    }
                    catch
                    {
                        // Ignore
                    }
                }
            }
            return target;
        }
        public static void RemoveLast<T>(this List<T> value)
        {
            // The lock only holds off other code that also locks on this same list instance. An
            // empty list is left unchanged.
            lock (value)
            {
                if (value.Count > 0)
                {
                    value.RemoveAt(value.Count - 1);
                }
            }
        }
        public static T Last<T>(this List<T> value)
        {
            // An empty list returns default(T), such as null or 0, which cannot be told apart from
            // a stored default value.
            T result = default(T);
            lock (value)
            {
                if (value.Count > 0)
                {
                    result = value[value.Count - 1];
                }
            }
            return result;
        }
    }
}
