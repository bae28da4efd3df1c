/*
 * Builds a pairing of two edge loops, or of one loop and a guide curve, from the user's selection
 * on clay objects in the active Rhino document. FromSelection is the entry point: it uses the
 * current selection or prompts for one, splits it into connected groups, and sends it down a
 * single-object or a two-object path. When two loops are given, each is classified as open or
 * closed, and the second is reordered so its start and direction line up with the first. Then both
 * loops are ordered and their indices stored. The single-object and guide-curve paths also try to
 * map indices through the object's symmetry data and write the shared
 * SelectionCallback.Instance.SymmetryBroken flag. The prompt changes shared selection state and
 * restores only part of it afterwards.
 */
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using LocalizationGlobal.Localization;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using Rhino.Input;
using Rhino.Input.Custom;
using Rhino.Commands;
using System;
using System.Collections.Generic;
using System.Linq;
using Utils;

namespace Gumballs
{
    /// <summary>
    /// Holds the result of one symmetry selection; instances come from the static factories below,
    /// and each factory returns null when the picked geometry can't be paired.
    /// </summary>
    internal class SymmetrySelection
    {
        /// <summary>
        /// Ordered indices for SourceObject; in the symmetric single-object and guide-curve cases
        /// these are indices remapped through the symmetry group rather than the raw ordered start
        /// indices.
        /// </summary>
        internal List<int> PrimaryIndices;
        /// <summary>
        /// Ordered indices of the second loop, on SourceObject or on OtherObject; stays null when a
        /// guide curve is used.
        /// </summary>
        internal List<int> SecondaryIndices;
        /// <summary>
        /// Set only by the guide-curve path.
        /// </summary>
        internal Curve GuideCurve;
        internal ClayObjectBase SourceObject;
        /// <summary>
        /// Set only when the two loops lie on different objects; null for single-object and
        /// guide-curve results.
        /// </summary>
        internal ClayObjectBase OtherObject;
        /// <summary>
        /// True only for two-object selections whose loops are not classified as Open.
        /// </summary>
        internal bool IsFlipped;
        /// <summary>
        /// Passed through from the callers: true when both loops came from the initial selection,
        /// false when the second loop was picked in the follow-up prompt.
        /// </summary>
        internal bool IsClosed;
        /// <summary>
        /// True only when the single-object or guide-curve path found a symmetry group; two-object
        /// results leave it false.
        /// </summary>
        internal bool IsSymmetric;
        /// <summary>
        /// Key of the symmetry group used; -1 when none applies, while key 0 is kept as a valid
        /// group that skips index remapping.
        /// </summary>
        internal int SymmetryIndex;

        /// <summary>
        /// Sets every field to its empty value; SymmetryIndex starts at -1 so "no group" differs
        /// from group key 0.
        /// </summary>
        internal SymmetrySelection()
        {
            this.PrimaryIndices = null;
            this.SecondaryIndices = null;
            this.GuideCurve = null;
            this.SourceObject = null;
            this.OtherObject = null;
            this.IsFlipped = false;
            this.IsClosed = false;
            this.IsSymmetric = false;
            this.SymmetryIndex = -1;
        }
        
