/*
 * Builds a lofted clay mesh by sweeping a cross-section along a curve while morphing it from a
 * start ring of points to an end ring. CurveLoftComponent.Execute expresses both rings in the
 * curve's perpendicular frames at its two ends, blends their local coordinates for each
 * intermediate frame, and stacks all rings into one flat vertex array. It then hands that array to
 * ClayMeshBuilder as a grid of ringSize points by _count + 1 rings. ExecuteWith can replace the
 * curve, count and point lists before Execute runs. CurveRingData, RingBuildBuffers and
 * CurveRingLayout only hold indices, and CurveRingLayout flattens a CurveRingData's nested lists
 * into single lists for one clay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Ctor;
using Rhino.Geometry;

namespace ClayMeshing
{
    /// <summary>
    /// Plain holder of the index lists that describe one ring structure; the constructor keeps the
    /// given list references rather than copying them.
    /// </summary>
    internal class CurveRingData
    {
        internal List<List<int>> Outlines;
        internal List<List<int>> Segments;
        internal List<List<int>> Fans;
        internal List<List<int>> Borders;
        internal List<int> VertexIndices;
        internal List<int> SideIndices;
        internal List<int> TopIndices;
        internal List<int> BottomIndices;
        internal bool IsClosed;
        public CurveRingData(List<List<int>> outlines, List<List<int>> segments, List<List<int>> fans, List<List<int>> borders, List<int> vertexIndices, List<int> sideIndices, List<int> topIndices, List<int> bottomIndices, bool isClosed)
        {
            Outlines = outlines;
            Segments = segments;
            Fans = fans;
            Borders = borders;
            VertexIndices = vertexIndices;
            TopIndices = topIndices;
            SideIndices = sideIndices;
            BottomIndices = bottomIndices;
            IsClosed = isClosed;
        }
    }

    /// <summary>
    /// Every collection starts empty, so the buffers can be appended to right away without null
    /// checks.
    /// </summary>
    internal class RingBuildBuffers
    {
        internal List<List<int>> VertexIndexLists;
        internal List<List<int>> TopIndexLists;
        internal List<List<int>> SideIndexLists;
        internal List<List<int>> BottomIndexLists;
        internal List<Dictionary<int, int>> VertexMaps;
        internal List<Dictionary<int, int>> ReverseVertexMaps;
        internal RingBuildBuffers()
        {
            VertexIndexLists = new List<List<int>>();
            TopIndexLists = new List<List<int>>();
            SideIndexLists = new List<List<int>>();
            BottomIndexLists = new List<List<int>>();
            VertexMaps = new List<Dictionary<int, int>>();
            ReverseVertexMaps = new List<Dictionary<int, int>>();
        }
    }

    internal class CurveRingLayout
    {
        internal List<int> OutlineIndices;
        internal List<int> SegmentIndices;
        internal List<int> BorderIndices;
        internal BitArray BoundaryFlags;
        internal CurveRingLayout(ClayKernel.Geometry.Clay clay, CurveRingData data)
        {
            OutlineIndices = new List<int>();
            foreach (var outline in data.Outlines)
            {
                OutlineIndices.AddRange(outline);
            }
            SegmentIndices = new List<int>();
            foreach (var segment in data.Segments)
            {
                SegmentIndices.AddRange(segment);
            }
            // Sized to the clay's vertex count, so every index used from Segments must be below
            // clay.Vertices.Length, or the BitArray indexer throws.
            BoundaryFlags = new BitArray(clay.Vertices.Length);
            // Only closed data marks boundaries: the first and last vertex of each segment are
            // flagged, so segment {4, 5, 6} sets bits 4 and 6. Each segment must be non-empty
            // here, and open data leaves every flag false.
            if (data.IsClosed)
            {
                foreach (var segment in data.Segments)
                {
                    BoundaryFlags[segment[0]] = true;
                    BoundaryFlags[segment.Last()] = true;
                }
            }
            BorderIndices = new List<int>();
            foreach (var border in data.Borders)
            {
                BorderIndices.AddRange(border);
            }
        }
    }

    /// <summary>
    /// _closed is fixed at construction, while the curve, count and both point lists can be swapped
    /// later by ExecuteWith.
    /// </summary>
    internal class CurveLoftComponent : ClayOperation
    {
        private readonly bool _closed;
        private Curve _curve;
        private int _count;
        private List<Point3d> _startPoints;
        private List<Point3d> _endPoints;

        internal CurveLoftComponent(List<Point3d> startPoints, List<Point3d> endPoints, bool closed, Curve curve, int count)
        {
            _closed = closed;
            _curve = curve;
            _count = count;
            _startPoints = startPoints;
            _endPoints = endPoints;
        }

        internal Curve InputCurve
        {
            get { return _curve; }
        }

        internal bool Closed
        {
            get { return _closed; }
        }

        /// <summary>
        /// Returns false when the curve yields no division frames or the mesh cannot be built; an
        /// ArgumentException thrown by GetEndFrames is not caught here and propagates to the
        /// caller.
        /// </summary>
        internal override bool Execute()
        {
            Plane startFrame, endFrame;
            GetEndFrames(out startFrame, out endFrame);
            var points = new List<Point3d>();
            var startLocal = new List<Point3d>();
            var endLocal = new List<Point3d>();
            // Start points go into the first ring in world space and are also stored as
            // plane-local coordinates so they can be blended with the end shape.
            foreach (var point in _startPoints)
            {
                Point3d local;
                startFrame.RemapToPlaneSpace(point, out local);
                startLocal.Add(local);
                points.Add(point);
            }
            // When _closed is false, every ring gets its first point repeated at the end, so each
            // ring has _startPoints.Count + 1 vertices, matching ringSize below.
            if (!_closed)
            {
                points.Add(points[0]);
            }
            var endRing = new List<Point3d>();
            // The blend loop reads endLocal by the start ring's index, so _endPoints must hold at
            // least as many points as _startPoints.
            foreach (var point in _endPoints)
            {
                Point3d local;
                endFrame.RemapToPlaneSpace(point, out local);
                endLocal.Add(local);
                endRing.Add(point);
            }
            if (!_closed)
            {
                endRing.Add(endRing[0]);
            }
            // Including the ends gives _count + 1 parameters, so the first and last frames sit
            // where the start and end rings already are, and only indices 1 through Length - 2
            // produce new rings.
            var parameters = _curve.DivideByCount(_count, true);
            var frames = _curve.GetPerpendicularFrames(parameters);
            if (frames == null)
            {
                return false;
            }
            // The angle between the first division frame's X axis and the start frame's X axis,
            // measured in the start frame, is applied as a rotation about each intermediate
            // frame's normal, so every ring shares the start frame's orientation.
            var xAxis = startFrame.XAxis;
            var angle = Vector3d.VectorAngle(frames[0].XAxis, xAxis, startFrame);
            for (var i = 1; i < frames.Length - 1; i++)
            {
                var ring = new List<Point3d>();
                frames[i].Transform(Transform.Rotation(angle, frames[i].Normal, frames[i].Origin));
                for (var j = 0; j < startLocal.Count; j++)
                {
                    // The blend fraction is i / (frames.Length - 1). With _count = 4 there are 5
                    // frames, so intermediate ring i = 1 gets 0.25 and i = 3 gets 0.75 of the way
                    // from the start shape to the end shape.
                    var x = startLocal[j].X + (endLocal[j].X - startLocal[j].X) * i / (frames.Length - 1d);
                    var y = startLocal[j].Y + (endLocal[j].Y - startLocal[j].Y) * i / (frames.Length - 1d);
                    ring.Add(frames[i].PointAt(x, y));
                }
                if (!_closed)
                {
                    ring.Add(ring[0]);
                }
                points.AddRange(ring);
            }
            points.AddRange(endRing);
            // Example: 8 start points with _closed false gives a ringSize of 9; with _count set to
            // 4 there are 5 rings, giving 45 vertices.
            var ringSize = _closed ? _startPoints.Count : _startPoints.Count + 1;
            var vertices = new Point3f[points.Count];
            for (var i = 0; i < points.Count; i++)
            {
                vertices[i] = PointExtensions.ToPoint3f(points[i]);
            }
            try
            {
                // The builder reads the vertex array as _count + 1 rows of ringSize points without
                // wrapping; a null Clay becomes a localized error result, and a
                // ClayCreatorException's message becomes the error instead.
                var builder = new ClayMeshBuilder(vertices, ringSize, _count + 1, ClayMeshBuilder.WrapMode.None, -1, -1);
                ClayResult result;
                if (builder.Clay != null)
                {
                    result = new ClayResult { Clays = new ClayKernel.Geometry.Clay[] { builder.Clay } };
                }
                else
                {
                    result = new ClayResult { ErrorMessage = StringTable.GetString(8664) };
                }
                Result = result;
                return !Result.HasError;
            }
            catch (ClayCreatorException exception)
            {
                Result = new ClayResult { ErrorMessage = exception.Message };
                return !Result.HasError;
            }
        }

        /// <summary>
        /// Returns the current list objects themselves, so changes made to them affect later
        /// Execute calls.
        /// </summary>
        internal Tuple<List<Point3d>, List<Point3d>> GetPointLists()
        {
            return new Tuple<List<Point3d>, List<Point3d>>(_startPoints, _endPoints);
        }

        /// <summary>
        /// Arguments are sorted by runtime type: a Curve replaces the curve, an int replaces the
        /// count, and point lists are taken in order, the first as the start ring and the last as
        /// the end ring. Arguments of any other type are ignored.
        /// </summary>
        internal override bool ExecuteWith(params object[] args)
        {
            var listCount = 0;
            try
            {
                foreach (var arg in args)
                {
                    if (arg is Curve)
                    {
                        _curve = (Curve) arg;
                    }
                    else if (arg is int)
                    {
                        _count = (int) arg;
                    }
                    else if (arg is List<Point3d>)
                    {
                        listCount++;
                        var list = (List<Point3d>) arg;
                        // Every list overwrites _endPoints, so after two lists the first is the
                        // start ring and the second is the end ring, while a single list sets both
                        // to the same object.
                        if (listCount == 1)
                        {
                            _startPoints = list;
                        }
                        _endPoints = list;
                    }
                }
            }
            catch (InvalidCastException)
            {
                return false;
            }
            // With no lists, the previous point lists are kept and the call succeeds. One list, or
            // three or more, fails, although the fields have already been overwritten by then.
            // Example: (curve, 6, a, b) succeeds with start ring a, end ring b and a count of 6.
            if (listCount > 0 && listCount != 2)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Takes perpendicular frames at the domain's minimum and maximum, and Execute maps the
        /// start and end point lists into these two planes. A null result throws an
        /// ArgumentException with a localized message.
        /// </summary>
        private void GetEndFrames(out Plane startFrame, out Plane endFrame)
        {
            startFrame = Plane.Unset;
            endFrame = Plane.Unset;
            var frames = _curve.GetPerpendicularFrames(new[] { _curve.Domain.Min, _curve.Domain.Max });
            if (frames == null)
            {
                throw new ArgumentException(StringTable.GetString(8733));
            }
            startFrame = frames[0];
            endFrame = frames[1];
        }
    }
}
