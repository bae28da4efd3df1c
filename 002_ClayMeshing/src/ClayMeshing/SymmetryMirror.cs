/*
 * Makes a clay mesh symmetric by mirroring it across one or more axis planes and welding the
 * copies along the plane seams. MirrorVertices finds the edges and vertices that lie on a plane.
 * MakeSymmetric first snaps the recorded seam vertices of each axis onto that axis plane. It then
 * builds mirrored copies and merges them through MergeSymmetricClays, which writes the merged seam
 * edge and vertex lists back into the caller's SymmetryInfoV2. Two nested context classes carry
 * the state that the ForEach callbacks share while copies are built and merged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;

using Rhino;
using Rhino.Geometry;

namespace ClayMeshing {

    internal static class SymmetryMirror {

        /// <summary>
        /// Returns, in Pairs, the edges whose two endpoints both lie within tolerance of the plane
        /// (Item1) and every vertex found on the plane (Item2). When no edge list is given, only
        /// boundary edges are tested.
        /// </summary>
        internal static PairResult MirrorVertices(Clay clay, Plane plane, double tolerance, List<int> edgeIndices = null) {
            if (edgeIndices == null) {
                edgeIndices = BitArrayHelpers.SelectWhere(clay, new System.Func<Clay, int, bool>(BitArrayHelpers.IsBoundaryEdge)).Indices;
            }
            List<int> edgesOnPlane = new List<int>();
            BitArray onPlane = new BitArray(clay.Vertices.Length);
            // visited caches each vertex's plane test, so a vertex shared by several edges is
            // measured once; onPlane holds the cached answer.
            BitArray visited = new BitArray(clay.Vertices.Length);
            using (List<int>.Enumerator enumerator = edgeIndices.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    int edgeIndex = enumerator.Current;
                    bool startOnPlane = IsOnPlane(visited, onPlane, clay.Edges[edgeIndex].I, clay, plane, tolerance);
                    bool endOnPlane = IsOnPlane(visited, onPlane, clay.Edges[edgeIndex].J, clay, plane, tolerance);
                    // The non-short-circuit & is used on results already computed above, so both
                    // endpoints get classified; a vertex lying on the plane still reaches the
                    // vertex list even when its neighbour on the edge does not.
                    if (startOnPlane & endOnPlane) {
                        edgesOnPlane.Add(edgeIndex);
                    }
                }
            }
            return new PairResult() {
                Pairs = new Tuple<List<int>, List<int>>(edgesOnPlane, BitArrayHelpers.ToIndexList(onPlane))
            };
        }

        /// <summary>
        /// Tests a vertex the first time it is seen and returns the cached result afterwards. It
        /// remaps the location into the plane's own coordinates, where Z is the offset along the
        /// plane normal; for example, Z = 0.0004 with tolerance 0.001 counts as on the plane.
        /// </summary>
        private static bool IsOnPlane(BitArray visited, BitArray onPlane, int vertexIndex, Clay clay, Plane plane, double tolerance) {
            Point3d planePoint;
            if (!visited[vertexIndex]) {
                visited[vertexIndex] = true;
                Point3f location = clay.Vertices[vertexIndex].Location;
                if (plane.RemapToPlaneSpace(location, out planePoint)) {
                    if (System.Math.Abs(planePoint.Z) <= tolerance) {
                        onPlane[vertexIndex] = true;
                    }
                } else {
                    // A failed remap leaves the vertex marked off the plane. Because it is already
                    // flagged visited, it is never retried.
                    onPlane[vertexIndex] = false;
                }
            }
            return onPlane[vertexIndex];
        }

        /// <summary>
        /// Moves each listed vertex onto the plane and returns true only if every vertex was
        /// already strictly closer than tolerance before it moved. An empty list returns true.
        /// </summary>
        internal static bool ProjectVerticesToPlane(Clay clay, Plane plane, List<int> vertexIndices, double tolerance) {
            Transform projection = Transform.PlanarProjection(plane);
            bool allWithinTolerance = true;
            using (List<int>.Enumerator enumerator = vertexIndices.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    int vertexIndex = enumerator.Current;
                    // The distance is measured before the projection, so the result reports how
                    // far the input was from the plane, not the projected position.
                    allWithinTolerance &= System.Math.Abs(plane.DistanceTo(clay.Vertices[vertexIndex].Location)) < tolerance;
                    clay.Vertices[vertexIndex].Location.Transform(projection);
                }
            }
            return allWithinTolerance;
        }

        /// <summary>
        /// Works on a copy, so the input clay is left unchanged. The returned clay is null when
        /// merging fails. The symmetry is passed by ref because a successful merge replaces its
        /// seam boundary lists.
        /// </summary>
        internal static Clay MakeSymmetric(Clay clay, ref SymmetryInfoV2 symmetry) {
            Clay result = new Clay(clay);
            try {
                // The axes are snapped one after another on the same copy. A vertex recorded for
                // two axes ends on the line where both planes meet.
                if (symmetry.SymmetryEdgeVertices.ContainsKey(SymmetryAxis.X)) {
                    ProjectVerticesToPlane(result, symmetry.GetAxisPlane(SymmetryAxis.X), symmetry.SymmetryEdgeVertices[SymmetryAxis.X], symmetry.Threshold);
                }
                if (symmetry.SymmetryEdgeVertices.ContainsKey(SymmetryAxis.Y)) {
                    ProjectVerticesToPlane(result, symmetry.GetAxisPlane(SymmetryAxis.Y), symmetry.SymmetryEdgeVertices[SymmetryAxis.Y], symmetry.Threshold);
                }
                if (symmetry.SymmetryEdgeVertices.ContainsKey(SymmetryAxis.Z)) {
                    ProjectVerticesToPlane(result, symmetry.GetAxisPlane(SymmetryAxis.Z), symmetry.SymmetryEdgeVertices[SymmetryAxis.Z], symmetry.Threshold);
                }
            } catch (System.ArgumentException) {
            }
            if (symmetry.HasSymmetry) {
                result = MergeCopies(CreateMirroredCopies(ref result, ref symmetry), ref symmetry);
            }
            return result;
        }

        /// <summary>
        /// Welds the clays into one mesh. clays[0] is the base, and its indices are kept unchanged
        /// in the result. Each later clay is appended with fresh indices, except seam vertices and
        /// seam edges, which reuse an existing element at the same location. Returns the merged
        /// clay, plus every seam edge (Item1) and seam vertex (Item2) in merged indices, or an
        /// ErrorMessage.
        /// </summary>
        internal static PairResult MergeSymmetricClays(Clay[] clays, SymmetryInfoV2 symmetry) {
            MirrorContext context = new MirrorContext();
            context.Clays = clays;
            int edgeCapacity = SymmetrySelector.CountUniqueSymmetricElements(context.Clays[0].Edges.Length, symmetry.Axis, symmetry.SymmetryEdgeEdges);
            int vertexCapacity = SymmetrySelector.CountUniqueSymmetricElements(context.Clays[0].Vertices.Length, symmetry.Axis, symmetry.SymmetryEdgeVertices);
            int faceCapacity = SymmetrySelector.ScaleBySymmetryFactor(context.Clays[0].Faces.Length, symmetry);
            context.VertexLookup = new Dictionary<int, Dictionary<Point3f, int>>();
            // The visited bit arrays are sized to the final merged counts rather than the base
            // counts, because seam elements created for later copies are flagged at their new
            // indices.
            context.VisitedVertices = new BitArray(vertexCapacity, false);
            context.VisitedEdges = new BitArray(edgeCapacity, false);
            context.Comparer = new MeshWelder.Point3fComparer();
            // Every seam vertex of the base gets its own lookup table from location to merged
            // index, seeded with its own location and index. The tables use the welder's point
            // comparer.
            using (Dictionary<SymmetryAxis, List<int>>.Enumerator enumerator = symmetry.SymmetryEdgeVertices.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    var entry = enumerator.Current;
                    List<int> vertexIndices = entry.Value;
                    // The delegate is created once and cached on the context, so each axis list
                    // reuses it.
                    System.Action<int> registerVertex = context.CachedVertexAction;
                    if (registerVertex == null) {
                        System.Action<int> action;
                        context.CachedVertexAction = action = new System.Action<int>(context.RegisterVertex);
                        registerVertex = action;
                    }
                    vertexIndices.ForEach(registerVertex);
                }
            }
            using (Dictionary<SymmetryAxis, List<int>>.Enumerator enumerator = symmetry.SymmetryEdgeEdges.GetEnumerator()) {
                while (enumerator.MoveNext()) {
                    var entry = enumerator.Current;
                    List<int> edgeIndices = entry.Value;
                    System.Action<int> markEdge = context.CachedEdgeAction;
                    if (markEdge == null) {
                        System.Action<int> action;
                        context.CachedEdgeAction = action = new System.Action<int>(context.MarkEdge);
                        markEdge = action;
                    }
                    edgeIndices.ForEach(markEdge);
                }
            }
            // nextVertex, nextEdge and nextFace are the next free merged indices; they start just
            // past the base clay's elements.
            int nextVertex = context.Clays[0].Vertices.Length;
            int nextEdge = context.Clays[0].Edges.Length;
            int nextFace = context.Clays[0].Faces.Length;
            EdgeDirectory directory = new EdgeDirectory(context.Clays[0]);
            int vertexCount = context.Clays[0].Vertices.Length;
            int edgeCount = context.Clays[0].Edges.Length;
            int faceCount = context.Clays[0].Faces.Length;
            // The merged clay starts as the base clay with room for the extra faces, edges and
            // vertices given by the capacities.
            Clay merged = new Clay(context.Clays[0], faceCapacity - faceCount, edgeCapacity - edgeCount, vertexCapacity - vertexCount);
            context.NewEdges = new HashSet<int>();
            context.NewVertices = new HashSet<int>();
            // The base seam indices are seeded into the result sets first. The sets drop
            // duplicates, so an element listed under two axes appears once.
            System.Linq.Enumerable.ToList<List<int>>(symmetry.SymmetryEdgeEdges.Values).ForEach(context.CollectNewEdges);
            System.Linq.Enumerable.ToList<List<int>>(symmetry.SymmetryEdgeVertices.Values).ForEach(context.CollectNewVertices);
            for (int copyIndex = 1; copyIndex < context.Clays.Length; copyIndex++) {
                Clay copy = context.Clays[copyIndex];
                // vertexMap and edgeMap translate the current copy's indices into merged indices.
                int[] vertexMap = new int[vertexCount];
                for (int vertexIndex = 0; vertexIndex < vertexCount; vertexIndex++) {
                    // A seam vertex of a copy reuses any merged vertex already registered at an
                    // equal location. Otherwise it gets a new index and is recorded as a new seam
                    // vertex. Example: a base of 10 vertices, 2 of them on a matching seam, merged
                    // with one mirror copy gives 10 + 8 = 18 vertices.
                    if (context.VisitedVertices[vertexIndex]) {
                        if (context.VertexLookup[vertexIndex].ContainsKey(copy.Vertices[vertexIndex].Location)) {
                            vertexMap[vertexIndex] = context.VertexLookup[vertexIndex][copy.Vertices[vertexIndex].Location];
                            continue;
                        }
                        context.VertexLookup[vertexIndex].Add(copy.Vertices[vertexIndex].Location, nextVertex);
                        context.NewVertices.Add(nextVertex);
                        context.VisitedVertices[nextVertex] = true;
                    }
                    merged.Vertices[nextVertex] = new Vertex(copy.Vertices[vertexIndex].Location);
                    vertexMap[vertexIndex] = nextVertex++;
                }
                int[] edgeMap = new int[edgeCount];
                for (int edgeIndex = 0; edgeIndex < edgeCount; edgeIndex++) {
                    int startIndex = copy.Edges[edgeIndex].I;
                    int endIndex = copy.Edges[edgeIndex].J;
                    int start = vertexMap[startIndex];
                    int end = vertexMap[endIndex];
                    if (context.VisitedEdges[edgeIndex]) {
                        // A seam edge's endpoints are looked up again by location, and the edge is
                        // reused when the directory already holds an edge between the two merged
                        // vertices. Otherwise it becomes a new seam edge.
                        if (context.VertexLookup[startIndex].ContainsKey(copy.Vertices[startIndex].Location)) {
                            start = context.VertexLookup[startIndex][copy.Vertices[startIndex].Location];
                        }
                        if (context.VertexLookup[endIndex].ContainsKey(copy.Vertices[endIndex].Location)) {
                            end = context.VertexLookup[endIndex][copy.Vertices[endIndex].Location];
                        }
                        if (directory.ContainsEdge(start, end, out int existingEdge)) {
                            edgeMap[edgeIndex] = existingEdge;
                            continue;
                        }
                        context.NewEdges.Add(nextEdge);
                        context.VisitedEdges[nextEdge] = true;
                    }
                    EdgeDirectory.EdgeKey key = new EdgeDirectory.EdgeKey(start, end);
                    merged.Edges[nextEdge] = new Edge(key.Key);
                    // Valence and crease level are taken from the base clay's edge with the same
                    // index, not from the copy.
                    merged.Edges[nextEdge].SetValanceAndCrease(context.Clays[0].Edges[edgeIndex].Valance, context.Clays[0].Edges[edgeIndex].CreaseLevel);
                    merged.Vertices[start].AddEdge(nextEdge);
                    merged.Vertices[end].AddEdge(nextEdge);
                    // An edge key that is already taken aborts the whole merge with an error; the
                    // partly built clay is discarded.
                    if (directory.Directory.ContainsKey(key)) {
                        return new PairResult() {
                            ErrorMessage = StringTable.GetString(5195)
                        };
                    }
                    directory.Directory.Add(key, nextEdge);
                    edgeMap[edgeIndex] = nextEdge++;
                }
                // Faces are never shared: each face of each copy is added with its edges and
                // vertices remapped, and each of its edges records the new face index.
                for (int faceIndex = 0; faceIndex < faceCount; faceIndex++) {
                    Face face = copy.Faces[faceIndex];
                    int[] faceVertices = new int[face.Vertices.Length];
                    int[] faceEdges = new int[face.CurrentEdges];
                    for (int e = 0; e < face.CurrentEdges; e++) {
                        faceEdges[e] = edgeMap[face.Edges[e]];
                        merged.Edges[faceEdges[e]].AddFace(nextFace);
                    }
                    for (int v = 0; v < face.Vertices.Length; v++) {
                        faceVertices[v] = vertexMap[face.Vertices[v]];
                    }
                    merged.Faces[nextFace++] = new Face(faceVertices, faceEdges, -1);
                }
            }
            return new PairResult() {
                Clays = new Clay[] {
                    merged
                },
                Pairs = new Tuple<List<int>, List<int>>(System.Linq.Enumerable.ToList<int>(context.NewEdges), System.Linq.Enumerable.ToList<int>(context.NewVertices))
            };
        }

        /// <summary>
        /// Returns a list whose first entry is the clay itself, not a copy, followed by one
        /// transformed copy for each corner index that GetOtherCornerIndices returns for the
        /// symmetry axis.
        /// </summary>
        private static List<Clay> CreateMirroredCopies(ref Clay clay, ref SymmetryInfoV2 symmetry) {
            CopyContext context = new CopyContext();
            context.Copies = new List<Clay>(8);
            context.Transforms = symmetry.GetMirrorTransforms(true);
            List<int> cornerIndices = SymmetryInfoV2.GetOtherCornerIndices(symmetry.Axis);
            context.Copies.Add(clay);
            cornerIndices.ForEach(context.AddTransformedCopy);
            return context.Copies;
        }

        /// <summary>
        /// On success, the merged seam vertex and edge lists are stored in the symmetry and the
        /// merged clay is returned. On error, it returns null and the symmetry is left as it was.
        /// </summary>
        private static Clay MergeCopies(List<Clay> copies, ref SymmetryInfoV2 symmetry) {
            PairResult result = MergeSymmetricClays(copies.ToArray(), symmetry);
            if (!result.HasError) {
                symmetry.VertexSymmetryBoundary = result.Pairs.Item2;
                symmetry.EdgeSymmetryBounds = result.Pairs.Item1;
                return result.Clays[0];
            }
            return null;
        }

        /// <summary>
        /// Holds the state shared between MergeSymmetricClays and the callbacks it passes to
        /// ForEach. Each Cached delegate is created on first use and reused afterwards.
        /// </summary>
        private sealed class MirrorContext {
            public MirrorContext() {
            }
            public BitArray VisitedVertices;
            public Dictionary<int, Dictionary<Point3f, int>> VertexLookup;
            public MeshWelder.Point3fComparer Comparer;
            public Clay[] Clays;
            public BitArray VisitedEdges;
            public HashSet<int> NewEdges;
            public HashSet<int> NewVertices;
            public System.Action<int> CachedVertexAction;
            public System.Action<int> CachedEdgeAction;
            public System.Action<int> CachedEdgeListAction;
            public System.Action<int> CachedVertexListAction;
            /// <summary>
            /// Flags a base seam vertex and, only the first time, seeds its lookup with its
            /// location in the base clay. This keeps repeated listings under several axes from
            /// adding the entry twice.
            /// </summary>
            internal void RegisterVertex(int index) {
                VisitedVertices[index] = true;
                if (!VertexLookup.ContainsKey(index)) {
                    VertexLookup.Add(index, new Dictionary<Point3f, int>(Comparer));
                    VertexLookup[index].Add(Clays[0].Vertices[index].Location, index);
                }
            }
            internal void MarkEdge(int index) {
                VisitedEdges[index] = true;
            }
            /// <summary>
            /// Adds the base seam edge indices of one axis list to NewEdges.
            /// </summary>
            internal void CollectNewEdges(List<int> indices) {
                indices.ForEach(CachedEdgeListAction ?? (CachedEdgeListAction = new System.Action<int>(AddNewEdge)));
            }
            internal void AddNewEdge(int edgeIndex) {
                NewEdges.Add(edgeIndex);
            }
            internal void CollectNewVertices(List<int> indices) {
                indices.ForEach(CachedVertexListAction ?? (CachedVertexListAction = new System.Action<int>(AddNewVertex)));
            }
            internal void AddNewVertex(int vertexIndex) {
                NewVertices.Add(vertexIndex);
            }
        }

        /// <summary>
        /// Holds the mirror transforms and the growing copy list used by AddTransformedCopy.
        /// </summary>
        private sealed class CopyContext {
            public CopyContext() {
            }
            public Transform[] Transforms;
            public List<Clay> Copies;
            /// <summary>
            /// Each copy is made from Copies[0], the untransformed clay, using the transform at the
            /// given corner index.
            /// </summary>
            internal void AddTransformedCopy(int index) {
                Transform transform = Transforms[index];
                Clay copy = new Clay(Copies[0]);
                copy.TransformVertices(transform);
                // A transform that reverses orientation flips the winding of faces, so such copies
                // have their faces refreshed.
                if (transform.SimilarityType == TransformSimilarityType.OrientationReversing) {
                    copy.RefreshFaces();
                }
                Copies.Add(copy);
            }
        }
    }

    /// <summary>
    /// Maps each symmetry axis to a list of element indices. The copy constructor copies the
    /// entries, but the copied lists are the same list objects as in the source.
    /// </summary>
    internal class AxisEdgeMap : Dictionary<SymmetryAxis, List<int>> {

        internal AxisEdgeMap() {
        }

        internal AxisEdgeMap(AxisEdgeMap other) :
                base(other) {
        }
    }
}