        /// <summary>
        /// Uses the current selection when it holds one or two clay objects, otherwise prompts for
        /// edges, then dispatches on how many objects carry a selection. Returns null when the pick
        /// fails or the count is neither 1 nor 2.
        /// </summary>
        internal static SymmetrySelection FromSelection()
        {
            List<ClayObjectBase> selectedObjects = DocumentTools.GetSelectedObjects<ClayObjectBase>();
            Dictionary<Guid, ObjectSelectionState> selectionStates;
            // Zero objects or more than two can't be paired directly, so a fresh pick is
            // requested.
            if (selectedObjects.Count > 2 || selectedObjects.Count < 1)
            {
                if (!DocumentTools.PickObjects(Localize.sSelect_edges_and_press_Enter, SelectionMode.kPoint, out selectionStates, 0, 0))
                {
                    return null;
                }
            }
            else
            {
                selectionStates = ObjectSelectionState.CreateSelectionStates(selectedObjects);
            }
            // Two entries mean one loop on each of two objects; closed is passed as true because
            // both loops came from this one selection.
            if (selectionStates.Count == 2)
            {
                // ElementAt follows the dictionary's enumeration order, so that order decides
                // which object becomes SourceObject.
                ObjectSelectionState firstState = selectionStates.ElementAt(0).Value;
                ObjectSelectionState secondState = selectionStates.ElementAt(1).Value;
                return SymmetrySelection.FromTwoObjects(firstState.ClayObjectSelected, secondState.ClayObjectSelected, firstState.DocumentSelection, secondState.DocumentSelection, true);
            }
            // One entry may still hold two loops; FromSingleObject splits it.
            if (selectionStates.Count == 1)
            {
                ObjectSelectionState state = selectionStates.ElementAt(0).Value;
                return SymmetrySelection.FromSingleObject(state.ClayObjectSelected, state.DocumentSelection);
            }
            return null;
        }

        internal bool HasGuideCurve()
        {
            return this.GuideCurve != null;
        }
        
        /// <summary>
        /// Handles a selection on one object: two connected groups are paired directly, one group
        /// leads to a prompt for a second loop or a guide curve, and any other count yields null.
        /// </summary>
        private static SymmetrySelection FromSingleObject(ClayObjectBase clayObject, List<int> selection)
        {
            // Each connected group of selected indices is treated as one loop; two separate edge
            // rings give Count 2.
            List<List<int>> loops = ClayMeshing.RegionTopology.FindConnectedFaceGroups(clayObject.PrimitiveClay, selection);
            if (loops.Count < 1 || loops.Count > 2)
            {
                return null;
            }
            if (loops.Count == 1)
            {
                Dictionary<Guid, ObjectSelectionState> selectionStates;
                Curve curve = null;
                // The first loop's size caps how many items the follow-up prompt accepts.
                SymmetrySelection.PickSecondLoopOrCurve(loops[0].Count, out selectionStates, out curve);
                // A guide curve, whether already selected in the document or picked in the prompt,
                // takes priority over any picked loop.
                if (curve != null)
                {
                    return SymmetrySelection.FromGuideCurve(clayObject, loops[0], curve);
                }
                // A cancelled prompt leaves selectionStates null, and a pick spread over several
                // objects gives more than one entry; any count other than one returns null.
                if (((selectionStates != null) ? selectionStates.Count : 0) != 1)
                {
                    return null;
                }
                KeyValuePair<Guid, ObjectSelectionState> keyValuePair = selectionStates.ElementAt(0);
                List<List<int>> pickedLoops = ClayMeshing.RegionTopology.FindConnectedFaceGroups(keyValuePair.Value.ClayObjectSelected.PrimitiveClay, keyValuePair.Value.DocumentSelection);
                // The picked edges must form exactly one connected group to serve as the second
                // loop.
                if (pickedLoops.Count != 1)
                {
                    return null;
                }
                // A second loop on another object switches to the two-object path, with closed
                // false since that loop came from the follow-up prompt.
                if (keyValuePair.Key != clayObject.Id)
                {
                    return SymmetrySelection.FromTwoObjects(clayObject, keyValuePair.Value.ClayObjectSelected, loops[0], pickedLoops[0], false);
                }
                // Both loops on the same object; closed is false here, unlike the two-loop case
                // below.
                return SymmetrySelection.FromSingleObject(clayObject, loops[0], pickedLoops[0], false);
            }
            else
            {
                // Both loops came from the initial selection, so closed is true.
                return SymmetrySelection.FromSingleObject(clayObject, loops[0], loops[1], true);
            }
        }

