/*
 * Splits a sequence into consecutive groups of size items by integer division of each index; 7
 * items with size 3 give groups of 3, 3 and 1.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valvabex.Generics.Extensions
{
    public static class ExtensionsLinq
    {
        public static IEnumerable<IEnumerable<T>> Batch<T>(this IEnumerable<T> items, int size)
        {
            return
                items.Select((item, index) => new { item, index })
                     .GroupBy(x => x.index / size)
                     .Select(g => g.Select(x => x.item));
        }
    }
}
