/*
 * Groups lists of indices under a name and a selection mode, with one list per Guid, and reports
 * whether any list holds an index.
 */
using System;
using System.Collections.Generic;

using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
    internal class SelectionGroup
    {
        internal SelectionGroup(string name, ClayKernel.SelectionMode selectionMode)
        {
            Name = name;
            SelectionMode = selectionMode;
            Sets = new Dictionary<Guid, List<int>>();
        }

        public string Name { get; set; }

        public Dictionary<Guid, List<int>> Sets { get; set; }

        public ClayKernel.SelectionMode SelectionMode { get; set; }

        /// <summary>
        /// Returns true when Sets has no entries or every list is empty; the first list with an
        /// entry ends the scan.
        /// </summary>
        public bool IsEmpty()
        {
            foreach (var set in Sets)
            {
                if (set.Value.Count > 0)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
