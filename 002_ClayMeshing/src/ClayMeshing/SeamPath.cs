/*
 * Builds a lofted seam that bridges two boundary regions of clay and joins it back onto the clay
 * it came from. The constructor first removes any selected face groups. It then derives start and
 * end planes from the selections and finds the outer boundary loop of each edge group. It rotates
 * or reverses the start loop so it lines up with the end loop, hands both point lists to a
 * CurveLoftComponent and runs Execute once. Execute joins the remaining clays with the loft output
 * and orients the result. The public methods each feed new input to the loft, then call Execute
 * again, so Result always reflects the loft's latest state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Rhino.Collections;
using Point = Rhino.Geometry.Point;
using Curve = Rhino.Geometry.Curve;
using Rhino.Geometry.Intersect;
using ClayKernel.Geometry;
using ClayKernel;
using Utils;

namespace ClayMeshing
{
    internal class SeamPath : ClayOperation
    {
        /// <summary>
        /// Straight line between the start and end plane origins; Recompute falls back to it when
        /// no custom curve is requested.
        /// </summary>
        private readonly Rhino.Geometry.Curve guideCurve;

        /// <summary>
        /// Clays left after the face groups are removed, or the input clays unchanged when no face
        /// groups are given; Execute joins these with the loft output every time it runs.
        /// </summary>
        private readonly ClayKernel.Geometry.Clay[] remainingClays;

        /// <summary>
        /// Only assigned when both edge groups yield an outer boundary loop; every other member
        /// reads it.
        /// </summary>
        private readonly CurveLoftComponent loft;

        internal SeamPath(ClayKernel.Geometry.Clay[] clays, System.Collections.Generic.List<System.Collections.Generic.List<int>> edgeGroups, System.Collections.Generic.List<System.Collections.Generic.List<int>> faceGroups, int segmentCount, bool option = false) : base(clays, null)
        {
            Rhino.Geometry.Plane startPlane;
            Rhino.Geometry.Plane endPlane;

            // With face groups, the planes come from the faces and those faces are cut away, so
            // the loft can close the opening they leave.
            if ((faceGroups != null) && (faceGroups.Count > 0))
            {
                // A single clay holds both regions, so the face groups are reordered until the
                // first one borders the start edge group.
                if ((Clays.Length == 1))
                {
                    faceGroups = OrderFaceGroups(clays[0], edgeGroups[0][0], faceGroups);
                }
                this.remainingClays = new ClayKernel.Geometry.Clay[clays.Length];
                // Each plane sits at the centroid of its face group and faces along that group's
                // selection normal; the end plane uses the last clay, which is the same clay when
                // only one is given.
                startPlane = new Rhino.Geometry.Plane(PointExtensions.GetSelectionCentroid(Clays[0], faceGroups[0], ClayKernel.SelectionMode.Face), PointExtensions.GetSelectionNormal(Clays[0], faceGroups[0], ClayKernel.SelectionMode.Face));
                endPlane = new Rhino.Geometry.Plane(PointExtensions.GetSelectionCentroid(Clays.Last<ClayKernel.Geometry.Clay>(), faceGroups[1], ClayKernel.SelectionMode.Face), PointExtensions.GetSelectionNormal(Clays.Last<ClayKernel.Geometry.Clay>(), faceGroups[1], ClayKernel.SelectionMode.Face));
                TripleResult removal;

                // With two clays each loses only its own face group; if a removal reports an
                // error, that slot of remainingClays is left unset.
                if ((Clays.Length == 2))
                {
                    removal = ClayCutter.RemoveFaces(clays[0], BitArrayHelpers.ToBitArray(faceGroups[0], clays[0].Faces.Length));

                    if (!removal.HasError)
                    {
                        this.remainingClays[0] = removal.Clays[0];
                    }

                    removal = ClayCutter.RemoveFaces(clays[1], BitArrayHelpers.ToBitArray(faceGroups[1], clays[1].Faces.Length));

                    if (!removal.HasError)
                    {
                        this.remainingClays[1] = removal.Clays[0];
                    }
                }
                else
                {
                    // With one clay both groups are merged and removed in a single call, so the
                    // face indices of the second group still refer to the unchanged clay.
                    System.Collections.Generic.List<int> combinedFaces = new System.Collections.Generic.List<int>(faceGroups[0].Count + faceGroups[1].Count);
                    combinedFaces.AddRange(faceGroups[0]);
                    combinedFaces.AddRange(faceGroups[1]);
                    TripleResult combinedRemoval = ClayCutter.RemoveFaces(clays[0], BitArrayHelpers.ToBitArray(combinedFaces, clays[0].Faces.Length));

                    if (!combinedRemoval.HasError)
                    {
                        this.remainingClays[0] = combinedRemoval.Clays[0];
                    }
                }
            }
            else
            {
                // Without face groups nothing is cut; the planes come from the edge selections
                // instead.
                this.remainingClays = Clays;
                startPlane = new Rhino.Geometry.Plane(PointExtensions.GetSelectionCentroid(Clays[0], edgeGroups[0], ClayKernel.SelectionMode.Edge), PointExtensions.GetSelectionNormal(Clays[0], edgeGroups[0], ClayKernel.SelectionMode.Edge));
                endPlane = new Rhino.Geometry.Plane(PointExtensions.GetSelectionCentroid(Clays.Last<ClayKernel.Geometry.Clay>(), edgeGroups[1], ClayKernel.SelectionMode.Edge), PointExtensions.GetSelectionNormal(Clays.Last<ClayKernel.Geometry.Clay>(), edgeGroups[1], ClayKernel.SelectionMode.Edge));

                // When the edge selection gives no usable normal, the plane is rebuilt to face the
                // other plane's origin, so the loft still points along the seam.
                if ((startPlane.IsValid == false))
                {
                    startPlane = new Rhino.Geometry.Plane(startPlane.Origin, (endPlane.Origin - startPlane.Origin));
                }

                // This check runs after any rebuild of the start plane, so the end plane falls
                // back to pointing toward that corrected start origin.
                if ((endPlane.IsValid == false))
                {
                    endPlane = new Rhino.Geometry.Plane(endPlane.Origin, (startPlane.Origin - endPlane.Origin));
                }
            }

            // Boundary loops are taken from the edge groups in both branches; a failure in either
            // region aborts construction with the kernel's message.
            IndexGroupSet startLoops = RegionTopology.ComputeBoundaryLoops(Clays[0], edgeGroups[0]);
            
            if (startLoops.HasError)
            {
                throw new System.InvalidOperationException(startLoops.ErrorMessage);
            }
            
            IndexGroupSet endLoops = RegionTopology.ComputeBoundaryLoops(Clays.Last<ClayKernel.Geometry.Clay>(), edgeGroups[1]);
            
            if (endLoops.HasError)
            {
                throw new System.InvalidOperationException(endLoops.ErrorMessage);
            }
            
            // Only the first outer loop of each region is used; if either region has none, no loft
            // is built and Execute is not run.
            if ((startLoops.OuterIndices.Count > 0))
            {
                if ((endLoops.OuterIndices.Count > 0))
                {
                    System.Collections.Generic.List<int> startIndices;
                    System.Collections.Generic.List<int> endIndices;
                    // Aligns the two loops by vertex order before lofting; see MatchLoops for how
                    // direction and starting vertex are chosen.
                    MatchLoops(Clays[0], Clays.Last<ClayKernel.Geometry.Clay>(), startLoops.OuterIndices[0], endLoops.OuterIndices[0], out startIndices, out endIndices);
                    this.guideCurve = new Rhino.Geometry.LineCurve(startPlane.Origin, endPlane.Origin);
                    System.Tuple<System.Collections.Generic.List<Rhino.Geometry.Point3d>, System.Collections.Generic.List<Rhino.Geometry.Point3d>> loopPoints = GetLoopPoints(Clays[0], Clays.Last<ClayKernel.Geometry.Clay>(), startIndices, endIndices);
                    this.loft = new CurveLoftComponent(loopPoints.Item1, loopPoints.Item2, option, this.guideCurve, segmentCount);
                    bool executed = Execute();
                }
            }
        }

        /// <summary>
        /// Reports the loft's Closed flag, which ReverseAndApply uses to pick how the second point
        /// list is reversed.
        /// </summary>
        internal bool IsReversed
        {
            get
            {
                return this.loft.Closed;
            }
        }

        internal override bool Execute()
        {
            // When the loft fails, its output becomes the Result, so callers see the loft's error
            // instead of a join error.
            if ((this.loft.Execute() == false))
            {
                this.Result = this.loft.Output;
                return false;
            }

            // Two remaining clays are joined together with the loft between them; otherwise the
            // single remaining clay is joined with the loft.
            ClayKernel.Geometry.Clay[] joinInput = (this.remainingClays.Length == 2) ? new ClayKernel.Geometry.Clay[] {this.remainingClays[0], this.remainingClays[1], this.loft.Output.Clays[0]} : new ClayKernel.Geometry.Clay[] {this.remainingClays[0], this.loft.Output.Clays[0]};
            this.Result = ClayCutter.JoinClays(joinInput, true, false);
            
            if ((this.Result.HasError == false))
            {
                // Orientation is best effort: if it reports an error, the joined clay stays the
                // Result, so the return value depends only on the join.
                ClayResult oriented = ClayCutter.OrientClay(this.Result.Clays[0], 0);
                
                if ((oriented.HasError == false))
                {
                    this.Result = oriented;
                }
            }
            
            return (this.Result.HasError == false);
        }

        /// <summary>
        /// Hands the arguments on to the loft, then joins again.
        /// </summary>
        internal override bool ExecuteWith(params object[] args)
        {
            bool applied = this.loft.ExecuteWith(args);
            return Execute();
        }

        internal System.Tuple<System.Collections.Generic.List<Rhino.Geometry.Point3d>, System.Collections.Generic.List<Rhino.Geometry.Point3d>> GetPoints()
        {
            return this.loft.GetPointLists();
        }

        /// <summary>
        /// Flips the direction of the second loop and relofts, with the first loop kept as it is.
        /// </summary>
        internal void ReverseAndApply()
        {
            System.Tuple<System.Collections.Generic.List<Rhino.Geometry.Point3d>, System.Collections.Generic.List<Rhino.Geometry.Point3d>> pointLists = this.loft.GetPointLists();
            System.Collections.Generic.List<Rhino.Geometry.Point3d> firstPoints = pointLists.Item1;
            System.Collections.Generic.List<Rhino.Geometry.Point3d> secondPoints;
            
            // A closed loft reverses the second list in place; an open one reverses it through
            // CircularList.ReverseDirection and copies the result back into a list.
            if (this.IsReversed)
            {
                pointLists.Item2.Reverse();
                secondPoints = pointLists.Item2;
            } else
            {
                Utils.CircularList<Rhino.Geometry.Point3d> circular = new Utils.CircularList<Rhino.Geometry.Point3d>(pointLists.Item2);
                circular.ReverseDirection();
                secondPoints = circular.ToList();
            }
            
            bool applied = this.loft.ExecuteWith(firstPoints, secondPoints);
            bool executed = Execute();
        }

        /// <summary>
        /// When useCurve is true the given curve, which defaults to null, is passed to the loft
        /// unchanged; otherwise the stored straight guide line is restored.
        /// </summary>
        internal ClayResult Recompute(bool useCurve, Rhino.Geometry.Curve curve = null)
        {
            Rhino.Geometry.Curve path = useCurve ? curve : this.guideCurve;
            bool applied = this.loft.ExecuteWith(path);
            bool executed = Execute();
            return this.Result;
        }

        /// <summary>
        /// Unlike the other update methods, this stops before joining when the loft reports an
        /// error and returns the loft's own output.
        /// </summary>
        internal ClayResult Select(int index)
        {
            bool applied = this.loft.ExecuteWith(index);
            
            if ((this.loft.Output.HasError == true))
            {
                this.Result = this.loft.Output;
                return this.Result;
            }
            
            Execute();
            return this.Result;
        }

        internal void UpdatePoints(System.Collections.Generic.List<Rhino.Geometry.Point3d> firstPoints, System.Collections.Generic.List<Rhino.Geometry.Point3d> secondPoints)
        {
            bool applied = this.loft.ExecuteWith(firstPoints, secondPoints);
            bool executed = Execute();
        }

        /// <summary>
        /// Keeps the order when any face of the first group touches the given edge; otherwise
        /// returns a new list with the first two groups swapped. For example, if edge 5 borders
        /// faces 12 and 13 and the first group holds face 13, the groups stay as they are.
        /// </summary>
        private System.Collections.Generic.List<System.Collections.Generic.List<int>> OrderFaceGroups(ClayKernel.Geometry.Clay clay, int edgeIndex, System.Collections.Generic.List<System.Collections.Generic.List<int>> faceGroups)
        {
            int[] edgeFaces = clay.Edges[edgeIndex].Faces;
            
            if ((System.Linq.Enumerable.Count<int>(System.Linq.Enumerable.Where<int>(faceGroups[0], face => edgeFaces.Contains(face))) > 0))
            {
                return faceGroups;
            }
            
            return new System.Collections.Generic.List<System.Collections.Generic.List<int>>(new System.Collections.Generic.List<int>[] {faceGroups[1], faceGroups[0]});
        }

        /// <summary>
        /// Pairs first point (offset + i) mod n with second point i and adds up their distances.
        /// With n = 4 and offset 1, the pairs are (1,0), (2,1), (3,2) and (0,3). The second list
        /// must have at least as many points as the first.
        /// </summary>
        private double SumDistances(System.Collections.Generic.List<Rhino.Geometry.Point3f> firstPoints, System.Collections.Generic.List<Rhino.Geometry.Point3f> secondPoints, int offset)
        {
            double total = 0;
            
            for (int index = 0; (index < firstPoints.Count); index++)
            {
                int shifted = ((offset + index) % firstPoints.Count);
                total = (total + firstPoints[shifted].DistanceTo(secondPoints[index]));
            }
            
            return total;
        }

        /// <summary>
        /// Tries every cyclic starting offset of the first loop against the second loop's fixed
        /// order and keeps the one with the smallest total distance. alignedSecond is the second
        /// list itself, unchanged.
        /// </summary>
        private double AlignLoop(ClayKernel.Geometry.Clay firstClay, ClayKernel.Geometry.Clay secondClay, System.Collections.Generic.List<int> firstIndices, System.Collections.Generic.List<int> secondIndices, out System.Collections.Generic.List<int> alignedFirst, out System.Collections.Generic.List<int> alignedSecond)
        {
            alignedSecond = secondIndices;
            System.Collections.Generic.List<Rhino.Geometry.Point3f> firstPoints = new System.Collections.Generic.List<Rhino.Geometry.Point3f>(firstIndices.Count);
            System.Collections.Generic.List<Rhino.Geometry.Point3f> secondPoints = new System.Collections.Generic.List<Rhino.Geometry.Point3f>(secondIndices.Count);
            
            foreach (int vertexIndex in firstIndices)
            {
                firstPoints.Add(firstClay.Vertices[vertexIndex].Location);
            }

            foreach (int vertexIndex in secondIndices)
            {
                secondPoints.Add(secondClay.Vertices[vertexIndex].Location);
            }
            
            double bestDistance = double.MaxValue;
            int bestOffset = -1;
            
            // Because the test is strict, the earliest offset wins a tie. The first list needs at
            // least one vertex for bestOffset to move off -1.
            for (int offset = 0; (offset < firstPoints.Count); offset++)
            {
                double distance = SumDistances(firstPoints, secondPoints, offset);
                
                if ((distance < bestDistance))
                {
                    bestOffset = offset;
                    bestDistance = distance;
                }
            }
            
            // Rotates the first index list so it starts at bestOffset. With four indices and
            // bestOffset 1, tailCount is 3 and headCount is 1, so the result is [f1, f2, f3, f0].
            // Building it in a new array means later changes to firstIndices leave alignedFirst
            // untouched.
            int[] rotated = new int[firstIndices.Count];
            int tailCount = (firstIndices.Count - bestOffset);
            int headCount = (firstIndices.Count - tailCount);
            firstIndices.CopyTo(bestOffset, rotated, 0, tailCount);
            firstIndices.CopyTo(0, rotated, tailCount, headCount);
            alignedFirst = System.Linq.Enumerable.ToList<int>(rotated);
            return bestDistance;
        }

        /// <summary>
        /// Looks up each vertex index on its own clay and returns the locations in loop order,
        /// ready for the loft.
        /// </summary>
        private System.Tuple<System.Collections.Generic.List<Rhino.Geometry.Point3d>, System.Collections.Generic.List<Rhino.Geometry.Point3d>> GetLoopPoints(ClayKernel.Geometry.Clay firstClay, ClayKernel.Geometry.Clay secondClay, System.Collections.Generic.List<int> firstIndices, System.Collections.Generic.List<int> secondIndices)
        {
            System.Collections.Generic.List<Rhino.Geometry.Point3d> firstPoints = new System.Collections.Generic.List<Rhino.Geometry.Point3d>(firstIndices.Count);
            
            foreach (int vertexIndex in firstIndices)
            {
                firstPoints.Add(firstClay.Vertices[vertexIndex].Location);
            }
            
            System.Collections.Generic.List<Rhino.Geometry.Point3d> secondPoints = new System.Collections.Generic.List<Rhino.Geometry.Point3d>(secondIndices.Count);
            
            foreach (int vertexIndex in secondIndices)
            {
                secondPoints.Add(secondClay.Vertices[vertexIndex].Location);
            }
            
            return new System.Tuple<System.Collections.Generic.List<Rhino.Geometry.Point3d>, System.Collections.Generic.List<Rhino.Geometry.Point3d>>(firstPoints, secondPoints);
        }

        /// <summary>
        /// Compares the best alignment of the first loop in its given direction with the best
        /// alignment after reversing it, and keeps whichever has the smaller total distance.
        /// </summary>
        private void MatchLoops(ClayKernel.Geometry.Clay firstClay, ClayKernel.Geometry.Clay secondClay, System.Collections.Generic.List<int> firstIndices, System.Collections.Generic.List<int> secondIndices, out System.Collections.Generic.List<int> matchedFirst, out System.Collections.Generic.List<int> matchedSecond)
        {
            System.Collections.Generic.List<int> forwardFirst;
            System.Collections.Generic.List<int> forwardSecond;
            double forwardDistance = AlignLoop(firstClay, secondClay, firstIndices, secondIndices, out forwardFirst, out forwardSecond);
            // Reverses the caller's list in place, so the start loop list passed in stays reversed
            // afterward. The forward result was already copied by AlignLoop, so it is not
            // affected.
            firstIndices.Reverse();
            double reversedDistance = AlignLoop(firstClay, secondClay, firstIndices, secondIndices, out matchedFirst, out matchedSecond);
            
            // Only a strictly shorter reversed distance is kept; on a tie the forward orientation
            // wins.
            if ((reversedDistance < forwardDistance))
            {
                return;
            }
            
            matchedFirst = forwardFirst;
            matchedSecond = forwardSecond;
        }
    }
}