        /// <summary>
        /// Pairs one loop with a guide curve: orders the loop, then tries to map it through the
        /// object's symmetry, keeping the ordered start indices when no group is found.
        /// SecondaryIndices stays null.
        /// </summary>
        private static SymmetrySelection FromGuideCurve(ClayObjectBase clayObject, List<int> loop, Curve guideCurve)
        {
            ClayFaceSetResult faceSet = ClayMeshing.RegionTopology.OrderLoopEdges(clayObject.PrimitiveClay, loop);
            if (faceSet.HasError)
            {
                return null;
            }
            List<int> symmetricIndices;
            int symmetryIndex;
            // symmetryIndex is -1 when the symmetry map is empty and 0 or a group key otherwise.
            bool isSymmetric = SymmetrySelection.TryGetSymmetricIndices(clayObject, faceSet, out symmetricIndices, out symmetryIndex);
            List<int> indices = (isSymmetric ? symmetricIndices : faceSet.StartIndices);
            return new SymmetrySelection
            {
                SourceObject = clayObject,
                PrimaryIndices = indices,
                IsSymmetric = isSymmetric,
                SymmetryIndex = symmetryIndex,
                GuideCurve = guideCurve
            };
        }

        /// <summary>
        /// Pairs two loops on one object. Both must get the same non-Invalid classification, so an
        /// open loop with a closed one returns null; any classification other than Open takes the
        /// closed alignment.
        /// </summary>
        private static SymmetrySelection FromSingleObject(ClayObjectBase clayObject, List<int> firstLoop, List<int> secondLoop, bool closed)
        {
            ClayMeshing.RegionTopology.BoundaryState firstMatch = ClayMeshing.RegionTopology.ClassifyFaceLoop(clayObject.PrimitiveClay, firstLoop, true);
            ClayMeshing.RegionTopology.BoundaryState secondMatch = ClayMeshing.RegionTopology.ClassifyFaceLoop(clayObject.PrimitiveClay, secondLoop, true);
            if (firstMatch == ClayMeshing.RegionTopology.BoundaryState.Invalid || secondMatch != firstMatch)
            {
                return null;
            }
            if (firstMatch != ClayMeshing.RegionTopology.BoundaryState.Open)
            {
                return SymmetrySelection.FromClosedLoops(clayObject, firstLoop, secondLoop, closed);
            }
            return SymmetrySelection.FromOpenLoops(clayObject, firstLoop, secondLoop, closed);
        }

        /// <summary>
        /// Aligns the second loop against the first by projection along the centroid offset; the
        /// object's clay is passed as both sides because both loops lie on it.
        /// </summary>
        private static SymmetrySelection FromClosedLoops(ClayObjectBase clayObject, List<int> firstLoop, List<int> secondLoop, bool closed)
        {
            SymmetrySelection.AlignClosedLoop(clayObject.PrimitiveClay, clayObject.PrimitiveClay, firstLoop, ref secondLoop);
            return SymmetrySelection.CreateSingleObjectSelection(clayObject, firstLoop, secondLoop, closed);
        }

        /// <summary>
        /// Aligns by comparing endpoints instead of projecting along the centroid offset, then
        /// packages the loops the same way.
        /// </summary>
        private static SymmetrySelection FromOpenLoops(ClayObjectBase clayObject, List<int> firstLoop, List<int> secondLoop, bool closed)
        {
            SymmetrySelection.AlignOpenLoop(clayObject.PrimitiveClay, clayObject.PrimitiveClay, firstLoop, ref secondLoop);
            return SymmetrySelection.CreateSingleObjectSelection(clayObject, firstLoop, secondLoop, closed);
        }

