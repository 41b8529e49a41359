/*
 * Adds an indexed Any for lists that stops at the first element the filter accepts, and returns
 * false for an empty list.
 */
using System;
using System.Collections.Generic;

namespace thaums
{
    static class CollectionExtensions
    {
        public static bool Any<T>(this IList<T> source, Func<T, bool> filter)
        {
            for(int i = 0; i < source.Count; i++)
            {
                if (filter(source[i]))
                    return true;
            }

            return false;
        }
    }
}
