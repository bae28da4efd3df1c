/*
 * Defines the result objects that clay operations pass around and a cut operation that turns a
 * clay into a closed slab. The cut operation joins the clay with a copy of itself and flips the
 * original's faces. It bridges each boundary edge with a four-vertex loop and builds the joined
 * shape from those loops. Execute then moves the copy's vertices along the original's normals by
 * the offset that ExecuteWith stored. ExecuteWith must run before Execute, and later calls reuse
 * the same cut clay, only moving its vertices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;

using Rhino.Geometry;
using Triangulation;
using Vertex = ClayKernel.Geometry.Vertex;

namespace ClayMeshing
{
    /// <summary>
    /// Common result type. Clays holds the output clays and the base carries the error state.
    /// </summary>
    internal class ClayResult : ResultBase
    {
        public Clay[] Clays;

        internal ClayResult()
        {
        }

        /// <summary>
        /// Shares the other result's Clays array rather than copying its elements.
        /// </summary>
        internal ClayResult(ClayResult other)
            : base(other)
        {
            Clays = other.Clays;
        }
    }
    internal class IndexGroups : ClayResult
    {
        internal List<int> SecondaryIndices, PrimaryIndices;

        internal IndexGroups()
        {
            PrimaryIndices = new List<int>();
            SecondaryIndices = new List<int>();
        }

        internal IndexGroups(IndexGroups other) : base(other)
        {
            // Copies the index lists, so changes to the new result do not reach the source.
            PrimaryIndices = new List<int>(other.PrimaryIndices);
            SecondaryIndices = new List<int>(other.SecondaryIndices);
        }
    }
    internal class PlaneCollection : ClayResult
    {
        internal List<Plane> Planes;

        internal PlaneCollection()
        {
            Planes = new List<Plane>();
        }
        /// <summary>
        /// Only the base state is copied; Planes always starts empty.
        /// </summary>
        internal PlaneCollection(ClayResult other)
            : base(other)
        {
            Planes = new List<Plane>();
        }
    }
    internal class TaggedResult : ClayResult
    {
        internal SelectionState Context;

        internal TaggedResult(ClayResult other, SelectionState context) : base(other)
        {
            Context = context;
        }
    }
    internal class SelectionResult : ClayResult
    {
        internal List<int> Indices;

        internal SelectionResult()
        {

        }
        /// <summary>
        /// Indices is left unassigned here and in the parameterless constructor, so callers must
        /// set it.
        /// </summary>
        internal SelectionResult(ClayResult other) : base(other)
        {

        }
    }
    internal class GroupResult : ClayResult
    {
        internal List<CurveRingData> Groups;

        internal GroupResult()
        {

        }
        /// <summary>
        /// Groups is not copied from the other result and starts unassigned.
        /// </summary>
        internal GroupResult(GroupResult other)
            : base(other)
        {
            
        }
    }
    internal class IntersectionResult : ClayResult
    {
        private Boolean wasIntersected;

        internal IntersectionResult(Boolean intersected = true)
        {
            WasIntersected = intersected;
        }

        internal IntersectionResult(ClayResult other, Boolean intersected = true)
            : base(other)
        {
            WasIntersected = intersected;
        }

        public Boolean WasIntersected
        {
            get { return wasIntersected; }
            private set { wasIntersected = value; }
        }
    }
    internal class PairResult : ClayResult
    {
        internal Tuple<List<int>, List<int>> Pairs;
    }
    internal class TripleResult : ClayResult
    {
        internal Tuple<List<int>, List<int>, List<int>> Triples;
        internal TripleResult()
        {
            // All three lists start empty, so callers can add to them without null checks.
            Triples = new Tuple<List<int>, List<int>, List<int>>(new List<int>(),new List<int>(),new List<int>());
        }
    }
    internal class IntervalResult : ClayResult
    {
        internal Double Minimum, Maximum;

        internal IntervalResult()
        {

        }
        internal IntervalResult(ClayResult other)
            : base(other)
        {

        }
    }
    internal class NestedIndexResult : ClayResult
    {
        internal List<List<List<int>>> Layers;

        internal NestedIndexResult()
        {

        }

        internal NestedIndexResult(ClayResult other)
            : base(other)
        {

        }
    }
    internal class ClayCutOperation : ClayOperation
    {
        private Boolean smooth;
        private Clay cutClay;
        /// <summary>
        /// lastOffset is the offset last applied; tolerance is the smallest change in offset that
        /// Execute acts on.
        /// </summary>
        private Double offset, lastOffset, tolerance;
        /// <summary>
        /// Normals of Clays[0], kept across Execute calls and rebuilt only when empty or when the
        /// smooth setting changes.
        /// </summary>
        private Dictionary<Int32, Dictionary<Int32, Vector3d>> normalsCache;
        /// <summary>
        /// facingOutward records which way the cut clay's faces point, so a change in the offset's
        /// sign flips them once.
        /// </summary>
        private Boolean facingOutward = true, lastSmooth = true;

        internal ClayCutOperation(Clay clay, List<int> faceIndices)
            : base(clay, (List<int>)null)
        {
            // When faceIndices has as many entries as the clay has faces, no removal runs and the
            // whole clay is used.
            if (clay.Faces.Length != faceIndices.Count)
            {
                var removeResult =
                    ClayCutter.RemoveFaces(clay, faceIndices);
                if (removeResult.HasError)
                    Result = removeResult;
                // This runs even when removal failed, so Clays must still be filled on error.
                clay = removeResult.Clays[0];
            }

            Initialize(clay);
        }
        internal ClayCutOperation(Clay clay) : base(clay, (List<int>)null)
        {
            Initialize(clay);
        }

        internal override Boolean Execute()
        {
            var failed = Result.HasError;
            if (failed)
                return false;

            // For example, with lastOffset 2.0, offset 2.0005 and tolerance 0.001, delta is
            // 0.0005, so nothing is recomputed. Before ExecuteWith, tolerance is 0 and this check
            // never passes.
            var delta = Math.Abs(offset - lastOffset);
            if (delta < tolerance && lastSmooth == smooth)
                return true;

            lastOffset = offset;

            Int32 sign;
            Dictionary<Int32, Vector3d> offsets = null;

            // With offset -1 while facing outward, all faces flip and facingOutward becomes false;
            // a later positive offset flips them back.
            if (offset < 0 && facingOutward || offset > 0 && !facingOutward)
            {
                facingOutward = !facingOutward;
                var faces = new List<int>();
                for (var i = 0; i < cutClay.Faces.Length; i++) faces.Add(i);
                var flipResult = ClayCutter.FlipFaces(cutClay, faces);
                if (flipResult.HasError)
                {
                    Result = new ClayResult
                    {
                        ErrorMessage = StringTable.GetString(11794) + flipResult.ErrorMessage
                    };
                    return false;
                }
                cutClay = flipResult.Clays[0];
            }

            if (normalsCache == null || normalsCache.Count == 0 || lastSmooth != smooth)
            {
                normalsCache = smooth ? ClayCutter.ComputeAveragedNormals(Clays[0]) : ClayCutter.GetVertexFaceNormals(Clays[0]);
                lastSmooth = smooth;
            }
            sign = offset < 0 ? -1 : 1;
            // Offsets are computed from the magnitude only; the sign is applied per vertex below.
            offsets = ClayCutter.ComputeSmoothedOffsets(Clays[0], normalsCache,
                    Math.Abs(offset));
            // Vertex i of Clays[0] drives vertex i + offsets.Count of the cut clay, the copy's
            // half of the joined vertices. With 8 offsets, vertex 3 moves cut clay vertex 11.
            // Offsets are always measured from the unmoved original, so repeated calls do not
            // accumulate.
            for (var i = 0; i < offsets.Count; i++)
            {
                var location = Clays[0].Vertices[i].Location;
                var moved = new Point3f(location.X, location.Y,location.Z);
                // Point3f.Transform changes the point in place, so moved holds the translated
                // position.
                moved.Transform(Transform.Translation(sign * offsets[i]));
                cutClay.Vertices[i + offsets.Count].Location = moved;
            }
            // The same cut clay object is returned each time, with its vertices changed in place.
            Result = new ClayResult
            {
                Clays = new[] { cutClay }
            };
            return true;
        }
        internal override Boolean ExecuteWith(params Object[] args)
        {
            // Arguments must be offset, tolerance and smooth, in that order; each is unboxed by a
            // cast, so a value of another type throws.
            if (args.Length != 3)
            {
                Result = new ClayResult
                {
                    ErrorMessage = StringTable.GetString(11827)
                };
                return false;
            }
            offset = (Double)args[0];
            tolerance = (Double)args[1];
            smooth = (Boolean)args[2];
            Result.ErrorMessage = "";
            return true;
        }

        private void Initialize(Clay clay)
        {
            lastOffset = 0;
            // Clays[0] keeps the original clay as the fixed reference for normals and offsets.
            Clays[0] = clay;
            var copy = new Clay(clay);
            // Boundary edges are taken from the original before the join, so their indices refer
            // to the first clay's edges.
            var boundaryEdges = BitArrayHelpers.SelectWhere(clay, BitArrayHelpers.IsBoundaryEdge).Indices;
            clay.ComputeAllVertexNormals();
            var joinResult = ClayCutter.JoinClays(new[] { clay, copy }, false, false);
            if (joinResult.HasError)
                Result = joinResult;
            cutClay = joinResult.Clays[0];
            var loops = new List<List<List<int>>>();
            var edgeCount = clay.Edges.Length;
            foreach (var edgeIndex in boundaryEdges)
            {
                // Edge e of the original pairs with edge e + edgeCount of the copy. With 12 edges,
                // boundary edge 4 pairs with edge 16.
                var loop = new List<int>(new[] { cutClay.Edges[edgeIndex].J, cutClay.Edges[edgeIndex].I,
                    cutClay.Edges[edgeIndex + edgeCount].I, cutClay.Edges[edgeIndex + edgeCount].J });
                loops.Add(new List<List<int>>(new[] { loop }));
            }
            var faces = new List<int>();
            for (var i = 0; i < clay.Faces.Length; i++) faces.Add(i);
            // Only faces 0 to clay.Faces.Length - 1, the original's half of the joined clay, are
            // flipped.
            var flipResult = ClayCutter.FlipFaces(cutClay, faces);
            if (flipResult.HasError)
                Result = flipResult;
            cutClay = flipResult.Clays[0];
            var buildResult = ClayCutter.BuildFromLoops(cutClay, loops, UInt32.MaxValue);
            // An earlier removal, join or flip error is kept; otherwise the build result is stored.
            if (Result != null && Result.HasError)
                return;
            Result = buildResult;
            if (buildResult.HasError)
                return;
            // Later Execute calls work on the built shape, not on the plain joined clay.
            cutClay = Result.Clays[0];
        }
    }
}