        /// <summary>
        /// Orders both aligned loops, then tries the paired symmetry lookup; when it fails both
        /// index lists fall back to the ordered start indices and SymmetryIndex stays -1.
        /// </summary>
        private static SymmetrySelection CreateSingleObjectSelection(ClayObjectBase clayObject, List<int> firstLoop, List<int> secondLoop, bool closed)
        {
            ClayFaceSetResult firstFaceSet = ClayMeshing.RegionTopology.OrderLoopEdges(clayObject.PrimitiveClay, firstLoop);
            ClayFaceSetResult secondFaceSet = ClayMeshing.RegionTopology.OrderLoopEdges(clayObject.PrimitiveClay, secondLoop);
            if (firstFaceSet.HasError || secondFaceSet.HasError)
            {
                return null;
            }
            List<int> primaryIndices;
            List<int> secondaryIndices;
            int symmetryIndex;
            bool isSymmetric = SymmetrySelection.TryGetSymmetricIndices(clayObject, firstFaceSet, secondFaceSet, out primaryIndices, out secondaryIndices, out symmetryIndex);
            return new SymmetrySelection
            {
                SourceObject = clayObject,
                PrimaryIndices = (isSymmetric ? primaryIndices : firstFaceSet.StartIndices),
                SecondaryIndices = (isSymmetric ? secondaryIndices : secondFaceSet.StartIndices),
                IsClosed = closed,
                IsSymmetric = isSymmetric,
                SymmetryIndex = symmetryIndex
            };
        }

        /// <summary>
        /// Looks up symmetry for both loops and succeeds only when both map to the same group key.
        /// Example: keys 2 and 2 give symmetryIndex 2 and SymmetryBroken false; keys 2 and 3 give
        /// -1 and SymmetryBroken true.
        /// </summary>
        private static bool TryGetSymmetricIndices(ClayObjectBase clayObject, ClayFaceSetResult firstFaceSet, ClayFaceSetResult secondFaceSet, out List<int> firstIndices, out List<int> secondIndices, out int symmetryIndex)
        {
            // If the first lookup fails the method returns before the second, so secondIndices is
            // still this empty list.
            firstIndices = new List<int>(firstFaceSet.StartIndices.Count);
            secondIndices = new List<int>(secondFaceSet.StartIndices.Count);
            symmetryIndex = -1;
            int firstSymmetryIndex;
            if (!SymmetrySelection.TryGetSymmetricIndices(clayObject, firstFaceSet, out firstIndices, out firstSymmetryIndex))
            {
                return false;
            }
            int secondSymmetryIndex;
            if (!SymmetrySelection.TryGetSymmetricIndices(clayObject, secondFaceSet, out secondIndices, out secondSymmetryIndex))
            {
                return false;
            }
            // Equal keys, including both 0, count as the same group.
            bool sameGroup = firstSymmetryIndex == secondSymmetryIndex;
            symmetryIndex = sameGroup ? firstSymmetryIndex : -1;
            // The shared flag is written here on both outcomes, whereas the single-loop helper
            // sets it only on failure.
            SelectionCallback.Instance.SymmetryBroken = !sameGroup;
            return sameGroup;
        }

        /// <summary>
        /// Maps one ordered loop through the object's symmetry data. The first key of the symmetry
        /// map is taken as the group; a positive key remaps indices through that group, key 0 keeps
        /// the ordered start indices. Returns false, with symmetryIndex -1 and SymmetryBroken set,
        /// only when the map is null or empty.
        /// </summary>
        private static bool TryGetSymmetricIndices(ClayObjectBase clayObject, ClayFaceSetResult faceSet, out List<int> indices, out int symmetryIndex)
        {
            indices = new List<int>(faceSet.StartIndices.Count);
            symmetryIndex = -1;
            SymmetryInfoV2 symmetryInfo = clayObject.GetSymmetryInfo();
            Clay clay = clayObject.GetClay();
            // The map is built from the ordered end indices in point selection mode.
            SymmetryGroupMap symmetry = ClayMeshing.SymmetrySelector.BuildSymmetryMap(faceSet.EndIndices, SelectionMode.kPoint, symmetryInfo, clay);
            if (symmetry == null || symmetry.Count == 0)
            {
                SelectionCallback.Instance.SymmetryBroken = true;
                return false;
            }
            // Only the first key is used even if the map holds several groups.
            symmetryIndex = symmetry.GetKeyList()[0];
            if (symmetryIndex > 0)
            {
                // An edge-level map over the same end indices, sized by the clay's edge count,
                // supplies the references for the chosen group.
                SymmetryGroupMap groups = ClayMeshing.SymmetrySelector.BuildEdgeSymmetryMap(faceSet.EndIndices, clay.Edges.Length, symmetryInfo);
                List<int> vertexIndices = new List<int>();
                using (List<SymmetryVertexRef>.Enumerator enumerator = groups[symmetryIndex].GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        SymmetryVertexRef vertexRef = enumerator.Current;
                        // Only the first mapping of each reference is kept, giving one index per
                        // reference in the group's order.
                        vertexIndices.Add(vertexRef.Mappings[0]);
                    }
                }
                // The collected indices are converted from point mode to polysurface mode, and the
                // converted list replaces the one allocated above.
                indices = ClayMeshing.BitArrayHelpers.ConvertSelection(clayObject.GetClay(), SelectionMode.kPoint, SelectionMode.kPolySurface, vertexIndices, false).Indices;
            }
            else
            {
                // Key 0 reuses faceSet's own start indices list.
                indices = faceSet.StartIndices;
            }
            return true;
        }

