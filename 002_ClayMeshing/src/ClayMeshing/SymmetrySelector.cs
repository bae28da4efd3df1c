/*
 * Translates selections on a symmetric clay between a global index space and the base block of the
 * mesh. Edge and vertex indices are laid out as up to eight consecutive blocks, one per component
 * code (0 base, 1 X, 2 Y, 3 Z, 4 XY, 5 XZ, 6 YZ, 7 XYZ), and each mirrored block leaves out the
 * elements lying on its symmetry planes. ComputeSymmetryOffsets sizes and places these blocks,
 * GroupByComponent sorts indices into them, and BuildMappingsForIndex links each index to its
 * copies in the other blocks. Faces instead use equal-size blocks ordered by the codes from
 * GetCornerIndices. The resulting SymmetryGroupMap, keyed by component code, is then flattened,
 * filtered or looked up by the internal helpers.
 */
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ClayMeshing
{
    /// <summary>
    /// Holds no fields; every method works only from its arguments, so calls can come in any order.
    /// </summary>
    internal static class SymmetrySelector
    {
        #region Logical Symmetries

        /// <summary>
        /// Collapses a selection given in global symmetric indices to base-block indices. It
        /// returns them with a highlight mask whose length is the clay's element count for the
        /// mode. Object mode passes the list through with a one-bit mask, set when anything is
        /// selected. The returned list follows the HashSet's order, not the input's.
        /// </summary>
        internal static Tuple<List<int>, BitArray> ComputeSymmetricSelection(Clay clay, SymmetryInfoV2 symmetry, List<int> preSymSelection, SelectionMode selectionMode)
        {
            if (selectionMode == SelectionMode.Object)
            {
                return new Tuple<List<int>, BitArray>(preSymSelection, new BitArray(1, preSymSelection.Count > 0));
            }

            HashSet<int> updatedSelection = new HashSet<int>();
            int count = 0;
            if (selectionMode == SelectionMode.Face)
            {
                count = clay.Faces.Length;
                // Face blocks all have clay.Faces.Length entries, so the modulo gives the base
                // face: with 10 faces, indices 3, 13 and 23 all collapse to 3. A null selection
                // leaves the set empty.
                preSymSelection?.ForEach(x => updatedSelection.Add(x % count));
            }
            else if (selectionMode == SelectionMode.Edge)
            {
                count = clay.Edges.Length;
                var symmetrisedEdges = BuildEdgeSymmetryMap(preSymSelection, count, symmetry);
                // Flattening turns every mirrored entry into its base index through Mappings[0]. A
                // null map, from an empty selection or a first element of -1, gives an empty set.
                updatedSelection = FlattenSymmetryLogicalIndicies(symmetrisedEdges);
            }
            else //SelectionMode.Vertex:
            {
                count = clay.Vertices.Length;
                var symmetrisedVerts = BuildVertexSymmetryMap(preSymSelection, count, symmetry);
                updatedSelection = FlattenSymmetryLogicalIndicies(symmetrisedVerts);
            }

            // Drops the -1 sentinel so it never reaches the bit array.
            updatedSelection.Remove(-1);
            var combinedLogicalSelection = updatedSelection.ToList();

            // Selection highlighting
            return new Tuple<List<int>, BitArray>(combinedLogicalSelection,
                BitArrayHelpers.ToBitArray(combinedLogicalSelection, count));
        }

        /// <summary>
        /// Dispatches to the per-mode builders. Object mode gets an empty map rather than null,
        /// whereas the builders return null for an empty selection. The trailing null is reached
        /// only for a mode value outside the four cases.
        /// </summary>
        internal static SymmetryGroupMap BuildSymmetryMap(List<int> selection, SelectionMode selectionMode, SymmetryInfoV2 symmetry, Clay clay)
        {
            switch (selectionMode)
            {
                case SelectionMode.Object:
                    return new SymmetryGroupMap();
                case SelectionMode.Face:
                    return BuildFaceSymmetryMap(selection, clay.Faces.Length, symmetry);
                case SelectionMode.Edge:
                    return BuildEdgeSymmetryMap(selection, clay.Edges.Length, symmetry);
                case SelectionMode.Vertex:
                    return BuildVertexSymmetryMap(selection, clay.Vertices.Length, symmetry);
            }

            return null;
        }

        #region Symmetry Helper Functions

        internal static SymmetryGroupMap BuildEdgeSymmetryMap(List<int> preSymSelection,
            int numEdges, SymmetryInfoV2 symmetry)
        {
            // An empty list, or one whose first entry is -1, counts as no selection.
            if (preSymSelection == null || preSymSelection.Count == 0 || preSymSelection[0] == -1) return null;

            // symmetrise the edges
            return BuildSymmetryMap(preSymSelection, numEdges, symmetry, symmetry.SymmetryEdgeEdges);
        }

        /// <summary>
        /// Builds the mode's symmetry map and returns the base-block index (Mappings[0]) of each
        /// entry in the group whose component code equals totalComponentLength. A zero value or an
        /// unknown mode returns the input unchanged. A missing group or an empty selection yields
        /// an empty list.
        /// </summary>
        internal static List<int> GetSymmetricPartners(List<int> preFilterSelection, int totalComponentLength,
            Clay clay, SymmetryInfoV2 symInfo, SelectionMode mode)
        {
            // Return early for the base case, no filter will happen
            if(totalComponentLength == 0) 
                return preFilterSelection;

            // Get a table of the symmetrized geometry
            SymmetryGroupMap geoTable;
            switch (mode)
            {
                case SelectionMode.Vertex:
                    geoTable = BuildVertexSymmetryMap(preFilterSelection, clay.Vertices.Length, symInfo);
                    break;
                case SelectionMode.Edge:
                    geoTable = BuildEdgeSymmetryMap(preFilterSelection, clay.Edges.Length, symInfo);
                    break;
                case SelectionMode.Face:
                    geoTable = BuildFaceSymmetryMap(preFilterSelection, clay.Faces.Length, symInfo);
                    break;
                default:
                    return preFilterSelection;
            }

            // Now do the actual filtering
            List<int> filteredSelection = new List<int>(preFilterSelection.Count);
            if (geoTable == null || !geoTable.ContainsKey(totalComponentLength))
                return filteredSelection;
            // Group keys are component codes, so only the selected elements in that one block
            // contribute, in the map's stored order.
            foreach ( var mapping in geoTable[totalComponentLength])
                filteredSelection.Add(mapping.Mappings[0]);

            return filteredSelection;
        }

        internal static SymmetryGroupMap BuildFaceSymmetryMap(List<int> preSymSelection,
            int numFaces, SymmetryInfoV2 symmetry)
        {
            if (preSymSelection == null || preSymSelection.Count == 0 || preSymSelection[0] == -1) return null;

            // Unlike edges and vertices, face blocks are full-size copies with no boundary
            // removal. A face's copy in the block at position j of symAxis is therefore its local
            // index plus j * numFaces.
            var symmetrizedOutput = new SymmetryGroupMap();
            var symAxis = SymmetryInfoV2.GetCornerIndices(symmetry.Axis);
            foreach (var index in preSymSelection)
            {
                var comp = index;

                // Get component index
                var compIndex = symAxis[comp/numFaces];
                if (!symmetrizedOutput.ContainsKey(compIndex))
                    symmetrizedOutput.Add(compIndex, new List<SymmetryMapping>());

                // Generate int dictionary
                Dictionary<int, int> globalInts = new Dictionary<int, int>();
                var normalisedComp = comp % numFaces;
                // Trace for index 13, 10 faces, symAxis [a, b]: normalisedComp starts at 3, so a
                // maps to 3; it then becomes 13, and b, the face's own block, is skipped.
                foreach (var otherAxis in symAxis)
                {
                    if (otherAxis != compIndex)
                    {
                        globalInts.Add(otherAxis, normalisedComp);
                    }
                    normalisedComp += numFaces;
                }


                // Id keeps the original global index, and the dictionary holds the copy in every
                // other block.
                var convectedEdge = new SymmetryMapping(index, globalInts);

                symmetrizedOutput[compIndex].Add(convectedEdge);
            }

            return symmetrizedOutput;
        }

        /// <summary>
        /// Works like BuildEdgeSymmetryMap with the same block layout, but the elements dropped
        /// from mirrored blocks come from SymmetryEdgeVertices.
        /// </summary>
        internal static SymmetryGroupMap BuildVertexSymmetryMap(List<int> preSymSelection,
            int numVerts, SymmetryInfoV2 symmetry)
        {
            if (preSymSelection == null || preSymSelection.Count == 0 || preSymSelection[0] == -1) return null;

            // symmetrise the vertices
            return BuildSymmetryMap(preSymSelection, numVerts, symmetry, symmetry.SymmetryEdgeVertices);
        }

        /// <summary>
        /// Gives the element count across all blocks before boundary elements are removed: 1, 2, 4
        /// or 8 times the base count for zero to three axes.
        /// </summary>
        internal static int ScaleBySymmetryFactor(int totalComponentsOfType, SymmetryInfoV2 symmetry)
        {
            var multiplier = GetSymmetryMultiplier(symmetry.Axis);

            return totalComponentsOfType * multiplier;
        }

        /// <summary>
        /// Computes the total element count across all active blocks, which matches the sum of the
        /// block sizes from ComputeSymmetryOffsets. Each single-axis block loses its own boundary
        /// set, and each paired or triple block loses the union of its axes' sets. Example: X|Y, 10
        /// selected, X bounds {1,2}, Y bounds {2,3}: 40 - (2 + 2 + 3) = 33.
        /// </summary>
        internal static int CountUniqueSymmetricElements(int selectionCount, SymmetryAxis axis, AxisEdgeMap symmetryBounds)
        {
            // Get symmetrized count
            var multiplier = GetSymmetryMultiplier(axis);
            var adjustedCount = selectionCount * multiplier;

            // Now we have to remove the double-counted edges.
            var countRemoved = 0;
            if (axis.HasFlag(SymmetryAxis.X))
                countRemoved += symmetryBounds[SymmetryAxis.X].Count;

            if (axis.HasFlag(SymmetryAxis.Y))
                countRemoved += symmetryBounds[SymmetryAxis.Y].Count;

            // HasFlag with a combined value is true only when every flag in it is set, so this
            // runs only when both X and Y are active.
            if (axis.HasFlag(SymmetryAxis.X | SymmetryAxis.Y))
            {
                var duplicateCount = new HashSet<int>(symmetryBounds[SymmetryAxis.X]);
                symmetryBounds[SymmetryAxis.Y].ForEach(edge => duplicateCount.Add(edge));
                // The union counts an element on both planes once, so it is removed only once from
                // the XY block.
                countRemoved += duplicateCount.Count;
            }

            if (axis.HasFlag(SymmetryAxis.Z))
                countRemoved += symmetryBounds[SymmetryAxis.Z].Count;

            if (axis.HasFlag(SymmetryAxis.X | SymmetryAxis.Z))
            {
                var duplicateCount = new HashSet<int>(symmetryBounds[SymmetryAxis.X]);
                symmetryBounds[SymmetryAxis.Z].ForEach(edge => duplicateCount.Add(edge));
                countRemoved += duplicateCount.Count;
            }

            if (axis.HasFlag(SymmetryAxis.Y | SymmetryAxis.Z))
            {
                var duplicateCount = new HashSet<int>(symmetryBounds[SymmetryAxis.Y]);
                symmetryBounds[SymmetryAxis.Z].ForEach(edge => duplicateCount.Add(edge));
                countRemoved += duplicateCount.Count;
            }

            // The XYZ block drops the union of all three boundary sets.
            if (axis.HasFlag(SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z))
            {
                var duplicateCount = new HashSet<int>(symmetryBounds[SymmetryAxis.X]);
                symmetryBounds[SymmetryAxis.Y].ToList().ForEach(edge => duplicateCount.Add(edge));
                symmetryBounds[SymmetryAxis.Z].ToList().ForEach(edge => duplicateCount.Add(edge));
                countRemoved += duplicateCount.Count;
            }

            return adjustedCount - countRemoved;
        }

        /// <summary>
        /// Takes the boundary vertices of the selection on sourceClay, keeps those listed in
        /// EdgeSymmetryBounds, and symmetrises them as edge indices against clay's edge count. When
        /// nothing survives, an empty list is returned; otherwise the result comes from the map's
        /// CollectUniqueIds.
        /// </summary>
        internal static List<int> GetEdgeSymmetricIndices(Clay clay, Clay sourceClay, List<int> selection, SymmetryInfoV2 symInfo)
        {
            var boundaryEdges = FilterByMembership(RegionTopology.GetBoundaryVertices(sourceClay, selection), symInfo.EdgeSymmetryBounds);
            var symmetryMap = BuildSymmetryMap(boundaryEdges, SelectionMode.Edge, symInfo, clay);
            if (symmetryMap == null)
                return new List<int>();

            return symmetryMap.CollectUniqueIds();
        }

        /// <summary>
        /// Keeps the candidates found in allowed, preserving their order and any duplicates; the
        /// hash set makes each lookup constant time.
        /// </summary>
        internal static List<int> FilterByMembership(List<int> candidates, List<int> allowed)
        {
            HashSet<int> allowedSet = new HashSet<int>(allowed);
            List<int> filtered = new List<int>();
            foreach (var candidate in candidates)
            {
                if (allowedSet.Contains(candidate))
                    filtered.Add(candidate);
            }

            return filtered;
        }

        /// <summary>
        /// Returns block sizes (Item1) and block start offsets (Item2), indexed by component code.
        /// Each mirrored block drops the elements on its planes, since those coincide with the
        /// base. Inactive blocks get -1 in both arrays before the offsets are back-filled.
        /// </summary>
        internal static Tuple<int[], int[]> ComputeSymmetryOffsets(SymmetryAxis symAxis, AxisEdgeMap symBounds,
            int selectionCount)
        {
            // Generate key array
            SymmetryAxis order = SymmetryAxis.none;

            // Create item buffer
            int[] buffer = new int[8];
            int[] offsetIndices = new int[8];

            // Add the base compoment
            buffer[0] = selectionCount;
            offsetIndices[0] = 0;
            int count = buffer[0];
            var offset = buffer[0];

            // X is the easier one to handle
            if (symAxis.HasFlag(SymmetryAxis.X))
            {
                // Remove overlapping components
                buffer[1] = count - symBounds[SymmetryAxis.X].Count; // Remove overlapping elements
                // Blocks are packed in code order, so each active block starts where the previous
                // active one ended. With X only, 10 elements and X bounds of 2, sizes start [10,
                // 8] and offsets start [0, 10].
                offsetIndices[1] = offset;
                offset += buffer[1];
                order |= SymmetryAxis.X;
            }
            else
            {
                buffer[1] = -1;
                offsetIndices[1] = -1;
            }

            // Y is easier too
            if (symAxis.HasFlag(SymmetryAxis.Y))
            {
                buffer[2] = count - symBounds[SymmetryAxis.Y].Count;
                offsetIndices[2] = offset;
                offset += buffer[2];
                order |= SymmetryAxis.Y;
            }
            else
            {
                buffer[2] = -1;
                offsetIndices[2] = -1;
            }

            // Z is easier too
            if (symAxis.HasFlag(SymmetryAxis.Z))
            {
                buffer[3] = count - symBounds[SymmetryAxis.Z].Count;
                offsetIndices[3] = offset;
                offset += buffer[3];
                order |= SymmetryAxis.Z;
            }
            else
            {
                buffer[3] = -1;
                offsetIndices[3] = -1;
            }

            // XY pairs
            if (symAxis.HasFlag(SymmetryAxis.X | SymmetryAxis.Y))
            {
                var duplicateCount = new HashSet<int>(symBounds[SymmetryAxis.X]);
                symBounds[SymmetryAxis.Y].ForEach(edge => duplicateCount.Add(edge));
                // XY drops the union of the X and Y sets; with X {1,2}, Y {2,3} and 10 elements,
                // that gives 10 - 3 = 7.
                buffer[4] = buffer[0] - duplicateCount.Count;
                offsetIndices[4] = offset;
                offset += buffer[4];
            }
            else
            {
                buffer[4] = -1;
                offsetIndices[4] = -1;
            }

            // XZ
            if (symAxis.HasFlag(SymmetryAxis.X | SymmetryAxis.Z))
            {
                var duplicateCount = new HashSet<int>(symBounds[SymmetryAxis.X]);
                symBounds[SymmetryAxis.Z].ForEach(edge => duplicateCount.Add(edge));
                buffer[5] = buffer[0] - duplicateCount.Count;
                offsetIndices[5] = offset;
                offset += buffer[5];
            }
            else
            {
                buffer[5] = -1;
                offsetIndices[5] = -1;
            }

            // YZ
            if (symAxis.HasFlag(SymmetryAxis.Y | SymmetryAxis.Z))
            {
                var duplicateCount = new HashSet<int>(symBounds[SymmetryAxis.Y]);
                symBounds[SymmetryAxis.Z].ForEach(edge => duplicateCount.Add(edge));
                buffer[6] = buffer[0] - duplicateCount.Count;
                offsetIndices[6] = offset;
                offset += buffer[6];
            }
            else
            {
                buffer[6] = -1;
                offsetIndices[6] = -1;
            }

            // XYZ
            if (symAxis.HasFlag(SymmetryAxis.X | SymmetryAxis.Y | SymmetryAxis.Z))
            {
                var duplicateCount = new HashSet<int>(symBounds[SymmetryAxis.X]);
                symBounds[SymmetryAxis.Y].ToList().ForEach(edge => duplicateCount.Add(edge));
                symBounds[SymmetryAxis.Z].ToList().ForEach(edge => duplicateCount.Add(edge));
                buffer[7] = buffer[0] - duplicateCount.Count;
                offsetIndices[7] = offset;
                offset += buffer[7];
            }
            else
            {
                buffer[7] = -1;
                offsetIndices[7] = -1;
            }

            // Back-fill: each inactive offset takes the start of the next active block, which
            // gives it an empty range in GroupByComponent; inactive blocks after the last active
            // one stay -1. Example X|Z, 10 elements, X {1,2}, Z {4,5,6}: [0,10,-1,18,-1,25,-1,-1]
            // becomes [0,10,18,18,25,25,-1,-1].
            var lastValidIndex = offsetIndices[7];
            for (int i = 6; i >= 0; i--)
            {
                if (offsetIndices[i] == -1)
                {
                    offsetIndices[i] = lastValidIndex;
                }
                else
                {
                    lastValidIndex = offsetIndices[i];
                }
            }

            return new Tuple<int[], int[]>(buffer, offsetIndices); ;
        }

        /// <summary>
        /// Here preSymSelection is a component code: for each selected base-block element the
        /// method returns its copy in that block. Base elements on that block's planes have no
        /// entry in Mappings and are dropped, and selections outside the base block are ignored.
        /// Codes of 0 or below, and Object mode, return the input unchanged.
        /// </summary>
        internal static List<int> GetPrimarySymmetricIndices(List<int> edges, int preSymSelection, Clay clay,
            SymmetryInfoV2 symInfo, SelectionMode selectionMode)
        {
            // Skip if the tool doesn't matter
            if (preSymSelection <= 0 || selectionMode == SelectionMode.Object) 
                return edges;

            // Symmetrizing
            SymmetryGroupMap symmetrizedList;
            switch (selectionMode)
            {
                case SelectionMode.Vertex:
                    symmetrizedList = BuildVertexSymmetryMap(edges, clay.Vertices.Length, symInfo);
                    break;
                case SelectionMode.Edge:
                    symmetrizedList = BuildEdgeSymmetryMap(edges, clay.Edges.Length, symInfo);
                    break;
                case SelectionMode.Face:
                    symmetrizedList = BuildFaceSymmetryMap(edges, clay.Faces.Length, symInfo);
                    break;
                default:
                    return edges;
            }

            // Filtering
            List<int> filteredTool = new List<int>();
            if (symmetrizedList == null || !symmetrizedList.ContainsKey(0))
                return filteredTool;
            foreach (var entry in symmetrizedList[0])
            {
                // An empty mapping means no other block is active, so the base element itself is
                // kept.
                if (entry.Mappings.Count == 0)
                {
                    filteredTool.Add(entry.Id);
                    continue;
                }

                if (entry.Mappings.ContainsKey(preSymSelection))
                {
                    filteredTool.Add(entry.Mappings[preSymSelection]);
                }
            }

            return filteredTool;
        }

        /// <summary>
        /// Converts a local index in a mirrored block, which skips boundary elements, back to a
        /// base index by stepping over each boundary at or below the running rank. Boundaries are
        /// walked in ascending order, so each step can push the rank past later ones. Example:
        /// boundaries {2,5}, local 4: 2 ≤ 4 gives 5, then 5 ≤ 5 gives 6, so local 4 is base element
        /// 6.
        /// </summary>
        private static int ExpandIndexPastBoundaries(int index, int component, AxisEdgeMap edgeMap)
        {
            SortedSet<int> boundaries = GetComponentBoundaries(component, edgeMap);
            if (boundaries.Count == 0)
                return index;

            int rank = index;
            boundaries.ToList().ForEach(boundary =>
            {
                if (boundary <= rank)
                    rank++;
            });
            return rank;
        }

        /// <summary>
        /// Returns 2 raised to the number of active axes.
        /// </summary>
        private static int GetSymmetryMultiplier(SymmetryAxis axis)
        {
            int axisCount = 0;
            if (axis.HasFlag(SymmetryAxis.X))
                axisCount++;
            if (axis.HasFlag(SymmetryAxis.Y))
                axisCount++;
            if (axis.HasFlag(SymmetryAxis.Z))
                axisCount++;

            return 1 << axisCount;
        }

        /// <summary>
        /// Builds the copy table for one global index. Key 0 holds the base index, left out when
        /// the index is already in the base block, and each other active block maps to its own
        /// global index. Blocks whose planes contain the base element are skipped, since that
        /// element has no copy there.
        /// </summary>
        private static Dictionary<int, int> BuildMappingsForIndex(int index, int[] offsets, int[] counts, int component, AxisEdgeMap edgeMap)
        {
            Dictionary<int, int> mappings = new Dictionary<int, int>();
            int localIndex = index - offsets[component];
            int baseIndex = ExpandIndexPastBoundaries(localIndex, component, edgeMap);
            if (component != 0)
                mappings.Add(0, baseIndex);

            for (int i = 1; i < 8; i++)
            {
                // Inactive blocks carry a size of -1 and are skipped, as is the element's own
                // block.
                if (counts[i] != -1 && i != component)
                {
                    SortedSet<int> boundaries = GetComponentBoundaries(i, edgeMap);
                    if (!boundaries.Contains(baseIndex))
                    {
                        int mappedIndex;
                        if (boundaries.Count == 0)
                        {
                            mappedIndex = baseIndex + offsets[i];
                        }
                        else
                        {
                            // Subtracting the boundaries below baseIndex gives the local index in
                            // block i. Example: X bounds {2,5}, X block starting at 10, base 6:
                            // two boundaries lie below, so 4 + 10 = 14, the reverse of the
                            // ExpandIndexPastBoundaries example.
                            int offset = baseIndex;
                            boundaries.ToList().ForEach(boundary =>
                            {
                                if (boundary < baseIndex)
                                    offset--;
                            });
                            mappedIndex = offset + offsets[i];
                        }
                        mappings.Add(i, mappedIndex);
                    }
                }
            }

            return mappings;
        }

        /// <summary>
        /// Collapses a map to base indices: base-block entries give their Id, all others their
        /// Mappings[0]. A null map gives an empty set, and copies of the same element merge into
        /// one.
        /// </summary>
        internal static HashSet<int> FlattenSymmetryLogicalIndicies(SymmetryGroupMap symmetryMap)
        {
            HashSet<int> indices = new HashSet<int>();
            if (symmetryMap == null)
                return indices;

            foreach (var group in symmetryMap)
            {
                if (group.Key == 0)
                    group.Value.ForEach(mapping => indices.Add(mapping.Id));
                else
                    group.Value.ForEach(mapping => indices.Add(mapping.Mappings[0]));
            }

            return indices;
        }

        /// <summary>
        /// Puts each global index in the first block whose range [offsets[c], offsets[c+1]) holds
        /// it. A following offset of -1 makes the range open-ended, and block 7 takes whatever is
        /// left. Back-filled inactive blocks have empty ranges and never match. Example with
        /// offsets [0,10,18,18,25,25,-1,-1]: 20 falls in block 3 and 30 in block 5.
        /// </summary>
        private static Dictionary<int, List<int>> GroupByComponent(List<int> selection, int[] offsets)
        {
            Dictionary<int, List<int>> groups = new Dictionary<int, List<int>>();
            for (int i = 0; i < selection.Count; i++)
            {
                int index = selection[i];
                for (int component = 0; component < 8; component++)
                {
                    if (component == 7 || ((index < offsets[component + 1] || offsets[component + 1] == -1) && index >= offsets[component]))
                    {
                        if (!groups.ContainsKey(component))
                            groups.Add(component, new List<int>());

                        groups[component].Add(index);
                        break;
                    }
                }
            }

            return groups;
        }

        /// <summary>
        /// Unions the boundary lists of every non-none enum value contained in the axis that
        /// AxisFromCode returns for the code; an axis of none gives an empty set. The sorted set
        /// removes duplicates and orders values ascending, which the rank arithmetic in the callers
        /// relies on.
        /// </summary>
        private static SortedSet<int> GetComponentBoundaries(int component, AxisEdgeMap edgeMap)
        {
            SortedSet<int> boundaries = new SortedSet<int>();
            SymmetryAxis axis = SymmetryInfoV2.AxisFromCode(component);
            if (axis != SymmetryAxis.none)
            {
                foreach (SymmetryAxis singleAxis in Enum.GetValues(typeof(SymmetryAxis)))
                {
                    if (singleAxis != SymmetryAxis.none && axis.HasFlag(singleAxis))
                        edgeMap[singleAxis].ForEach(edge => boundaries.Add(edge));
                }
            }

            return boundaries;
        }

        /// <summary>
        /// Builds the edge and vertex maps: sizes the blocks from count, the base element count,
        /// groups the selection by block, and records each index's copies. Groups are keyed by
        /// component code, and each entry's Id keeps the original global index.
        /// </summary>
        private static SymmetryGroupMap BuildSymmetryMap(List<int> preSymSelection, int count, SymmetryInfoV2 symmetry, AxisEdgeMap edgeMap)
        {
            if (preSymSelection == null || preSymSelection.Count == 0 || preSymSelection[0] == -1) return null;

            var offsets = ComputeSymmetryOffsets(symmetry.Axis, edgeMap, count);
            var groups = GroupByComponent(preSymSelection, offsets.Item2);
            var symmetrizedOutput = new SymmetryGroupMap();
            foreach (var group in groups)
            {
                var entries = new List<SymmetryMapping>();
                foreach (var index in group.Value)
                {
                    var mappings = BuildMappingsForIndex(index, offsets.Item2, offsets.Item1, group.Key, edgeMap);
                    entries.Add(new SymmetryMapping(index, mappings));
                }
                symmetrizedOutput.Add(group.Key, entries);
            }

            return symmetrizedOutput;
        }

        #endregion
        #endregion
    }
}
