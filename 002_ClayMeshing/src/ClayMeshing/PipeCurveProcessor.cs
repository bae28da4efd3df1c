/*
 * Turns a set of curves into pipe input pieces and records how the pieces meet. Execute runs five
 * steps in a fixed order. Polylines are broken into segments. Self-intersecting curves are cut
 * until no piece crosses itself. Every pair of curves is then intersected, and each curve is split
 * at its crossings. After that, each piece's start and end points are grouped in a map. Finally,
 * each piece is tagged by whether its ends are shared with other ends. The two steps that split
 * curves replace the working lists, and the map and tags are built from the final pieces.
 */
using System.Collections.Generic;
using ClayKernel.Ctor.MultiplePipe;
using Rhino.Geometry;

namespace ClayMeshing
{
    class PipeCurveProcessor
    {
        /// <summary>
        /// One thousandth is used as the tolerance for every intersection call and for the near-end
        /// checks, matching the three-decimal rounding of split parameters.
        /// </summary>
        private const double Tolerance = 0.001;

        List<Curve> inputCurves;
        /// <summary>
        /// This holds the working pieces. It is refilled by SplitSelfIntersections and then
        /// replaced by SplitAtIntersections.
        /// </summary>
        List<Curve> curves;
        Dictionary<Point3d, List<System.Tuple<int, CurveEnd>>> curveEndsByPoint;
        List<MultiplePipeCurves> pipeCurves;

        internal PipeCurveProcessor(List<Curve> sourceCurves)
        {
            inputCurves = sourceCurves;
        }

        /// <summary>
        /// PipeCurves and CurveEndsByPoint stay null until Execute has run.
        /// </summary>
        public List<MultiplePipeCurves> PipeCurves
        {
            get { return pipeCurves; }
        }

        internal Dictionary<Point3d, List<System.Tuple<int, CurveEnd>>> CurveEndsByPoint
        {
            get { return curveEndsByPoint; }
        }

        /// <summary>
        /// The order matters: ClassifyCurves looks up each piece's endpoints in the map, so the map
        /// must be built from the final pieces, after all splitting.
        /// </summary>
        internal void Execute()
        {
            SplitPolylines();
            SplitSelfIntersections();
            SplitAtIntersections();
            BuildEndPointMap();
            ClassifyCurves();
        }

        void SplitPolylines()
        {
            var result = new List<Curve>();
            foreach (var curve in inputCurves)
            {
                // When a polyline yields no segments, the whole curve is kept instead of being
                // dropped.
                if (curve.IsPolyline())
                {
                    var segments = curve.DuplicateSegments();
                    if (segments.Length > 0)
                    {
                        result.AddRange(segments);
                        continue;
                    }
                }
                result.Add(curve);
            }
            inputCurves = result;
        }

        void SplitSelfIntersections()
        {
            curves = new List<Curve>();
            foreach (var inputCurve in inputCurves)
            {
                var pending = new Stack<Curve>();
                pending.Push(inputCurve);

                while (pending.Count > 0)
                {
                    var current = pending.Pop();
                    // Only the first self-intersection event is used each time, but the head, loop
                    // and tail pieces are pushed back and tested again, so pieces keep being cut
                    // until none crosses itself.
                    var selfIntersections = Rhino.Geometry.Intersect.Intersection.CurveSelf(
                        current, Tolerance);
                    if (selfIntersections.Count == 0)
                    {
                        curves.Add(current.DuplicateCurve());
                        continue;
                    }
                    // The cut is head from the domain start to ParameterA, loop from ParameterA to
                    // ParameterB, and tail from ParameterB to the end. Pieces that come back null
                    // or invalid from Trim are dropped.
                    var head = current.Trim(current.Domain.Min, selfIntersections[0].ParameterA);
                    var loop = current.Trim(selfIntersections[0].ParameterA, selfIntersections[0].ParameterB);
                    var tail = current.Trim(selfIntersections[0].ParameterB, current.Domain.Max);
                    if (head != null && head.IsValid)
                    {
                       pending.Push(head);
                    }
                    if (loop != null && loop.IsValid)
                    {
                        pending.Push(loop);
                    }
                    if (tail != null && tail.IsValid)
                    {
                        pending.Push(tail);
                    }
                }
            }
        }