        /// <summary>
        /// Pairs one loop on each of two objects. Each selection must form exactly one connected
        /// group, both groups must be the same size and share a non-Invalid classification, and
        /// both must order without error. Example: a 12-edge ring on each object passes; 12 against
        /// 10 returns null. No symmetry lookup is done here.
        /// </summary>
        private static SymmetrySelection FromTwoObjects(ClayObjectBase firstObject, ClayObjectBase secondObject, List<int> firstSelection, List<int> secondSelection, bool closed)
        {
            List<List<int>> firstLoops = ClayMeshing.RegionTopology.FindConnectedFaceGroups(firstObject.PrimitiveClay, firstSelection);
            if (firstLoops.Count != 1)
            {
                return null;
            }
            List<int> firstLoop = new List<int>(firstLoops[0]);
            List<List<int>> secondLoops = ClayMeshing.RegionTopology.FindConnectedFaceGroups(secondObject.PrimitiveClay, secondSelection);
            if (secondLoops.Count != 1)
            {
                return null;
            }
            List<int> secondLoop = new List<int>(secondLoops[0]);
            if (firstLoop.Count != secondLoop.Count)
            {
                return null;
            }
            ClayMeshing.RegionTopology.BoundaryState firstMatch = ClayMeshing.RegionTopology.ClassifyFaceLoop(firstObject.PrimitiveClay, firstLoop, true);
            ClayMeshing.RegionTopology.BoundaryState secondMatch = ClayMeshing.RegionTopology.ClassifyFaceLoop(secondObject.PrimitiveClay, secondLoop, true);
            if (firstMatch == ClayMeshing.RegionTopology.BoundaryState.Invalid || secondMatch != firstMatch)
            {
                return null;
            }
            ClayFaceSetResult firstFaceSet = ClayMeshing.RegionTopology.OrderLoopEdges(firstObject.PrimitiveClay, firstLoop);
            ClayFaceSetResult secondFaceSet = ClayMeshing.RegionTopology.OrderLoopEdges(secondObject.PrimitiveClay, secondLoop);
            if (firstFaceSet.HasError || secondFaceSet.HasError)
            {
                // Both error messages are written together on one command line.
                RhinoApp.WriteLine(firstFaceSet.ErrorMessage + secondFaceSet.ErrorMessage);
                return null;
            }
            // Alignment and the final packaging work on the ordered end indices, not the raw
            // loops; any classification except Open takes the closed alignment.
            if (firstMatch != ClayMeshing.RegionTopology.BoundaryState.Open)
            {
                return SymmetrySelection.FromTwoClosedLoops(firstObject, secondObject, firstFaceSet.EndIndices, secondFaceSet.EndIndices, closed);
            }
            return SymmetrySelection.FromTwoOpenLoops(firstObject, secondObject, firstFaceSet.EndIndices, secondFaceSet.EndIndices, closed);
        }

