/*
 * Builds one quad/n-gon mesh of four-corner pipe sections along a set of input curves and closes
 * the places where curve ends meet. Build runs four stages in a fixed order. ComputeFrames places
 * perpendicular frames on every curve and sorts the ends at each shared endpoint into groups.
 * CreateSegments appends a ring of four vertices per frame and joins rings with quads.
 * CloseJunctions then bridges two-end junctions and stitches larger ones, and BuildClay passes the
 * vertex and face lists to a mesh builder. The stages share instance fields, and junction code
 * moves vertex coordinates in place, so each stage sees the previous stage's edits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;
using Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Ctor.MultiplePipe;


namespace ClayMeshing
{
    class MultiPipeMesher
    {
        /// <summary>
        /// One entry per input curve, as prepared by the processor; holds the curve, its frames,
        /// radii, rotations and the vertex indices of its end rings. Face and junction code address
        /// curves by their index in this list.
        /// </summary>
        internal List<MultiplePipeCurves> PipeCurves;
        /// <summary>
        /// Faces of the output mesh, each a list of indices into Cvertices. Lists may have more
        /// than four entries, since the mesh is built as n-gons.
        /// </summary>
        List<List<int>> Cfaces;
        /// <summary>
        /// Maps each curve endpoint to the (curve index, end) pairs lying there. A count above one
        /// marks a junction; sortCurvesEndBySide later replaces each junction's list with a
        /// reordered one.
        /// </summary>
        readonly Dictionary<Point3d, List<Tuple<int, CurveEnd>>> PointsDic;
        /// <summary>
        /// Filled only for junctions; each value holds three groups in the order plus, minus, zero,
        /// as built by centerCreationForPoint.
        /// </summary>
        Dictionary<Point3d, List<List<Tuple<int, CurveEnd>>>> multiSetupDic;
        /// <summary>
        /// Output vertex positions. Every index stored in faces, end rings and boundary loops
        /// points into this list, so entries are overwritten in place but never removed.
        /// </summary>
        List<Point3d> Cvertices;

        /// <summary>
        /// Open boundary loops of vertex indices collected at junctions. followingCreat consumes
        /// and clears them; CloseJunctions turns any loop still holding more than two indices into
        /// a face.
        /// </summary>
        List<List<int>> FacesOfNewVertices;

        /// <summary>
        /// Positions in FacesOfNewVertices of the two loops created by the latest
        /// reDefinInandCreatCenter call; fIndex + 1 equals gIndex.
        /// </summary>
        int fIndex;
        int gIndex;

        List<Tuple<int, CurveEnd>> inDatas; //item1 : index of input curve , item2 : end of that curve which lies at the junction
        /// <summary>
        /// Working copy of the current junction's groups: index 0 is the plus group, 1 the minus
        /// group, and during centerCreationForPoint a third entry with the zero group.
        /// </summary>
        List<List<Tuple<int, CurveEnd>>> dataGroups;
        /// <summary>
        /// Stays null until BuildClay runs; Result reports an error message while it is null.
        /// </summary>
        Clay multiClay;

        /// <summary>
        /// The processor's Execute must run before its CurveEndsByPoint and PipeCurves are read;
        /// this constructor takes both and builds nothing else, so Build still has to be called.
        /// </summary>
        internal MultiPipeMesher(List<Curve> inputCurves)
        {
            PipeCurveProcessor PO = new PipeCurveProcessor(inputCurves);
            PO.Execute();
            PointsDic = PO.CurveEndsByPoint;
            PipeCurves = PO.PipeCurves;
        }

        /// <summary>
        /// Returns a fresh result on each read; ErrorMessage is empty only when multiClay is set,
        /// and Clays always holds one element, which is null before BuildClay.
        /// </summary>
        internal ClayResult Result
        {
            get { return new ClayResult { ErrorMessage = multiClay != null ? "" : StringTable.GetString(11927), Clays = new Clay[] { multiClay } }; }
        }

        /// <summary>
        /// The order is required: CreateSegments reads the frames written by ComputeFrames,
        /// CloseJunctions reads the end-ring indices from CreateSegments, and BuildClay reads the
        /// finished vertex and face lists.
        /// </summary>
        internal void Build()
        {
            ComputeFrames();
            CreateSegments();
            CloseJunctions();
            BuildClay();
        }

        /// <summary>
        /// Returns the live list, not a copy, and is null until CreateSegments has run.
        /// </summary>
        internal List<Point3d> Vertices
        {
            get { return Cvertices; }
        }

        /// <summary>
        /// Resets multiSetupDic, so calling this again discards earlier junction groups.
        /// </summary>
        internal void ComputeFrames()
        {
            multiSetupDic = new Dictionary<Point3d, List<List<Tuple<int, CurveEnd>>>>();

            foreach (MultiplePipeCurves singleCurve in PipeCurves)
            {
                double[] p = ParArrayOfSingleCurve(singleCurve);
                Plane[] ps = singleCurve.InCurve.GetPerpendicularFrames(p);
                singleCurve.Planes = new List<Plane>(ps);
            }

            // Iterating over a copy of the keys lets sortCurvesEndBySide reassign
            // PointsDic[center] inside the loop without enumerating the dictionary that is being
            // changed.
            List<Point3d> newOverlappedPoint = new List<Point3d>(PointsDic.Keys);

            foreach (Point3d np in newOverlappedPoint)
            {
                // Only shared endpoints are classified; free ends get no entry in multiSetupDic.
                if (PointsDic[np].Count > 1)
                {
                    // centerCreationForPoint fills the inDatas and dataGroups fields that
                    // sortCurvesEndBySide reads next, so these two calls must stay paired and in
                    // this order.
                    centerCreationForPoint(np, PointsDic[np]);
                    sortCurvesEndBySide(np);
                }
            }
        }


        /// <summary>
        /// After Rotate, the X and Y axes are re-unitized and written back; the plane is a struct
        /// passed by ref, so the caller's copy is the one that changes.
        /// </summary>
        static void PlaneManupulating(ref Plane  tempPlane)
        {
            Vector3d tXAxis = new Vector3d(tempPlane.XAxis);
            tXAxis.Unitize();
            tempPlane.XAxis = tXAxis;
            Vector3d tYaxis = new Vector3d(tempPlane.YAxis);
            tYaxis.Unitize();
            tempPlane.YAxis =tYaxis;
        }

        /// <summary>
        /// Builds Divisions + 3 parameters: domain start, the start-offset parameter, Divisions - 1
        /// interior parameters, the end-offset parameter and domain end. With Divisions = 4 that is
        /// 7 values: indices 0 and 6 are the ends, 1 and 5 the offsets, 2 to 4 the interior.
        /// </summary>
        double[] ParArrayOfSingleCurve(MultiplePipeCurves multiCurve)
        {
            Curve currentCurve = multiCurve.InCurve.DuplicateCurve();
            // The work is done on a duplicate, so reversing it leaves InCurve untouched.
            if (currentCurve.Domain.IsDecreasing) currentCurve.Reverse();

            // Example: Divisions = 1 gives numPars = 4, and DivideByCount then yields no interior
            // parameters, so only the ends and the two offsets remain.
            int numPars = 4 + multiCurve.Divisions - 1;
            double[] currentParArray = new double[numPars];

            currentParArray[0] = currentCurve.Domain.Min;
            currentParArray[numPars - 1] = currentCurve.Domain.Max;

            double startPointOmitLength = 0.0;
            double endPointOmitLength = 0.0;

            // Both lengths are measured from the curve start; the end value is the arc length at
            // which the end offset lies, not the offset itself.
            CalculateStartEndPointOmitLength(out startPointOmitLength, out endPointOmitLength, multiCurve);

            // When the length cannot be turned into a parameter, the value falls back to a fixed
            // 0.1 step inside the domain, in parameter units rather than length.
            if (!currentCurve.LengthParameter(startPointOmitLength, out currentParArray[1]))
                currentParArray[1] = currentParArray[0] + 0.1;

            if (!currentCurve.LengthParameter(endPointOmitLength, out currentParArray[numPars - 2]))
                currentParArray[numPars - 2] = currentParArray[numPars - 1] - 0.1;

            // The interior parameters come from dividing only the span between the two offsets
            // into Divisions equal-length segments, without its ends; with includeEnds false
            // DivideByCount returns Divisions - 1 values.
            double[] remainPars = currentCurve.Trim(currentParArray[1], currentParArray[numPars - 2]).DivideByCount(multiCurve.Divisions, false);
            // Fills indices 2 up to numPars - 3, which lie between the two offset parameters.
            Array.ConstrainedCopy(remainPars, 0, currentParArray, 2, remainPars.Length);

            return currentParArray;
        }

        /// <summary>
        /// Produces the lengths from the curve start where the first and last offset frames sit.
        /// Example: length 10, DistStart 2, DistEnd 3 gives 2 and 7; DistEnd 12 gives -2, which the
        /// checks below turn into 9.9.
        /// </summary>
        void CalculateStartEndPointOmitLength(out double StartOmitLength, out double EndOmitLength, MultiplePipeCurves multiCurve)
        {
            double currentCuvreLength = multiCurve.InCurve.GetLength();

            StartOmitLength = 0;
            EndOmitLength = 0;

            // The four named types compute the same values; any other type leaves both lengths at
            // zero.
            switch (multiCurve.CurveType)
            {
                case MultiplePipeCurves.Type.StartFree:
                    StartOmitLength = multiCurve.DistStart;
                    EndOmitLength = currentCuvreLength - multiCurve.DistEnd;
                    break;

                case MultiplePipeCurves.Type.EndFree:
                    StartOmitLength = multiCurve.DistStart;
                    EndOmitLength = currentCuvreLength - multiCurve.DistEnd;
                    break;

                case MultiplePipeCurves.Type.BothFree:
                    StartOmitLength = multiCurve.DistStart;
                    EndOmitLength = currentCuvreLength - multiCurve.DistEnd;
                    break;

                case MultiplePipeCurves.Type.BothIntersected:
                    StartOmitLength = multiCurve.DistStart;
                    EndOmitLength = currentCuvreLength - multiCurve.DistEnd;
                    break;

                default : break;
            }
            // Both out of range at once: reset to 1% and 99% of the length.
            if (StartOmitLength < 0)
                if (EndOmitLength > currentCuvreLength)
                {
                    StartOmitLength = currentCuvreLength * 0.01;
                    EndOmitLength = currentCuvreLength - (currentCuvreLength * 0.01);
                    return;
                }

            // Only the end is reset here before returning; the start check below is not reached on
            // this path.
            if (EndOmitLength < 0 || EndOmitLength > currentCuvreLength)
            { 
                    EndOmitLength = currentCuvreLength - (currentCuvreLength * 0.01);
                    return;
            }

            // A negative start alone is raised to 1% of the length.
            if (StartOmitLength < 0) StartOmitLength = currentCuvreLength * 0.01;

            // Offsets that cross are replaced by the 1% and 99% defaults. Example: length 10,
            // start 8, end 6 gives 0.1 and 9.9.
            if (StartOmitLength > EndOmitLength)
            {
                StartOmitLength = currentCuvreLength * 0.01;
                EndOmitLength = currentCuvreLength - (currentCuvreLength * 0.01);
            }
        }

        /// <summary>
        /// Corners of a square with half-width dis in the XY plane, counterclockwise seen from +Z:
        /// (+,-), (+,+), (-,+), (-,-). The corner order is what the face index patterns in
        /// CreateSegments depend on.
        /// </summary>
        Point3d[] BasePointForConstSection(double dis)
        {
            return new Point3d[]
                {
                    new Point3d(dis,-dis,0.0),
                    new Point3d(dis,dis,0.0),
                    new Point3d(-dis,dis,0.0),
                    new Point3d(-dis,-dis,0.0)
                };
        }

        /// <summary>
        /// Same corner order as BasePointForConstSection, but X is widened to dis·√2 when the two
        /// tangents are far from parallel, so the middle section of a bend is wider across.
        /// </summary>
        Point3d[] BasePointWithTangents(double dis, Vector3d perV, Vector3d curV)
        {
            double angle_perCur = Vector3d.VectorAngle(perV, curV);
            angle_perCur = Rhino.RhinoMath.ToDegrees(angle_perCur);
            // The angle is folded to its distance from 180 degrees. Example: perpendicular
            // tangents give 90, which falls in the 45–135 band; parallel tangents give 180 and
            // keep the plain width.
            angle_perCur = Math.Abs(180 - angle_perCur);
            double widthAdapted = 0.0;
            if (angle_perCur > 45 && angle_perCur < 135)
            {
                widthAdapted = Math.Sqrt(dis * dis * 2);
            }
            else
                widthAdapted = dis;

            return new Point3d[]
                {
                    new Point3d(widthAdapted,-dis,0.0),
                    new Point3d(widthAdapted,dis,0.0),
                    new Point3d(-widthAdapted,dis,0.0),
                    new Point3d(-widthAdapted,-dis,0.0)
                };
        }

        /// <summary>
        /// Rebuilds the vertex and face lists from scratch, so junction work must come after it.
        /// Each curve is handled on its own, appending one four-vertex ring per frame it uses.
        /// </summary>
        internal void CreateSegments()
        {
            Cfaces = new List<List<int>>();
            Cvertices = new List<Point3d>();
            FacesOfNewVertices = new List<List<int>>();
          
            for (int i = 0; i < PipeCurves.Count; i++)
            {
                // all curves are processed seperately !

                List<Plane> curPlanes = PipeCurves[i].Planes;
                // Radius and rotation step linearly from their start values toward the end values
                // as the frame index grows.
                double currentRadius = PipeCurves[i].RadiusStart;
                double currentAngle = PipeCurves[i].RotationStart;
                // The rotation step divides by the number of frames, the radius step below by
                // endFlag.
                double rotationRange = (PipeCurves[i].RotationEnd - PipeCurves[i].RotationStart) / curPlanes.Count;

                // A shared endpoint skips its outermost frame: startFlag = 1 skips frame 0 and
                // endFlag - 1 drops the last frame, leaving room for the junction geometry.
                int startFlag = 0;
                int endFlag = curPlanes.Count;

                // Looks up the unreversed curve's end points, which must be exact keys of
                // PointsDic.
                if (PointsDic[PipeCurves[i].InCurve.PointAtStart].Count > 1) startFlag = 1;
                if (PointsDic[PipeCurves[i].InCurve.PointAtEnd].Count > 1) endFlag--;

                PipeCurves[i].Faces = new List<List<int>>();

                // Example: radii 1 and 2 with 7 frames and a free end gives endFlag = 7 and a step
                // of 1/7 per ring.
                double currentRadiusGap = (PipeCurves[i].RadiusEnd - PipeCurves[i].RadiusStart) / endFlag;

                for (int j = startFlag; j < endFlag; j++)
                {
                    Plane tempPlaneForBasis = new Plane(Plane.WorldXY);

                    tempPlaneForBasis.Rotate(currentAngle, tempPlaneForBasis.ZAxis);

                    // define four points
                    Point3d[] fourPoints = BasePointForConstSection(currentRadius);

                    // Maps world XY, turned by the current angle about Z, onto frame j; the
                    // section corners are defined in world XY coordinates.
                    Transform tempTrans = Transform.PlaneToPlane(tempPlaneForBasis, curPlanes[j]);

                    // The new ring's four vertices take indices countOfV to countOfV + 3.
                    int countOfV = Cvertices.Count;

                    foreach (Point3d tPoint in fourPoints)
                    {
                        tPoint.Transform(tempTrans);
                        Cvertices.Add(tPoint);
                    }

                    // The guide arrays reorder a ring's four corners; the first and last used
                    // rings become the curve's StartVertices and EndVertices, which junction code
                    // reads. Because of the else-if, a curve that uses only one frame gets only
                    // StartVertices.
                    if (j == startFlag)
                        PipeCurves[i].StartVertices = new int[]{countOfV + PipeCurves[i].StartVerticesGuide[0],
                                                              countOfV + PipeCurves[i].StartVerticesGuide[1],
                                                              countOfV + PipeCurves[i].StartVerticesGuide[2],
                                                              countOfV + PipeCurves[i].StartVerticesGuide[3] };

                    else if(j == endFlag - 1)
                        PipeCurves[i].EndVertices = new int[]{ countOfV + PipeCurves[i].EndVerticesGuide[0],
                                                              countOfV + PipeCurves[i].EndVerticesGuide[1],
                                                              countOfV + PipeCurves[i].EndVerticesGuide[2],
                                                              countOfV + PipeCurves[i].EndVerticesGuide[3] };


                    // The rings at frames 1 and Count - 2 are also stored on the curve as single
                    // faces.
                    if(j == 1 || j == curPlanes.Count - 2 ) PipeCurves[i].Faces.Add(new List<int>{ countOfV + 3, countOfV + 2, countOfV + 1, countOfV });
                    
                    // Frame 0 is only reached at a free start and is the curve's first ring, so it
                    // gets a cap face wound 3,2,1,0 instead of side quads.
                    if (j == 0)
                    {
                        List<int> face = new List<int>(new int[] { countOfV + 3, countOfV + 2, countOfV + 1, countOfV });
                        Cfaces.Add(face);
                    }
                    else if (j <= 1 && startFlag == 1) { }
                    else
                    {
                        // Four side quads join the previous ring (countOfV - 4 to countOfV - 1) to
                        // this one. This relies on every loop pass appending exactly four
                        // vertices, so the previous ring always sits just before countOfV.
                        Cfaces.Add(new List<int>(new int[]{countOfV - 4, countOfV + 1 - 4, countOfV + 1, countOfV}));
                        Cfaces.Add(new List<int>(new int[]{countOfV + 1 - 4, countOfV + 2 - 4, countOfV + 2, countOfV + 1}));
                        Cfaces.Add(new List<int>(new int[]{countOfV + 2 - 4, countOfV + 3 - 4, countOfV + 3, countOfV + 2}));
                        Cfaces.Add(new List<int>(new int[]{countOfV + 3 - 4, countOfV - 4, countOfV, countOfV + 3}));

                        // Only a free end reaches the last frame; it gets a cap wound 0,1,2,3,
                        // opposite to the start cap.
                        if (j == curPlanes.Count - 1)
                        {
                            List<int> face = new List<int>(new int[] { countOfV, countOfV + 1, countOfV + 2, countOfV + 3 });
                            Cfaces.Add(face);
                        }
                    }

                    // The step is added after the ring is placed, so the first used ring keeps
                    // RadiusStart and RotationStart.
                    currentRadius += currentRadiusGap;
                    currentAngle += rotationRange;
                }
            }
        }

        /****** merge two curve quad *******/

        void jointMesh(Point3d center, List<Tuple<int, CurveEnd>> indexes)
        {
            // Joins exactly two curve ends at a shared point. A new middle ring is placed at the
            // average of the two end radii, in a plane normal to the averaged tangents, and eight
            // quads join it to both end rings.
            double curRadius = ((indexes[0].Item2 == CurveEnd.Start ?
                                          PipeCurves[indexes[0].Item1].RadiusStart : PipeCurves[indexes[0].Item1].RadiusEnd)
                                          +
                                          (indexes[1].Item2 == CurveEnd.Start ?
                                          PipeCurves[indexes[1].Item1].RadiusStart : PipeCurves[indexes[1].Item1].RadiusEnd)) / 2;


            // Tangents are read at the domain end matching each curve end.
            Vector3d tangent_one = PipeCurves[indexes[0].Item1].InCurve.TangentAt(indexes[0].Item2 == CurveEnd.Start ?
                                          PipeCurves[indexes[0].Item1].InCurve.Domain.Min :
                                          PipeCurves[indexes[0].Item1].InCurve.Domain.Max);

            Vector3d tangent_two = PipeCurves[indexes[1].Item1].InCurve.TangentAt(indexes[1].Item2 == CurveEnd.Start ?
                                          PipeCurves[indexes[1].Item1].InCurve.Domain.Min :
                                          PipeCurves[indexes[1].Item1].InCurve.Domain.Max);

            // The junction plane is centred on the shared point with its normal along the mean of
            // the two tangents.
            Plane overlapPoint = new Plane(center, (tangent_one + tangent_two) / 2);

            List<int> pin1 = (indexes[0].Item2 == CurveEnd.Start ? PipeCurves[indexes[0].Item1].StartVertices : PipeCurves[indexes[0].Item1].EndVertices).ToList();
            List<int> pin2 = (indexes[1].Item2 == CurveEnd.Start ? PipeCurves[indexes[1].Item1].StartVertices : PipeCurves[indexes[1].Item1].EndVertices).ToList();

            // Gets the wider section when the tangents are far from parallel.
            Point3d[] sectionPoint = BasePointWithTangents(curRadius, tangent_one, tangent_two);

            List<int> tempVerticesIndex = new List<int>();

            Transform sectionMaker = Transform.PlaneToPlane(Plane.WorldXY, overlapPoint);

            // The four middle-ring vertices are appended to Cvertices and take indices cOV to cOV
            // + 3.
            int cOV = Cvertices.Count;

            foreach (Point3d pts in sectionPoint)
            {
                pts.Transform(sectionMaker);
                Cvertices.Add(pts);
                tempVerticesIndex.Add(cOV);
                cOV++;
            }

            // All three rings are put in the same corner order in the junction plane, so equal
            // positions in the lists are matching corners. With the comparer's order, a square
            // comes out as (-,+), (-,-), (+,+), (+,-) in local X, Y.
            pin1 = ReSort(overlapPoint, pin1);
            pin2 = ReSort(overlapPoint, pin2);

            tempVerticesIndex = ReSort(overlapPoint, tempVerticesIndex);

            // With that order, indices 0 and 1 are the -X side and 2 and 3 the +X side, so each
            // quad bridges one side of the middle ring to the same side of the second end ring.
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[1], tempVerticesIndex[0], pin2[0], pin2[1] }));
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[3], tempVerticesIndex[1], pin2[1], pin2[3] }));
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[0], tempVerticesIndex[2], pin2[2], pin2[0] }));
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[2], tempVerticesIndex[3], pin2[3], pin2[2] }));

            // The same four sides are bridged to the first end ring, with the middle-ring pairs
            // swapped so these faces run the other way.
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[0], tempVerticesIndex[1], pin1[1], pin1[0] }));
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[1], tempVerticesIndex[3], pin1[3], pin1[1] }));
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[2], tempVerticesIndex[0], pin1[0], pin1[2] }));
            Cfaces.Add(new List<int>(new int[] { tempVerticesIndex[3], tempVerticesIndex[2], pin1[2], pin1[3] }));
        }

        /******* merge 3 or more curves ******/

        void jointMesh(List<List<Tuple<int, CurveEnd>>> indexsList)
        {
            // Handles three or more ends at one point. The groups are copied into the working
            // fields so the lists stored in multiSetupDic stay unchanged.
            dataGroups.Clear();
            dataGroups.Add(new List<Tuple<int, CurveEnd>>(indexsList[0]));
            dataGroups.Add(new List<Tuple<int, CurveEnd>>(indexsList[1]));
            inDatas.Clear();
            // inDatas becomes the zero group, the ends whose direction is near the horizontal.
            inDatas = new List<Tuple<int, CurveEnd>>(indexsList[2]);

            // With two or more zero-group ends, the ring of side ends is stitched first and yields
            // two boundary loops; otherwise the plus and minus groups are joined to each other
            // directly.
            if (inDatas.Count > 1)
            {
                reDefinInandCreatCenter();
            }
            else
            {
                // With no more than one zero-group end: if both groups are present their combined
                // sections are bridged by CurveCurveCreat, and if only one is present its four
                // points become a loop to close later.
                if (dataGroups[0].Count > 0)
                {
                    int[] firstPoints = ConbinerForIndexing(0);
                    if (dataGroups[1].Count > 0)
                    {
                        int[] secondPoints = ConbinerForIndexing(1);
                        CurveCurveCreat(firstPoints, secondPoints);
                        return;
                    }
                    FacesOfNewVertices.Add(new List<int>(firstPoints));
                    return;
                }
                int[] otherPoints = ConbinerForIndexing(1);
                FacesOfNewVertices.Add(new List<int>(otherPoints));
                return;
            }

            // Group 0 is matched against loop fIndex and group 1 against loop gIndex, which
            // reDefinInandCreatCenter just created.
            int index = 0;
            while (index < dataGroups.Count)
            {
                if (dataGroups[index].Count > 0)
                {
                    int[] combinePoints = ConbinerForIndexing(index);
                    // An empty loop has nothing to match, so this group is skipped.
                    if (FacesOfNewVertices[index + fIndex].Count > 0)
                    {
                        if (combinePoints.Length != 0)
                            followingCreat(index + fIndex, combinePoints);
                    }
                }
                index++;
            }
        }

        /// <summary>
        /// Connects two four-point sections with four quads, each taking one edge of the first
        /// section and two points of the second.
        /// </summary>
        void CurveCurveCreat(int[] c1Box, int[] c2Box)
        {
            // Returns without faces only when the lengths differ and the first section has four
            // points.
            if (c1Box.Length != c2Box.Length)
                if (c1Box.Length == 4) return;

            // The quads go to FacesOfNewVertices rather than Cfaces; CloseJunctions adds them as
            // faces because each has four indices.
            List<int> face = new List<int>() { c1Box[0], c1Box[1], c2Box[2], c2Box[3] };
            FacesOfNewVertices.Add(new List<int>(face));

            face = new List<int>() { c1Box[1], c1Box[2], c2Box[1], c2Box[2] };
            FacesOfNewVertices.Add(new List<int>(face));

            face = new List<int>() { c1Box[2], c1Box[3], c2Box[0], c2Box[1] };
            FacesOfNewVertices.Add(new List<int>(face));

            face = new List<int>() { c1Box[3], c1Box[0], c2Box[3], c2Box[0] };
            FacesOfNewVertices.Add(face);
        }

        /// <summary>
        /// Walks the zero-group ends cyclically and joins each to the next. Neighbours whose edges
        /// meet are collapsed onto the meeting point; otherwise a bridging quad is added. Along the
        /// way it gathers two open boundary loops, one through each ring's 1/2-side vertices and
        /// one through the 0/3-side vertices.
        /// </summary>
        void reDefinInandCreatCenter()
        {
            // The two new loops are appended at the end, so their positions are the current count
            // and the count plus one.
            fIndex = FacesOfNewVertices.Count;
            gIndex = FacesOfNewVertices.Count + 1;
            FacesOfNewVertices.Add(new List<int>());
            FacesOfNewVertices.Add(new List<int>());

            for (int hIndex = 0; hIndex < inDatas.Count; hIndex++)
            {
                // The last end pairs with the first, closing the cycle. Example: three ends pair
                // as 0–1, 1–2, 2–0.
                int nCounter = hIndex == inDatas.Count - 1 ? 0 : hIndex + 1;
                MultiplePipeCurves tempCurveh = PipeCurves[inDatas[hIndex].Item1];
                MultiplePipeCurves tempCurveG = PipeCurves[inDatas[nCounter].Item1];
                // Index 1 or Count - 2 is the outermost frame that CreateSegments used at a
                // junction end.
                Plane planeh = tempCurveh.Planes[inDatas[hIndex].Item2 == CurveEnd.Start ? 1 : tempCurveh.Planes.Count - 2];
                Plane planeG = tempCurveG.Planes[inDatas[nCounter].Item2 == CurveEnd.Start ? 1 : tempCurveG.Planes.Count - 2];

                int[] verticesOfCurveH = inDatas[hIndex].Item2 == CurveEnd.Start ? tempCurveh.StartVertices : tempCurveh.EndVertices;
                int[] verticesOfCurveG = inDatas[nCounter].Item2 == CurveEnd.Start ? tempCurveG.StartVertices : tempCurveG.EndVertices;

                Line intersectLine;

                bool flagIntersecting = false;
                // The candidate edge of each ring runs from its vertex 2 to its vertex 1.
                Line tempLine = new Line(Cvertices[verticesOfCurveH[2]], Cvertices[verticesOfCurveH[1]]);
                double paraOftempLine = 0.0;
                if (Intersection.PlanePlane(planeh, planeG, out intersectLine))
                {
                    Line tempLine2 = new Line(Cvertices[verticesOfCurveG[2]], Cvertices[verticesOfCurveG[1]]);
                    double paraOftempLine2;
                    // Only tested when the frames are not parallel. With finite segments and the
                    // document tolerance, success means the two edges meet within tolerance.
                    flagIntersecting = Intersection.LineLine(tempLine, tempLine2, out paraOftempLine, out paraOftempLine2, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, true);
                }

                // On a meeting, H's edge is moved onto the meeting point and the matching corners
                // of G are set to the same coordinates, so the two rings share positions while
                // keeping separate indices.
                if (flagIntersecting)
                {
                    Point3d intersectPoint = tempLine.PointAt(paraOftempLine);
                    // Which corners of G coincide with H's corners depends on whether the two ends
                    // are the same kind or mixed, because the guide arrays order start and end
                    // rings differently.
                    if (inDatas[hIndex].Item2 == inDatas[nCounter].Item2)
                    {
                        if (inDatas[hIndex].Item2 == CurveEnd.Start)
                        {
                            FacesOfNewVertices[fIndex].Add(verticesOfCurveH[1]);
                            FacesOfNewVertices[gIndex].Add(verticesOfCurveH[0]);

                            // The second corner moves by the same offset as the first, so the edge
                            // keeps its direction and length. Example: V1 = (1,0,0), V0 =
                            // (1,0,-1), meeting point (2,0,0) gives (2,0,-1).
                            Point3d temPoint3dp = Cvertices[verticesOfCurveH[0]] - Cvertices[verticesOfCurveH[1]] + intersectPoint;

                            // These assignments change shared vertex positions, which also moves
                            // every side quad already built from them.
                            Cvertices[verticesOfCurveH[1]] = intersectPoint;
                            Cvertices[verticesOfCurveG[2]] = intersectPoint;

                            Cvertices[verticesOfCurveH[0]] = temPoint3dp;
                            Cvertices[verticesOfCurveG[3]] = temPoint3dp;

                        }
                        else
                        {
                            FacesOfNewVertices[fIndex].Add(verticesOfCurveH[2]);
                            FacesOfNewVertices[gIndex].Add(verticesOfCurveH[3]);

                            Point3d temPoint3dp = Cvertices[verticesOfCurveH[3]] - Cvertices[verticesOfCurveH[2]] + intersectPoint;

                            Cvertices[verticesOfCurveH[2]] = intersectPoint;
                            Cvertices[verticesOfCurveG[1]] = intersectPoint;

                            Cvertices[verticesOfCurveH[3]] = temPoint3dp;
                            Cvertices[verticesOfCurveG[0]] = temPoint3dp;

                        }
                    }
                    else if (inDatas[hIndex].Item2 == CurveEnd.End)
                    {
                        FacesOfNewVertices[fIndex].Add(verticesOfCurveH[2]);
                        FacesOfNewVertices[gIndex].Add(verticesOfCurveH[3]);

                        Point3d temPoint3dp = Cvertices[verticesOfCurveH[3]] - Cvertices[verticesOfCurveH[2]] + intersectPoint;

                        Cvertices[verticesOfCurveH[2]] = intersectPoint;
                        Cvertices[verticesOfCurveG[2]] = intersectPoint;

                        Cvertices[verticesOfCurveH[3]] = temPoint3dp;
                        Cvertices[verticesOfCurveG[3]] = temPoint3dp;
                    }
                    else
                    {
                        FacesOfNewVertices[fIndex].Add(verticesOfCurveH[1]);
                        FacesOfNewVertices[gIndex].Add(verticesOfCurveH[0]);

                        Point3d temPoint3dp = Cvertices[verticesOfCurveH[0]] - Cvertices[verticesOfCurveH[1]] + intersectPoint;

                        Cvertices[verticesOfCurveH[1]] = intersectPoint;
                        Cvertices[verticesOfCurveG[1]] = intersectPoint;

                        Cvertices[verticesOfCurveH[0]] = temPoint3dp;
                        Cvertices[verticesOfCurveG[0]] = temPoint3dp;
                    }
                }
                else
                {
                    // Without a meeting, a quad bridges the facing edges of the two rings, and
                    // both edges' vertices join the loops, two per loop.
                    List<int> face = new List<int>();
                    if (inDatas[hIndex].Item2 == inDatas[nCounter].Item2)
                    {
                        if (inDatas[hIndex].Item2 == CurveEnd.Start)
                        {
                            face.Add(verticesOfCurveG[3]);
                            face.Add(verticesOfCurveG[2]);
                            face.Add(verticesOfCurveH[1]);
                            face.Add(verticesOfCurveH[0]);

                            FacesOfNewVertices[fIndex].Add(verticesOfCurveH[1]);
                            FacesOfNewVertices[gIndex].Add(verticesOfCurveH[0]);
                            FacesOfNewVertices[fIndex].Add(verticesOfCurveG[2]);
                            FacesOfNewVertices[gIndex].Add(verticesOfCurveG[3]);


                        }
                        else
                        {
                            face.Add(verticesOfCurveG[0]);
                            face.Add(verticesOfCurveG[1]);
                            face.Add(verticesOfCurveH[2]);
                            face.Add(verticesOfCurveH[3]);

                            FacesOfNewVertices[fIndex].Add(verticesOfCurveH[2]);
                            FacesOfNewVertices[gIndex].Add(verticesOfCurveH[3]);
                            FacesOfNewVertices[fIndex].Add(verticesOfCurveG[1]);
                            FacesOfNewVertices[gIndex].Add(verticesOfCurveG[0]);

                        }
                    }
                    else if (inDatas[hIndex].Item2 == CurveEnd.End)
                    {
                        face.Add(verticesOfCurveG[3]);
                        face.Add(verticesOfCurveG[2]);
                        face.Add(verticesOfCurveH[2]);
                        face.Add(verticesOfCurveH[3]);

                        FacesOfNewVertices[fIndex].Add(verticesOfCurveH[2]);
                        FacesOfNewVertices[gIndex].Add(verticesOfCurveH[3]);
                        FacesOfNewVertices[fIndex].Add(verticesOfCurveG[2]);
                        FacesOfNewVertices[gIndex].Add(verticesOfCurveG[3]);
                  
                    }
                    else
                    {
                        face.Add(verticesOfCurveG[0]);
                        face.Add(verticesOfCurveG[1]);
                        face.Add(verticesOfCurveH[1]);
                        face.Add(verticesOfCurveH[0]);

                        FacesOfNewVertices[fIndex].Add(verticesOfCurveH[1]);
                        FacesOfNewVertices[gIndex].Add(verticesOfCurveH[0]);
                        FacesOfNewVertices[fIndex].Add(verticesOfCurveG[1]);
                        FacesOfNewVertices[gIndex].Add(verticesOfCurveG[0]);
                       
                    }
                    // The bridging quad goes straight into the final face list.
                    Cfaces.Add(face);
                }
            }

            // Reversing the second loop makes the two loops run in opposite directions around the
            // junction.
            FacesOfNewVertices[gIndex].Reverse();
        }

        /// <summary>
        /// Returns the given vertex indices ordered by their coordinates in the plane's local
        /// space, using PlanarPointComparer.
        /// </summary>
        List<int> ReSort(Plane worldToPlane, IEnumerable<int> sortBoxs)
        {
            SortedDictionary<Point3d, int> list = new SortedDictionary<Point3d, int>(new PlanarPointComparer());
            foreach (int sortBox in sortBoxs)
            {
                Point3d localPoint;
                // The output point is in the plane's local coordinates, so X and Y are measured
                // along the plane axes.
                worldToPlane.RemapToPlaneSpace(Cvertices[sortBox], out localPoint);

                // The comparer never returns 0, so two points at the same local position are both
                // kept and Add does not fail on them.
                list.Add(localPoint, sortBox);
            }

            // Values come out in ascending key order under the comparer.
            return new List<int>(list.Values);
        } 


        /// <summary>
        /// Orders local points by side first: every point with X &lt; 0 comes before every point
        /// with X &gt;= 0. Example: for (1,-1), (1,1), (-1,1), (-1,-1) the result is (-1,1),
        /// (-1,-1), (1,1), (1,-1).
        /// </summary>
        public class PlanarPointComparer : IComparer<Point3d>
        {
            public int Compare(Point3d x, Point3d y)
            {
                // A point on the +X side sorts after one on the -X side, whatever their Y.
                if(x.X >= 0.0) { if(y.X < 0.0) return 1; };
                if(x.X < 0.0) { if( y.X >= 0.0) return -1; };

                // sorting rule just for const width rectagnel sections; both sides sort alike.
                // Reads the active document's tolerance. The sort needs an open document.
                if (Math.Abs(x.X - y.X) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                {
                    // Within the X tolerance the larger Y comes first.
                    if (x.Y < y.Y) return 1;
                    else if (x.Y > y.Y) return -1;
                }

                // Otherwise smaller X first; equal points reach here and return -1.
                if (x.X > y.X) return 1;
                return -1;
            }
        }

        /// <summary>
        /// Turns a group of ends into one four-point section. A single end gives its ring as is;
        /// several ends are chained into two polylines along their shared edges, both stored as
        /// faces, and their endpoints form the section.
        /// </summary>
        int[] ConbinerForIndexing(int i)
        {
            List<int> resultPoints = new List<int>();
            List<Tuple<int, CurveEnd>> currentGroup = dataGroups[i];
            // A single end contributes its start or end ring without any changes.
            if (currentGroup.Count == 1)
            {
                resultPoints.AddRange(currentGroup[0].Item2 == CurveEnd.Start ? PipeCurves[currentGroup[0].Item1].StartVertices : PipeCurves[currentGroup[0].Item1].EndVertices);
                return resultPoints.ToArray();
            }
            List<int> firstCurve = new List<int>();
            List<int> secondCurve = new List<int>();
            // Both polylines start at the first ring's outer edge: vertices 1 and 0 for an end
            // ring, 2 and 3 for a start ring.
            if (currentGroup[0].Item2 == CurveEnd.End)
            {
                firstCurve.Add(PipeCurves[currentGroup[0].Item1].EndVertices[1]);
                secondCurve.Add(PipeCurves[currentGroup[0].Item1].EndVertices[0]);
            }
            else
            {
                firstCurve.Add(PipeCurves[currentGroup[0].Item1].StartVertices[2]);
                secondCurve.Add(PipeCurves[currentGroup[0].Item1].StartVertices[3]);

            }

            // Pairs each ring with the next one in the group; unlike reDefinInandCreatCenter the
            // chain is not closed.
            for (int j = 0; j < currentGroup.Count - 1; j++)
            {
                int nCounter = j + 1;
                MultiplePipeCurves tempCurveJ = PipeCurves[currentGroup[j].Item1];
                MultiplePipeCurves tempCurveNC = PipeCurves[currentGroup[nCounter].Item1];
                Plane planeJ = tempCurveJ.Planes[currentGroup[j].Item2 == CurveEnd.Start ? 1 : tempCurveJ.Planes.Count - 2];
                Plane planeNC = tempCurveNC.Planes[currentGroup[nCounter].Item2 == CurveEnd.Start ? 1 : tempCurveNC.Planes.Count - 2];

                int[] verticesOfCurveJ = currentGroup[j].Item2 == CurveEnd.Start ? tempCurveJ.StartVertices : tempCurveJ.EndVertices;
                int[] verticesOfCurveNC = currentGroup[nCounter].Item2 == CurveEnd.Start ? tempCurveNC.StartVertices : tempCurveNC.EndVertices;

                Line intersectLine;
                bool flagIntersecting = false;

                // Same edge test as in reDefinInandCreatCenter: vertex 2 to vertex 1, tried only
                // when the frames are not parallel.
                Line tempLine = new Line(Cvertices[verticesOfCurveJ[2]], Cvertices[verticesOfCurveJ[1]]);
                double paraOftempLine = 0.0;
                if (Intersection.PlanePlane(planeJ, planeNC, out intersectLine))
                {
                    Line tempLine2 = new Line(Cvertices[verticesOfCurveNC[2]], Cvertices[verticesOfCurveNC[1]]);
                    double paraOftempLine2;
                    flagIntersecting = Intersection.LineLine(tempLine, tempLine2, out paraOftempLine, out paraOftempLine2, RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, true);
                }

                // On a meeting, the neighbours' corners are collapsed together and one vertex of
                // ring J is added to each polyline.
                if (flagIntersecting)
                {
                    Point3d intersectPoint = tempLine.PointAt(paraOftempLine);
                    int t1, t2;
                    if (currentGroup[j].Item2 == currentGroup[nCounter].Item2)
                    {
                        if (currentGroup[j].Item2 == CurveEnd.Start)
                        {
                            t1 = verticesOfCurveJ[1];
                            t2 = verticesOfCurveJ[0];

                            // Moves the second corner by the same offset as the first, keeping the
                            // edge vector unchanged.
                            Point3d temPoint3d = Cvertices[verticesOfCurveJ[0]] - Cvertices[verticesOfCurveJ[1]] + intersectPoint;

                            Cvertices[verticesOfCurveJ[1]] = intersectPoint;
                            Cvertices[verticesOfCurveNC[2]] = intersectPoint;

                            Cvertices[verticesOfCurveJ[0]] = temPoint3d;
                            Cvertices[verticesOfCurveNC[3]] = temPoint3d;
                        }
                        else
                        {
                            t1 = verticesOfCurveJ[2];
                            t2 = verticesOfCurveJ[3];

                            Point3d temPoint3d = Cvertices[verticesOfCurveJ[3]] - Cvertices[verticesOfCurveJ[2]] + intersectPoint;

                            Cvertices[verticesOfCurveJ[2]] = intersectPoint;
                            Cvertices[verticesOfCurveNC[1]] = intersectPoint;

                            Cvertices[verticesOfCurveJ[3]] = temPoint3d;
                            Cvertices[verticesOfCurveNC[0]] = temPoint3d;
                        }
                    }
                    else if (currentGroup[j].Item2 == CurveEnd.End)
                    {
                        t1 = verticesOfCurveJ[2];
                        t2 = verticesOfCurveJ[3];

                        Point3d temPoint3d = Cvertices[verticesOfCurveJ[3]] - Cvertices[verticesOfCurveJ[2]] + intersectPoint;

                        Cvertices[verticesOfCurveJ[2]] = intersectPoint;
                        Cvertices[verticesOfCurveNC[2]] = intersectPoint;

                        Cvertices[verticesOfCurveJ[3]] = temPoint3d;
                        Cvertices[verticesOfCurveNC[3]] = temPoint3d;
                    }
                    else
                    {
                        t1 = verticesOfCurveJ[1];
                        t2 = verticesOfCurveJ[0];

                        Point3d temPoint3d = Cvertices[verticesOfCurveJ[0]] - Cvertices[verticesOfCurveJ[1]] + intersectPoint;

                        Cvertices[verticesOfCurveJ[1]] = intersectPoint;
                        Cvertices[verticesOfCurveNC[1]] = intersectPoint;

                        Cvertices[verticesOfCurveJ[0]] = temPoint3d;
                        Cvertices[verticesOfCurveNC[0]] = temPoint3d;
                    }

                    // t1 goes into the first polyline and t2 into the second.
                    firstCurve.Add(t1);
                    secondCurve.Add(t2);
                }
                else
                {
                    // Without a meeting, a bridging quad is stored, and its J-side and NC-side
                    // vertices are added to the polylines, two each.
                    List<int> face = new List<int>();
                    if (currentGroup[j].Item2 == currentGroup[nCounter].Item2)
                    {
                        if (currentGroup[j].Item2 == CurveEnd.Start)
                        {
                            face.Add(verticesOfCurveNC[3]);
                            face.Add(verticesOfCurveNC[2]);
                            face.Add(verticesOfCurveJ[1]);
                            face.Add(verticesOfCurveJ[0]);
                        }
                        else
                        {
                            face.Add(verticesOfCurveNC[0]);
                            face.Add(verticesOfCurveNC[1]);
                            face.Add(verticesOfCurveJ[2]);
                            face.Add(verticesOfCurveJ[3]);
                        }
                    }
                    else if (currentGroup[j].Item2 == CurveEnd.End)
                    {
                        face.Add(verticesOfCurveNC[3]);
                        face.Add(verticesOfCurveNC[2]);
                        face.Add(verticesOfCurveJ[2]);
                        face.Add(verticesOfCurveJ[3]);
                    }
                    else
                    {
                        face.Add(verticesOfCurveNC[0]);
                        face.Add(verticesOfCurveNC[1]);
                        face.Add(verticesOfCurveJ[1]);
                        face.Add(verticesOfCurveJ[0]);
                    }

                    // face[2] and face[1] are J's and NC's vertices on one side; face[3] and
                    // face[0] are the ones on the other side.
                    firstCurve.Add(face[2]);
                    firstCurve.Add(face[1]);
                    secondCurve.Add(face[3]);
                    secondCurve.Add(face[0]);
                    Cfaces.Add(face);
                }
            }

            // Each polyline ends at the last ring's edge, mirroring the vertex choice made for the
            // first ring.
            if (currentGroup[currentGroup.Count - 1].Item2 == CurveEnd.End)
            {
                firstCurve.Add(PipeCurves[currentGroup[currentGroup.Count - 1].Item1].EndVertices[2]);
                secondCurve.Add(PipeCurves[currentGroup[currentGroup.Count - 1].Item1].EndVertices[3]);
            }
            else
            {
                firstCurve.Add(PipeCurves[currentGroup[currentGroup.Count - 1].Item1].StartVertices[1]);
                secondCurve.Add(PipeCurves[currentGroup[currentGroup.Count - 1].Item1].StartVertices[0]);
            }

            // Both polylines become n-gon faces. Cfaces holds the same list objects, so the
            // Reverse on the next line also flips the stored second face.
            Cfaces.Add(firstCurve);
            Cfaces.Add(secondCurve);
            secondCurve.Reverse();

            // After the reverse the four points are: the original first and last of the second
            // polyline, with the first and last of the first polyline between them.
            resultPoints.Add(secondCurve[secondCurve.Count - 1]);
            resultPoints.Add(firstCurve[0]);
            resultPoints.Add(firstCurve[firstCurve.Count - 1]);
            resultPoints.Add(secondCurve[0]);

            return resultPoints.ToArray();
        }

        /// <summary>
        /// Closes a boundary loop with a four-point section: each section point is snapped to the
        /// nearest unused loop vertex, then the loop is cleared so CloseJunctions does not turn it
        /// into a face.
        /// </summary>
        void followingCreat(int mArray, int[] pointIndices)
        {
            List<int> planeIndex = new List<int>(FacesOfNewVertices[mArray]);
            // Sizes must match; otherwise the loop is left unchanged and CloseJunctions may add it
            // as a face on its own.
            if (planeIndex.Count != pointIndices.Length)
                return;
            List<int> matchedList = new List<int>();
            List<int> originIndexBox = new List<int>();

            int minIndexs = -1;
            int minPointList = -1;

            // Greedy matching in section order: each point takes the closest loop vertex still
            // free, and a vertex can be taken only once.
            for (int currentpointIndex = 0; currentpointIndex < pointIndices.Length; currentpointIndex++)
            {
                double minDis = Double.MaxValue;
                for (int currentIndex = 0; currentIndex < planeIndex.Count; currentIndex++)
                {
                    // Distances are plain Euclidean lengths between current positions.
                    Vector3d distanceVector = Cvertices[pointIndices[currentpointIndex]] - Cvertices[planeIndex[currentIndex]];

                    if (distanceVector.Length < minDis)
                    {
                        minIndexs = currentIndex;
                        minPointList = currentpointIndex;
                        minDis = distanceVector.Length;
                    }
                }

                // The section vertex takes the loop vertex's coordinates; indices stay separate.
                Cvertices[pointIndices[minPointList]] = Cvertices[planeIndex[minIndexs]];

                originIndexBox.Add(planeIndex[minIndexs]);
                // Removing the matched vertex makes later points choose among the rest.
                planeIndex.RemoveAt(minIndexs);
                matchedList.Add(pointIndices[minPointList]);

            }

            matchedList.Clear();

            // With equal sizes, each pass removes one candidate, so no loop vertices remain once
            // every point is matched.
            if (planeIndex.Count == 0)
            {
                FacesOfNewVertices[mArray].Clear();
                return;
            }

            // Converts the matched loop vertices into their positions within the loop.
            for (int i = 0; i < originIndexBox.Count; i++)
            {
                originIndexBox[i] = FacesOfNewVertices[mArray].IndexOf(originIndexBox[i]);
            }

            // For each pair of consecutive matched positions, wrapping at the end, the run of loop
            // vertices between them becomes a face when it has more than two indices.
            for (int i = 0; i < originIndexBox.Count; i++)
            {
                matchedList.Clear();

                int cInd = originIndexBox[i];
                int tInd = originIndexBox[i == (originIndexBox.Count - 1) ? 0 : i + 1];

                // Neighbours in the loop need no extra face.
                if (cInd + 1 != tInd)
                {
                    if (cInd < tInd)
                    {
                        for (int ix = cInd; ix < tInd + 1; ix++)
                        {
                            matchedList.Add(FacesOfNewVertices[mArray][ix]);
                        }
                    }
                    else
                    {
                        for (int ix = cInd; ix < FacesOfNewVertices[mArray].Count; ix++)
                        {
                            matchedList.Add(FacesOfNewVertices[mArray][ix]);
                        }

                        for (int ix = 0; ix < tInd + 1; ix++)
                        {
                            matchedList.Add(FacesOfNewVertices[mArray][ix]);
                        }
                    }

                    if (matchedList.Count > 2) Cfaces.Add(new List<int>(matchedList));
                }

            }

            // The loop is emptied, so the final pass in CloseJunctions skips it.
            FacesOfNewVertices[mArray].Clear();
        }

        /*************** Calculate Over lapped point *******************/

        void centerCreationForPoint(Point3d center, List<Tuple<int, CurveEnd>> temTargetList)
        {
            // Sorts the ends at one junction by direction. A sphere centred on each end, with
            // radius one tenth of that curve's length, gives the longitude and latitude of a point
            // just inside the curve. Latitude above 40 degrees puts the end in plus, below -40 in
            // minus, and anything else in zero; each group is then ordered by longitude.
            inDatas = new List<Tuple<int, CurveEnd>>();
            dataGroups = new List<List<Tuple<int, CurveEnd>>>() { new List<Tuple<int, CurveEnd>>(), new List<Tuple<int, CurveEnd>>() };

            List<Tuple<int, CurveEnd, double, double>> minus = new List<Tuple<int, CurveEnd, double, double>>();
            List<Tuple<int, CurveEnd, double>> zero = new List<Tuple<int, CurveEnd, double>>();
            List<Tuple<int, CurveEnd, double, double>> plus = new List<Tuple<int, CurveEnd, double, double>>();

            for (int i = 0; i < temTargetList.Count; i++)
            {
                // The Sphere is built from a centre and radius only, so latitude is measured
                // against the world XY plane.
                Sphere tempSphereForAngle = new Sphere(temTargetList[i].Item2 == CurveEnd.Start ?
                                                       PipeCurves[temTargetList[i].Item1].InCurve.PointAtStart :
                                                       PipeCurves[temTargetList[i].Item1].InCurve.PointAtEnd, 0.1 * PipeCurves[temTargetList[i].Item1].InCurve.GetLength());

                Curve currentCurve = PipeCurves[temTargetList[i].Item1].InCurve;

                // The nearby point is 0.1 parameter units in from the end, so its distance along
                // the curve depends on the curve's parameterization.
                double nearEndParameter = temTargetList[i].Item2 == CurveEnd.End ?
                                                       PipeCurves[temTargetList[i].Item1].InCurve.Domain.Max - 0.1 :
                                                       PipeCurves[temTargetList[i].Item1].InCurve.Domain.Min + 0.1;

                Point3d nearEndPoint = currentCurve.PointAt(nearEndParameter);
                double parOfS, parOfT;
                // ClosestParameter returns longitude and latitude in radians.
                tempSphereForAngle.ClosestParameter(nearEndPoint, out parOfS, out parOfT);

                double t = Rhino.RhinoMath.ToDegrees(parOfT);
                double s = Rhino.RhinoMath.ToDegrees(parOfS);

                // Example: an end running straight up gives about 90 degrees and goes to plus; a
                // horizontal end gives about 0 and goes to zero.
                if (t < -40)
                {
                    minus.Add(new Tuple<int, CurveEnd, double, double>(temTargetList[i].Item1, temTargetList[i].Item2, s, t));
                }
                else if (t > 40)
                {
                    plus.Add(new Tuple<int, CurveEnd, double, double>(temTargetList[i].Item1, temTargetList[i].Item2, s, t));
                }
                else
                {
                    zero = Inserter(zero, temTargetList[i].Item1, temTargetList[i].Item2, s);
                }

            }

            // zero is already ordered by longitude by Inserter; inDatas receives it without the
            // angles.
            foreach (var q in zero)
            {
                inDatas.Add(new Tuple<int, CurveEnd>(q.Item1, q.Item2));
            }

            // The plus and minus groups are ordered by longitude inside ListConvert.
            dataGroups[0].AddRange(ListConvert(plus));
            dataGroups[1].AddRange(ListConvert(minus));

            // The third entry is a copy, so later changes to inDatas do not reach it.
            dataGroups.Add(new List<Tuple<int, CurveEnd>>(inDatas));

            // The outer list is copied, but the group lists inside are the same objects as in
            // dataGroups.
            multiSetupDic.Add(center, new List<List<Tuple<int, CurveEnd>>>(dataGroups));
        }

        /// <summary>
        /// Sorts the tuples by their longitude (Item3) and drops the angle values; the latitude in
        /// Item4 is ignored.
        /// </summary>
        IEnumerable<Tuple<int, CurveEnd>> ListConvert(List<Tuple<int, CurveEnd, double, double>> minus)
        {
            List<Tuple<int, CurveEnd>> result = new List<Tuple<int, CurveEnd>>();
            List<Tuple<int, CurveEnd, double>> minusInsert = new List<Tuple<int, CurveEnd, double>>();
            for (int i = 0; i < minus.Count; i++)
            {
                minusInsert = Inserter(minusInsert, minus[i].Item1, minus[i].Item2, minus[i].Item3);
            }

            foreach (var q in minusInsert)
            {
                result.Add(new Tuple<int, CurveEnd>(q.Item1, q.Item2));
            }
            return result;
        }

        /// <summary>
        /// Inserts before the first entry with a larger key, so the list stays ascending and equal
        /// keys keep their arrival order. The list passed in is changed and returned.
        /// </summary>
        List<Tuple<int, CurveEnd, double>> Inserter(List<Tuple<int, CurveEnd, double>> minus, int p, CurveEnd p_2, double p_3)
        {
            for (int i = 0; i < minus.Count; i++)
            {
                // Example: keys 10, 30 and a new 20 give 10, 20, 30; a new 30 goes after the
                // existing 30.
                if (minus[i].Item3 > p_3)
                {
                    minus.Insert(i, new Tuple<int, CurveEnd, double>(p, p_2, p_3));
                    return minus;
                }
            }
            minus.Add(new Tuple<int, CurveEnd, double>(p, p_2, p_3));
            return minus;
        }

        /// <summary>
        /// Turns the frames of every curve at the junction about their own normals, using the
        /// Y-axis angle to world Z measured on frame 0, then rewrites PointsDic[center] with the
        /// ends ordered zero, plus, minus. All frames of a turned curve change, including those at
        /// its other end.
        /// </summary>
        void sortCurvesEndBySide(Point3d center)
        {
            for (int tt = 0; tt < inDatas.Count; tt++)
            {
                int ti = inDatas[tt].Item1;
                // Frame 0 alone decides the angle, and the same angle is applied to every frame of
                // the curve.
                Plane unitePlaneT = new Plane(PipeCurves[ti].Planes[0]);
                Vector3d xAxisTVector = unitePlaneT.YAxis;
                // Zero-group curves are turned only when frame 0's Y axis has a Z component below
                // this threshold; plus and minus curves below are always turned.
                if (xAxisTVector.Z < 0.70)
                {
                    // The angle is measured in the frame's own plane, so turning by it brings the
                    // Y axis toward the world-Z direction as seen in that plane.
                    double disTandWorldAAngle = Vector3d.VectorAngle(unitePlaneT.YAxis, Plane.WorldXY.ZAxis, unitePlaneT);
                    for (int jj = 0; jj < PipeCurves[ti].Planes.Count; jj++)
                    {
                        Plane resultPlaneT = new Plane(PipeCurves[ti].Planes[jj]);
                        resultPlaneT.Rotate(disTandWorldAAngle, resultPlaneT.ZAxis);
                        PlaneManupulating(ref resultPlaneT);
                        // Stops at the first invalid result; frames from there on keep their
                        // earlier orientation.
                        if (!resultPlaneT.IsValid) break;
                        PipeCurves[ti].Planes[jj] = resultPlaneT;
                    }
                }

            }

            // The new list starts with the zero group; the plus and minus groups are appended
            // below, giving the order that CreateSegments and later code read.
            PointsDic[center] = new List<Tuple<int, CurveEnd>>(inDatas);

            int i = 0;

            // Turns plus-group curves with the same rotation rule, but with no threshold.
            while (i < dataGroups[0].Count)
            {
                int cI = dataGroups[0][i].Item1;
                Plane resultPlane = new Plane(PipeCurves[cI].Planes[0]);

                // Same angle rule as above, measured again on each curve's frame 0.
                double angleOfPlaneToWorldXY = Vector3d.VectorAngle(resultPlane.YAxis, Plane.WorldXY.ZAxis, resultPlane);
                for (int j = 0; j < PipeCurves[cI].Planes.Count; j++)
                {
                    Plane rotated = new Plane(PipeCurves[cI].Planes[j]);
                    rotated.Rotate(angleOfPlaneToWorldXY, rotated.ZAxis);
                    PlaneManupulating(ref rotated);
                    if (!rotated.IsValid) break;
                    PipeCurves[cI].Planes[j] = rotated;
                }
                i++;
            }

            // Appends a copy of the plus group after the zero ends.
            PointsDic[center].AddRange(new List<Tuple<int, CurveEnd>>(new List<Tuple<int, CurveEnd>>(dataGroups[0])));

            int j2 = 0;
            while (j2 < dataGroups[1].Count)
            {
                int ci = dataGroups[1][j2].Item1;
                Plane resultPlane = new Plane(PipeCurves[ci].Planes[0]);

                double angleOfPlaneToWorldXY = Vector3d.VectorAngle(resultPlane.YAxis, Plane.WorldXY.ZAxis, resultPlane);
                for (int ji = 0; ji < PipeCurves[ci].Planes.Count; ji++)
                {
                    Plane rotated = new Plane(PipeCurves[ci].Planes[ji]);
                    rotated.Rotate(angleOfPlaneToWorldXY, rotated.ZAxis);
                    PlaneManupulating(ref rotated);
                    if (!rotated.IsValid) break;
                    PipeCurves[ci].Planes[ji] = rotated;
                }
                j2++;
            }

            // The minus group goes last, completing the zero, plus, minus order.
            PointsDic[center].AddRange(new List<Tuple<int, CurveEnd>>(new List<Tuple<int, CurveEnd>>(dataGroups[1])));
        }

        /// <summary>
        /// Each junction's three groups are flattened to count its ends: two ends get the simple
        /// bridge, more go through the grouped stitching.
        /// </summary>
        internal void CloseJunctions()
        {
            foreach (KeyValuePair<Point3d, List<List<Tuple<int, CurveEnd>>>> setup in multiSetupDic)
            {
                List<Tuple<int, CurveEnd>> temTargetList = new List<Tuple<int, CurveEnd>>();
                // Group order is plus, minus, zero, so for two ends the first and second tuples
                // follow that order.
                foreach (List<Tuple<int, CurveEnd>> group in setup.Value)
                {
                    temTargetList.AddRange(group);
                }

                // Junctions always have at least two ends, because only endpoints with more than
                // one entry were put in multiSetupDic.
                if (temTargetList.Count == 2)
                {
                    jointMesh(setup.Key, temTargetList);
                }
                else if (temTargetList.Count > 2)
                {
                    jointMesh(setup.Value);
                }

            }

            // Loops that followingCreat did not consume, and quads from CurveCurveCreat, become
            // faces here; loops with two or fewer indices are dropped.
            foreach (List<int> fnv in FacesOfNewVertices)
            {
                if (fnv.Count > 2)
                    Cfaces.Add(fnv);
            }
        }

        // transform result data clay data
        internal void BuildClay()
        {
            // The builder receives the shared vertex and face lists directly, so it must run after
            // every junction edit.
            FaceListMeshBuilder builder = new FaceListMeshBuilder(Cvertices, Cfaces);
            multiClay = builder.Clay;

            // Marks the result as an n-gon mesh, matching the multi-vertex faces built by the
            // junction code.
            multiClay.ClayType = ClayMeshType.NGons;
        }

    }
}
