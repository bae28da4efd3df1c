/*
 * Groups symmetric vertex sets by an integer set key, where each key holds SymmetryMapping entries
 * that pair a member id with its counterparts in other sets. Key 0 acts as the reference set:
 * several methods translate members of other sets into set-0 ids through Mappings[0], so every
 * such member needs a key-0 entry or the lookup throws. The methods classify the selection, gather
 * ids, or build set and reference lookups from the same stored mappings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Symmetry.Selection;

namespace ClayMeshing
{
    /// <summary>
    /// A struct, so copies share the same Mappings dictionary reference.
    /// </summary>
    internal struct SymmetryMapping
    {
        /// <summary>
        /// Maps another set's key to the id paired with Id in that set.
        /// </summary>
        internal Dictionary<int, int> Mappings;
        internal int Id;

        internal SymmetryMapping(int mirrored, Dictionary<int, int> pairDict)
        {
            Id = mirrored;
            Mappings = pairDict;
        }
    }

    internal class SymmetryGroupMap : Dictionary<int, List<SymmetryMapping>>
    {
        internal SymmetrySelectionType GetSelectionType()
        {
            // An empty map also lands here, because Count 0 is not greater than 1.
            if (!HasMultipleSets())
            {
                return SymmetrySelectionType.SingleSet;
            }

            // The reference set is whichever key enumerates first, not necessarily key 0.
            int key = Keys.ElementAt(0);
            HashSet<int> startSetIds = new HashSet<int>();
            int setCount = this[key].Count;
            foreach (SymmetryMapping pairInformation in this[key])
            {
                startSetIds.Add(pairInformation.Id);
            }
            foreach (var keyValue in Keys)
            {
                if (keyValue == key)
                {
                    continue;
                }

                // Example: the first set has 2 members and another set has 3, so the sets cannot
                // pair one to one.
                if (setCount != this[keyValue].Count)
                {
                    return SymmetrySelectionType.MultipleSet;
                }

                foreach (SymmetryMapping pairInformation in this[keyValue])
                {
                    if (!pairInformation.Mappings.ContainsKey(key))
                    {
                        return SymmetrySelectionType.MultipleSet;
                    }

                    // if any other sets pairing key is not present in the start set, it is by definition not symmetric
                    if (!startSetIds.Contains(pairInformation.Mappings[key]))
                    {
                        return SymmetrySelectionType.MultipleSet;
                    }
                }
            }

            // Reached only when every other set matches the reference set's size and all its
            // members point back into it.
            return SymmetrySelectionType.MultipleSetSymmetrycSelection;
        }

        internal List<int> GetAllMemberIds()
        {
            HashSet<int> allVertices = new HashSet<int>();

            foreach (var pairInfoList in Values)
            {
                pairInfoList.ForEach(e => {
                    allVertices.Add(e.Id);
                    // Adds partner ids for every key, so ids absent from any Id list can still
                    // appear.
                    e.Mappings.Values.ToList().ForEach(i => allVertices.Add(i));
                });
            }

            return allVertices.ToList();
        }

        internal Dictionary<int, Tuple<int, int>> BuildMemberLookup()
        {
            Dictionary<int, Tuple<int, int>> vertSetDict = new Dictionary<int, Tuple<int, int>>();
            foreach (var keyValue in this)
            {
                var setOrder = keyValue.Key;
                
                foreach (var infoPair in keyValue.Value)
                {
                    // When an id occurs more than once, the first set enumerated keeps it.
                    if (vertSetDict.ContainsKey(infoPair.Id))
                    {
                        continue;
                    }

                    // Example: a set-1 entry with Id 12 and Mappings[0] of 5 stores 12 as (1, 5).
                    vertSetDict.Add(
                        infoPair.Id,
                        new Tuple<int, int>(
                            setOrder,
                            setOrder == 0 ? infoPair.Id : infoPair.Mappings[0]
                            )
                        );
                }
            }

            return vertSetDict;
        }

        internal Dictionary<int, List<int>> GroupIdsByKey()
        {
            Dictionary<int, List<int>> setDictionary = new Dictionary<int, List<int>>();

            foreach (var key in Keys)
            {
                setDictionary.Add(key, new List<int>());
                // Keeps duplicates and order, unlike CollectUniqueIds, which flattens the same
                // set-0 ids into a set.
                this[key].ForEach(
                    e =>
                    setDictionary[key].Add(
                    key == 0 ? e.Id : e.Mappings[0])
                );
            }

            return setDictionary;
        }

        internal List<int> GetKeyList()
        {
            return new List<int>(Keys);
        }

        /// <summary>
        /// Both this and HasSingleSet return false on an empty map.
        /// </summary>
        internal bool HasMultipleSets()
        {
            return (Count > 1);
        }

        internal bool HasSingleSet()
        {
            return (Count == 1);
        }

        internal List<int> CollectUniqueIds()
        {
            HashSet<int> outList = new HashSet<int>();

            foreach(var entry in this)
            {
                if(entry.Key == 0)
                {
                    foreach(var pairInfo in entry.Value)
                    {
                        outList.Add(pairInfo.Id);
                    }
                    continue;
                }

                foreach (var pairInfo in entry.Value)
                {
                    outList.Add(pairInfo.Mappings[0]);
                }
            }

            return outList.ToList();
        }
    }
}