        /// <summary>
        /// Closed loops align by projection along the centroid offset, and the result is marked
        /// flipped.
        /// </summary>
        private static SymmetrySelection FromTwoClosedLoops(ClayObjectBase firstObject, ClayObjectBase secondObject, List<int> firstLoop, List<int> secondLoop, bool closed)
        {
            SymmetrySelection.AlignClosedLoop(firstObject.PrimitiveClay, secondObject.PrimitiveClay, firstLoop, ref secondLoop);
            return SymmetrySelection.CreateTwoObjectSelection(firstObject, secondObject, firstLoop, secondLoop, true, closed);
        }

        /// <summary>
        /// Open loops align by endpoint distance, and flipped stays false.
        /// </summary>
        private static SymmetrySelection FromTwoOpenLoops(ClayObjectBase firstObject, ClayObjectBase secondObject, List<int> firstLoop, List<int> secondLoop, bool closed)
        {
            SymmetrySelection.AlignOpenLoop(firstObject.PrimitiveClay, secondObject.PrimitiveClay, firstLoop, ref secondLoop);
            return SymmetrySelection.CreateTwoObjectSelection(firstObject, secondObject, firstLoop, secondLoop, false, closed);
        }
        
        /// <summary>
        /// Orders each aligned loop again and stores the start indices of both; any ordering error
        /// returns null. Both callers pass flipped and closed explicitly, so the defaults are not
        /// used by them.
        /// </summary>
        private static SymmetrySelection CreateTwoObjectSelection(ClayObjectBase firstObject, ClayObjectBase secondObject, List<int> firstLoop, List<int> secondLoop, bool flipped = false, bool closed = true)
        {
            ClayFaceSetResult firstFaceSet = ClayMeshing.RegionTopology.OrderLoopEdges(firstObject.PrimitiveClay, firstLoop);
            ClayFaceSetResult secondFaceSet = ClayMeshing.RegionTopology.OrderLoopEdges(secondObject.PrimitiveClay, secondLoop);
            if (firstFaceSet.HasError || secondFaceSet.HasError)
            {
                return null;
            }
            return new SymmetrySelection
            {
                SourceObject = firstObject,
                OtherObject = secondObject,
                PrimaryIndices = firstFaceSet.StartIndices,
                SecondaryIndices = secondFaceSet.StartIndices,
                IsFlipped = flipped,
                IsClosed = closed
            };
        }

        /// <summary>
        /// Rotates and, if needed, reverses the second loop so it starts at the counterpart of the
        /// first loop's first element and runs the same way. A counterpart is the second-loop
        /// element whose edge midpoint lies nearest the line through the first-loop element's
        /// midpoint along the centroid offset. Needs at least two elements in firstLoop.
        /// </summary>
        private static void AlignClosedLoop(Clay firstClay, Clay secondClay, List<int> firstLoop, ref List<int> secondLoop)
        {
            Point3d firstCenter = ClayMeshing.PointExtensions.GetSelectionCentroid(firstClay, firstLoop, SelectionMode.kPoint);
            // Offset from the first centroid to the second; for a loop copied 10 units along X
            // this is (10,0,0), so each probe line runs parallel to X.
            Vector3d offset = ClayMeshing.PointExtensions.GetSelectionCentroid(secondClay, secondLoop, SelectionMode.kPoint) - firstCenter;
            // The line starts at the edge midpoint and ends at that midpoint plus the offset.
            Line line = new Line(firstClay.GetEdgeMidpoint(firstLoop[0]), offset);
            int startMatch = SymmetrySelection.FindClosestVertex(secondClay, secondLoop, line);
            // The second element fixes the direction: its counterpart must come right after
            // startMatch.
            line = new Line(firstClay.GetEdgeMidpoint(firstLoop[1]), offset);
            int nextMatch = SymmetrySelection.FindClosestVertex(secondClay, secondLoop, line);
            CircularList<int> circularList = new CircularList<int>(secondLoop);
            circularList.SetFirst(startMatch);
            int entryAfterStart;
            circularList.FindByIndex(1, out entryAfterStart);
            // Example: counterparts w for the first element and x for the second; after making w
            // first, if the next entry is not x the direction is reversed.
            if (entryAfterStart != nextMatch)
            {
                circularList.ReverseDirection();
            }
            // ref lets the reordered list replace the caller's reference.
            secondLoop = circularList.ToList();
        }

