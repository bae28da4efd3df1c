/*
 * Moves indices down to close the gaps left by removed items, optionally dropping indices that
 * were themselves removed. Both public overloads run each index through RemapIndex and discard any
 * result below zero. removedIndices must be sorted ascending, because the scan stops at the first
 * removed index that is not below the input.
 */
using System.Collections.Generic;
using System.Linq;

namespace ClayMeshing
{
    /// <summary>
    /// Shifts indices down to account for removed items
    /// </summary>
    internal static class IndexRemapper
    {
        internal static List<int> RemapIndices(List<int> removedIndices, List<int> indices, bool dropRemoved)
        {
            var remapped = new List<int>();
            foreach (var index in indices)
            {
                var newIndex = RemapIndex(index, removedIndices, dropRemoved);
                if (newIndex >= 0)
                    remapped.Add(newIndex);
            }
            return remapped;
        }

        /// <summary>
        /// A pair is kept only if both key and value survive. Without dropRemoved, removed [2]
        /// sends keys 2 and 3 both to 2, and Add then throws ArgumentException.
        /// </summary>
        internal static Dictionary<int, int> RemapIndices(List<int> removedIndices, Dictionary<int, int> pairs, bool dropRemoved)
        {
            var remapped = new Dictionary<int, int>();
            for (var i = 0; i < pairs.Count; i++)
            {
                var pair = pairs.ElementAt(i);
                var newKey = RemapIndex(pair.Key, removedIndices, dropRemoved);
                var newValue = RemapIndex(pair.Value, removedIndices, dropRemoved);
                if (newKey >= 0 && newValue >= 0)
                    remapped.Add(newKey, newValue);
            }
            return remapped;
        }

        /// <summary>
        /// New index after removing the given sorted indices | -1 if the index itself was removed and dropRemoved is set
        /// </summary>
        private static int RemapIndex(int index, List<int> removedIndices, bool dropRemoved)
        {
            // Counts the removed indices below the input. With removed [2,5], index 7 becomes 5.
            // Index 5 gives -1 with dropRemoved and 4 without it.
            var shift = 0;
            foreach (var removed in removedIndices)
            {
                if (index > removed)
                {
                    shift++;
                }
                else
                {
                    if (index == removed && dropRemoved)
                        return -1;
                    break;
                }
            }
            return index - shift;
        }
    }
}
