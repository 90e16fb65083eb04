/*
 * Starts or continues a LINQ sort whose direction is chosen at run time by a flag, picking the
 * ascending or descending operator so callers don't have to branch.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dratanor.ConnectionManager.Common.Utils
{
    public static class ListOrderExtension
    {
        public static IOrderedEnumerable<T> ThenOrder<T, TKey>(this IOrderedEnumerable<T> source, Func<T, TKey> selector, bool ascending)
        {
            return ascending ? source.ThenBy(selector) : source.ThenByDescending(selector);
        }

        public static IOrderedEnumerable<T> Order<T, TKey>(this IEnumerable<T> source, Func<T, TKey> selector, bool ascending)
        {
            return ascending ? source.OrderBy(selector) : source.OrderByDescending(selector);
        }
    }
}