        void SplitAtIntersections()
        {
            // This marks closed curves whose seam has already been moved, so each seam is moved
            // only once.
            var seamAdjusted = new System.Collections.BitArray(curves.Count);
            var splitParameters = new List<HashSet<double>>(curves.Count);

            for (int i = 0; i < curves.Count; i++)
            {
                splitParameters.Add(new HashSet<double>());
            }

            // Because j's seam is moved at its first intersecting partner, and i's at its first
            // intersecting later curve, every closed curve's seam is placed at a crossing before
            // any split parameter is recorded on it.
            for (int i = 0; i < curves.Count; i++)
            {
                var adjustSeam = curves[i].IsClosed && !seamAdjusted[i];

                for (int j = i + 1; j < curves.Count; j++)
                {
                    // A closed curve's pieces run from Domain.Min to Domain.Max, so its seam
                    // always becomes a piece end. Moving the seam onto an intersection makes that
                    // end fall on a junction rather than at an arbitrary point.
                    if (!seamAdjusted[j])
                    {
                        if (curves[j].IsClosed)
                        {
                            var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(
                                curves[i], curves[j],
                                Tolerance, Tolerance);
                            if (intersections.Count > 0)
                            {
                                // The domain is saved and put back around the seam change, so the
                                // curve keeps its original parameter range.
                                var domain = new Interval(curves[j].Domain);
                                var seamChanged = curves[j].ChangeClosedCurveSeam(System.Math.Round(intersections[0].ParameterB, 3));
                                curves[j].Domain = domain;
                                seamAdjusted[j] = true;
                            }
                        }
                    }
                    if (adjustSeam)
                    {
                        var intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(
                            curves[i], curves[j],
                            Tolerance, Tolerance);
                        if (intersections.Count > 0)
                        {
                            var domain = new Interval(curves[i].Domain);
                            var seamChanged = curves[i].ChangeClosedCurveSeam(System.Math.Round(intersections[0].ParameterA, 3));
                            curves[i].Domain = domain;
                            seamAdjusted[i] = true;
                            adjustSeam = false;
                        }
                    }

                    // Intersections are computed again here, after any seam move, so the
                    // parameters match the current seams.
                    var crossings = Rhino.Geometry.Intersect.Intersection.CurveCurve(
                        curves[i], curves[j],
                        Tolerance, Tolerance);
                    if (crossings.Count > 0)
                    {
                        foreach (Rhino.Geometry.Intersect.IntersectionEvent crossing in crossings)
                        {
                            // Parameters are rounded to three decimals so that near-equal hits
                            // from different pairs collapse into one split; for example, 0.12341
                            // and 0.12349 both become 0.123. Hits within Tolerance of a domain end
                            // are skipped, because the curve already ends there.
                            var parameterA = System.Math.Round(crossing.ParameterA, 3);
                            var parameterB = System.Math.Round(crossing.ParameterB, 3);
                            if (!splitParameters[i].Contains(parameterA))
                            {
                                if (System.Math.Abs(crossing.ParameterA-curves[i].Domain.Min) > Tolerance &&
                                    System.Math.Abs(crossing.ParameterA - curves[i].Domain.Max) > Tolerance)
                                {
                                    var added = splitParameters[i].Add(parameterA);
                                }
                            }
                            if (!splitParameters[j].Contains(parameterB))
                            {
                                if (System.Math.Abs(crossing.ParameterB - curves[j].Domain.Min) > Tolerance &&
                                    System.Math.Abs(crossing.ParameterB - curves[j].Domain.Max) > Tolerance)
                                {
                                    var added = splitParameters[j].Add(parameterB);
                                }
                            }
                        }
                    }
                }
            }

            var result = new List<Curve>();
            for (int i = 0; i < splitParameters.Count; i++)
            {
                var curve = curves[i];
                if (splitParameters[i].Count == 0)
                {
                    result.Add(curve);
                    continue;
                }

                var parameters = System.Linq.Enumerable.ToList(splitParameters[i]);
                // A single split parameter lying at either end of the domain would cut nothing, so
                // the curve is kept whole.
                if(parameters.Count == 1)
                {
                    if (parameters[0] - curve.Domain.Min < Tolerance ||
                        curve.Domain.Max - parameters[0] < Tolerance)
                    {
                        result.Add(curve);
                        continue;
                    }
                }

                parameters.Sort();
                double start = curve.Domain.Min;
                foreach (var parameter in parameters)
                {
                    // A piece is kept only if it is longer than 0.1, and start moves forward only
                    // then, so a short piece merges into the next one. For example, with splits at
                    // 1.0, 1.05 and 3.0 on a unit-speed curve over [0,5], the result is [0,1],
                    // [1,3] and [3,5].
                    if (curve.Trim(start, parameter).GetLength() > 0.1)
                    {
                        result.Add(curve.Trim(start, parameter));
                        start = parameter;
                    }
                }
                // The remainder after the last split is added unless the last kept split already
                // sits at the domain end.
                if (System.Math.Abs(start - curve.Domain.Max) > Tolerance)
                {
                    result.Add(curve.Trim(start, curve.Domain.Max));
                }
            }
            curves = result;
        }
        