        /// <summary>
        /// Asks for a guide curve or a second edge selection of at most loopCount items, with an
        /// option that toggles between the two. A curve already selected in the document is
        /// returned without prompting. The loop ends on Cancel, on picking a curve, or on picking
        /// one object whose selection has exactly loopCount items in one connected group;
        /// selectionStates keeps whatever the last object pick or empty Enter produced.
        /// </summary>
        private static void PickSecondLoopOrCurve(int loopCount, out Dictionary<Guid, ObjectSelectionState> selectionStates, out Curve guideCurve)
        {
            selectionStates = null;
            guideCurve = SymmetrySelection.GetSelectedCurve();
            if (guideCurve != null)
            {
                return;
            }
            // curveMode is false in edge mode and true in curve mode. The option label always names
            // the mode being switched to.
            bool curveMode = false;
            string prompt = curveMode ? Localize.sSelect_a_Curve : Localize.sSelect_edges_and_press_Enter;
            RhinoDoc.ActiveDoc.Objects.UnselectAll();
            RhinoDoc.ActiveDoc.Views.Redraw();
            // Shared selection state is switched on for the prompt; the previous IsSelectionActive
            // value is saved so it can be restored after the loop.
            SelectionCallback.Instance.SelectionMode = SelectionMode.kPoint;
            bool wasSelectionActive = SelectionCallback.Instance.IsSelectionActive;
            SelectionCallback.Instance.IsSelectionActive = true;
            DocumentTools.SetClayObjectsState(true);
            // Starts in edge mode: mesh filter, sub-object picking, highlighting off.
            GetObject getObject = new GetObject
            {
                SubObjectSelect = true,
                GeometryFilter = ObjectType.Mesh,
                DeselectAllBeforePostSelect = false,
                OneByOnePostSelect = false
            };
            int modeOption = getObject.AddOption(curveMode ? Localize.sEdges : Localize.sCurve);
            // AcceptNothing lets Enter with nothing picked return GetResult.Nothing.
            getObject.AcceptNothing(true);
            getObject.EnableHighlight(false);
            getObject.SetCommandPrompt(prompt);
            bool picking = true;
            while (picking)
            {
                // Curve mode takes one object; edge mode takes between 1 and loopCount items.
                GetResult getResult = curveMode ? getObject.Get() : getObject.GetMultiple(1, loopCount);
                switch (getResult)
                {
                    case GetResult.Cancel:
                        picking = false;
                        // continue re-tests picking, so setting it false ends the loop with
                        // selectionStates as an earlier pick left it.
                        continue;
                    case GetResult.Object:
                    {
                        // A single picked object that resolves to a curve is taken as the guide
                        // curve; ObjRef.Curve gives null for other geometry.
                        Curve curve = ((getObject.ObjectCount == 1) ? getObject.Object(0).Curve() : null);
                        if (curve != null)
                        {
                            guideCurve = curve;
                            picking = false;
                            continue;
                        }
                        selectionStates = ObjectSelectionState.CreateSelectionStates(getObject.Objects());
                        // Only a pick on exactly one object can end the prompt, and only if its
                        // item count equals loopCount and forms one connected group; for an 8-edge
                        // first loop, 8 connected edges end it, 7 or a split set keep it open.
                        if (selectionStates.Count == 1)
                        {
                            foreach (KeyValuePair<Guid, ObjectSelectionState> keyValuePair in selectionStates)
                            {
                                if (keyValuePair.Value.DocumentSelection.Count == loopCount && ClayMeshing.RegionTopology.FindConnectedFaceGroups(keyValuePair.Value.ClayObjectSelected.GetClay(), keyValuePair.Value.DocumentSelection).Count == 1)
                                {
                                    picking = false;
                                }
                            }
                            continue;
                        }
                        continue;
                    }
                    case GetResult.Option:
                        // Toggling rebuilds the option so its label names the other mode, updates
                        // the prompt, and swaps filter and highlighting.
                        curveMode = !curveMode;
                        getObject.ClearCommandOptions();
                        modeOption = getObject.AddOption(curveMode ? Localize.sEdges : Localize.sCurve);
                        prompt = (curveMode ? Localize.sSelect_a_Curve : Localize.sSelect_edges_and_press_Enter);
                        getObject.SetCommandPrompt(prompt);
                        if (curveMode)
                        {
                            getObject.GeometryFilter = ObjectType.Curve;
                            getObject.EnableHighlight(true);
                        }
                        else
                        {
                            getObject.GeometryFilter = ObjectType.Mesh;
                            getObject.EnableHighlight(false);
                        }
                        // Clears anything selected in the previous mode.
                        RhinoDoc.ActiveDoc.Objects.UnselectAll();
                        continue;
                    case GetResult.Nothing:
                        // Enter with nothing picked records the current objects but keeps
                        // prompting.
                        selectionStates = ObjectSelectionState.CreateSelectionStates(getObject.Objects());
                        continue;
                }
            }
            // Restores the saved active flag; the clay object state is set back to false rather
            // than to a saved value.
            SelectionCallback.Instance.IsSelectionActive = wasSelectionActive;
            DocumentTools.SetClayObjectsState(false);
        }

