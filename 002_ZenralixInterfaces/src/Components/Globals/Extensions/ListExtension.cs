using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;

namespace Zenralix.Interfaces.Components.Globals.Extensions
{
    [ExcludeFromCodeCoverage]
    public static class ListExtension
    {
        /// <summary>
        /// Appends the items that the collection does not already contain (default equality),
        /// keeping their order; repeats within items are added once.
        /// </summary>
        public static void AddUniqueRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            if (items == null)
            {
                return;
            }

            foreach (var item in items)
            {
                if (!collection.Contains(item))
                {
                    collection.Add(item);
                }
            }
        }

        /// <summary>
        /// Replaces the item at index, or appends item when index is outside the list (e.g. -1
        /// from a failed lookup).
        /// </summary>
        public static void AddOrReplace<T>(this IList<T> list, int index, T item)
        {
            if (index >= 0 && index < list.Count)
            {
                list[index] = item;
            }
            else
            {
                list.Add(item);
            }
        }

        /// <summary>
        /// Every non-empty subset of the values, each in the original order: [a, b] gives [a],
        /// [b], [a, b]. 2^n - 1 subsets, so meant for short lists.
        /// </summary>
        public static IEnumerable<IList<T>> GetCombinations<T>(this IList<T> values)
        {
            var count = values?.Count ?? 0;
            for (var mask = 1L; mask < 1L << count; mask++)
            {
                var subset = new List<T>();
                for (var i = 0; i < count; i++)
                {
                    if ((mask & (1L << i)) != 0)
                    {
                        subset.Add(values[i]);
                    }
                }

                yield return subset;
            }
        }

        /// <summary>
        /// Every ordering of the values: [a, b] gives [a, b] and [b, a]; n! results.
        /// </summary>
        public static IEnumerable<IList<T>> GetPermutations<T>(this IEnumerable<T> values)
        {
            var items = values?.ToList() ?? new List<T>();
            if (items.Count <= 1)
            {
                yield return items;
                yield break;
            }

            for (var i = 0; i < items.Count; i++)
            {
                var rest = items.Where((_, index) => index != i);
                foreach (var permutation in rest.GetPermutations())
                {
                    permutation.Insert(0, items[i]);
                    yield return permutation;
                }
            }
        }
    }
}