        void BuildEndPointMap()
        {
            // Endpoints are keyed through MeshWelder.Point3dComparer, and each piece adds two
            // entries, one for its start and one for its end. A closed piece whose start and end
            // map to the same key puts both entries into one list.
            curveEndsByPoint = new Dictionary<Point3d, System.Collections.Generic.List<System.Tuple<int, CurveEnd>>>(new MeshWelder.Point3dComparer());
            for (int i = 0; i < curves.Count; i++)
            {
                if(!curveEndsByPoint.ContainsKey(curves[i].PointAtStart))
                {
                    curveEndsByPoint.Add(curves[i].PointAtStart, 
                        new List<System.Tuple<int, CurveEnd>>());
                }
                curveEndsByPoint[curves[i].PointAtStart].Add(new System.Tuple<int, CurveEnd>(i, CurveEnd.Start));

                if (!curveEndsByPoint.ContainsKey(curves[i].PointAtEnd))
                {
                    curveEndsByPoint.Add(curves[i].PointAtEnd, 
                        new List<System.Tuple<int, CurveEnd>>());
                }
                curveEndsByPoint[curves[i].PointAtEnd].Add(new System.Tuple<int, CurveEnd>(i, CurveEnd.End));
            }
        }

        /// <summary>
        /// One MultiplePipeCurves is made per final piece, in the same order as curves.
        /// </summary>
        void ClassifyCurves()
        {
            pipeCurves = new List<MultiplePipeCurves>();

            foreach (var curve in curves)
            {
                pipeCurves.Add(MultiplePipeCurves.Default(curve));
            }

            foreach (var pipeCurve in pipeCurves)
            {
                bool startFree = true;
                bool endFree = true;

                // An end counts as free only when its point's list holds just this one entry. Any
                // other end at that point, including the same piece's own other end, makes it
                // intersected, so a lone closed piece comes out as BothIntersected.
                if (curveEndsByPoint[pipeCurve.InCurve.PointAtStart].Count > 1)
                {
                    startFree = false;
                }
                if (curveEndsByPoint[pipeCurve.InCurve.PointAtEnd].Count > 1)
                {
                    endFree = false;
                }
                if (startFree && endFree)
                {
                    pipeCurve.CurveType = MultiplePipeCurves.Type.BothFree;
                }
                else if (startFree)
                {
                    pipeCurve.CurveType = MultiplePipeCurves.Type.StartFree;
                }
                else if (endFree)
                {
                    pipeCurve.CurveType = MultiplePipeCurves.Type.EndFree;
                }
                else
                {
                    pipeCurve.CurveType = MultiplePipeCurves.Type.BothIntersected;
                }
            }
        }
    }
}