        /// <summary>
        /// Reverses the second open loop in place when its last element's midpoint is nearer the
        /// first loop's start than its first element's is. Example: distances 5 to the start and 2
        /// to the end reverse it; a tie leaves it unchanged.
        /// </summary>
        private static void AlignOpenLoop(Clay firstClay, Clay secondClay, List<int> firstLoop, ref List<int> secondLoop)
        {
            Point3d firstStart = firstClay.GetEdgeMidpoint(firstLoop[0]);
            Point3d secondStart = secondClay.GetEdgeMidpoint(secondLoop[0]);
            Point3d secondEnd = secondClay.GetEdgeMidpoint(secondLoop[secondLoop.Count - 1]);
            if (firstStart.DistanceTo(secondStart) > firstStart.DistanceTo(secondEnd))
            {
                secondLoop.Reverse();
            }
        }

        /// <summary>
        /// Returns the geometry of the first selected document object that is a curve, or null when
        /// none is.
        /// </summary>
        private static Curve GetSelectedCurve()
        {
            foreach (RhinoObject rhinoObject in RhinoDoc.ActiveDoc.Objects.GetSelectedObjects(false, true))
            {
                if (rhinoObject.Geometry is Curve)
                {
                    return (Curve)rhinoObject.Geometry;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the index from vertexIndices whose edge midpoint is nearest the line, or -1 for
        /// null clay or a null or empty list. On equal distances the earlier index wins because the
        /// comparison is strict.
        /// </summary>
        private static int FindClosestVertex(Clay clay, List<int> vertexIndices, Line line)
        {
            if (clay == null || vertexIndices == null || vertexIndices.Count == 0)
            {
                return -1;
            }
            double closestDistance = double.MaxValue;
            int result = -1;
            foreach (int vertexIndex in vertexIndices)
            {
                Point3d point = clay.GetEdgeMidpoint(vertexIndex);
                // Passing false measures to the infinite line through the segment, not only to the
                // segment itself.
                double distance = line.DistanceTo(point, false);
                if (distance < closestDistance)
                {
                    closestDistance = distance;
                    result = vertexIndex;
                }
            }
            return result;
        }
    }
}
