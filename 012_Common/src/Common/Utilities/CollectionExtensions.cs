/*
 * Adds an extension that treats a null sequence and a sequence with no elements the same way, as
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratanor.ConnectionManager.Common.Utils
{
    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this IEnumerable<T> enumerable)
        {
            return enumerable == null || !enumerable.Any();
        }
    }
}
