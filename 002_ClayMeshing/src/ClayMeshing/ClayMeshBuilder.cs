/*
 * Turns a row-major grid of uCount by vCount points into indexed vertex, edge and face arrays and
 * hands them to a Clay object. BuildPatch drives the sequence. It sizes storage for the grid plus
 * any caps and walks every grid cell through AddGridFace. It then adds optional start and end
 * caps, either one n-gon face or rows of faces stepping in to the centroid, copies the arrays into
 * a new Clay, sets its mesh type and marks row edges as boundaries. AddVertex, AddEdge and AddFace
 * share the count fields and the three index dictionaries, so an equal element is stored once and
 * reused across cells and caps.
 */
using ClayKernel;
using ClayKernel.Ctor;
using ClayKernel.Geometry;
using Rhino;
using Rhino.Geometry;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ClayMeshing
{
    /// <summary>
    /// base class that covers the common operations over all forms of clay operations
    /// </summary>
    internal class ClayMeshBuilder
    {
        /// <summary>
        /// Chooses which row FlagBoundaryEdges marks: Start marks the end-row edges when an end cap
        /// is set, End marks the start-row edges when a start cap is set, Both does either, and
        /// None skips the step.
        /// </summary>
        internal enum WrapMode
        {
            Start = 0,
            End = 1,
            Both = 2,
            None = 3
        }

        #region Clay Data

        /// <summary>
        /// Cap values: Unset adds nothing, Cap closes the row with one n-gon face, and a positive
        /// value k adds k rows of faces that step in to the row's centroid.
        /// </summary>
        internal const int
            Cap = 0,
            Unset = -1;

        /// <summary>
        /// Working arrays filled in insertion order; vertices and faces are sized up front by
        /// AllocateStorage and never grow, while edges grows when full, so only the first
        /// vertexCount, edgeCount and faceCount entries are valid.
        /// </summary>
        internal Face[] faces;
        internal Vertex[] vertices;
        internal Edge[] edges;
        /// <summary>
        /// Maps each stored element to its array index so that adding an equal element returns the
        /// existing index instead of a second copy; equality comes from the Vertex, Edge and Face
        /// types.
        /// </summary>
        protected Dictionary<Vertex, int> vertexIndices;
        protected Dictionary<Edge, int> edgeIndices;
        protected Dictionary<Face, int> faceIndices;

        /// <summary>
        /// Number of used slots in each array, which is also the next index to assign.
        /// </summary>
        protected int
            vertexCount,
            edgeCount,
            faceCount,
            spareCount;

        private Clay clay;

        internal Clay Clay
        {
            get { return clay; }
            set { clay = value; }
        }


        #endregion

        #region Clay Methods

        /// <summary>
        /// basic clay kernel constructor that sets up the mesh topology
        /// </summary>
        internal ClayMeshBuilder
            (Point3f[] points,
            int uCount, 
            int vCount,
            WrapMode wrapMode = WrapMode.None,
            int endCap = Unset,
            int startCap = Unset)
            : this()
        {
            #region Sanity Checks

            // Invalid input returns early without building anything, so Clay stays null.
            if (uCount < 2 || vCount < 2)
            {
                return;
            }
            if (points == null || !points.Any())
            {
                return;
            }
            // Points are read row-major with u varying fastest, so there must be exactly one point
            // per grid node, e.g. 12 for a 4 by 3 grid.
            if (points.Length != uCount * vCount)
            {
                return;
            }
            // Each cap accepts only Unset (-1), Cap (0) or a positive ring count.
            if (endCap < -1 || startCap < -1)
            {
                return;
            }

            #endregion

            BuildPatch(points, uCount, vCount, wrapMode, endCap, startCap);
        }

        internal ClayMeshBuilder()
        {
            // The dictionaries must exist before any Add call, which is why the grid constructor
            // chains to this one.
            vertexIndices = new Dictionary<Vertex, int>();
            edgeIndices = new Dictionary<Edge, int>();
            faceIndices = new Dictionary<Face, int>();
        }

        internal Dictionary<Vertex, int> VertexIndexMap { get { return vertexIndices; } }

        internal virtual void BuildPatch
            (Point3f[] points, 
            int uCount, 
            int vCount,
            WrapMode wrapMode,
            int endCap,
            int startCap)
        {
            // Element counts for a plain grid: uCount 4 and vCount 3 give 3*2 = 6 faces, 12
            // vertices and 3*3 + 4*2 = 17 edges.
            var fc = (uCount - 1) * (vCount - 1);
            var vc = (uCount * vCount);
            var ec = (uCount - 1) * (vCount) + uCount * (vCount - 1);

            int endVertices = 0;
            int endEdges = 0;
            int endFaces = 0;
            int startVertices = 0, startEdges = 0, startFaces = 0;
            // Extra room for cap rings is needed only when a cap is requested; a flat cap adds one
            // face but reuses the grid row's vertices.
            if (startCap > -1 || endCap > -1)
            {
                ComputeRingOffsets(uCount, startCap, endCap, 
                    out endVertices, out endEdges, out endFaces, out startVertices, out startEdges, out startFaces);
            }

            // Vertices and faces cannot grow later, so these totals must cover every grid cell and
            // cap face added before InitializeClay.
            AllocateStorage(vc + endVertices + startVertices, ec + startEdges + endEdges, fc + endFaces + startFaces);

            int[] endRowVertices, startRowEdges, startRowVertices, endRowEdges;

            // Adds every grid cell; the returned row arrays hold the first and last rows' edges
            // for boundary marking.
            var mt = DetectMeshType(points, uCount, 
                vCount, out endRowVertices, out endRowEdges, 
                out startRowVertices, out startRowEdges);

            ClayMeshType capType = ClayMeshType.AllQuads;
            if (startCap > -1 || endCap > -1)
            {
                // Adds the cap faces into the same storage after the grid, so the cap's outer row
                // reuses the grid's row vertices through the vertex map.
                capType = ResolveMeshType(uCount, vCount, points, startCap, endCap);
            }

            // Copies only now, so everything the grid and caps added is included.
            InitializeClay();

            // NGons outranks RhinoMesh, which outranks AllQuads: any n-gon cap makes the whole
            // clay NGons, any triangle makes it RhinoMesh.
            if (mt == ClayMeshType.NGons || capType == ClayMeshType.NGons)
            {
                Clay.ClayType = ClayMeshType.NGons;
            }
            else
            if (mt == ClayMeshType.RhinoMesh || capType == ClayMeshType.RhinoMesh)
            {
                Clay.ClayType = ClayMeshType.RhinoMesh;
            }
            else
            {
                Clay.ClayType = ClayMeshType.AllQuads;
            }

            if (wrapMode != WrapMode.None)
            {
                // Must run after InitializeClay because MarkEdges writes to Clay.Edges.
                FlagBoundaryEdges(endRowEdges, startRowEdges, wrapMode, endCap, startCap);
            }
        }

        /// <summary>
        /// basic mesh toplogy setup
        /// </summary>
        internal ClayMeshType DetectMeshType(
            Point3f[] points,
            int uCount,
            int vCount,
            out int[] endRowVertices,
            out int[] endRowEdges,
            out int[] startRowVertices,
            out int[] startRowEdges)
        {
            // One slot per column of faces, uCount - 1 entries.
            endRowVertices = new int[uCount - 1];
            startRowVertices = new int[uCount - 1];
            startRowEdges = new int[uCount - 1];
            endRowEdges = new int[uCount - 1];

            var mt = ClayMeshType.AllQuads;

            for (uint row = 0;
                        row < vCount - 1;
                        row++)
            {
                for (uint column = 0;
                            column < uCount - 1;
                            column++)
                {
                    // A return of 3 means the cell collapsed to a triangle; one triangle marks the
                    // result RhinoMesh, while the loop still adds the remaining cells. This method
                    // never reports NGons.
                    if (AddGridFace(uCount, vCount, column, row,
                        points, ref endRowVertices, ref startRowVertices, ref endRowEdges, ref startRowEdges) == 3)
                    {
                        mt = ClayMeshType.RhinoMesh;
                    }
                }
            }

            return mt;
        }

        /// <summary>
        /// final clay construct setup
        /// </summary>
        /// <remarks>
        /// assign local mesh topology to clay structure
        /// </remarks>
        internal void InitializeClay()
        {
            // The Clay is given the exact counts, not the working capacities, so unused trailing
            // slots are dropped.
            Clay = new Clay(faceCount, vertexCount, edgeCount);

            Array.Copy(vertices, Clay.Vertices, vertexCount);
            Array.Copy(edges, Clay.Edges, edgeCount);
            Array.Copy(faces, Clay.Faces, faceCount);
        }

        internal void AllocateStorage(int vertexCapacity, int edgeCapacity, int faceCapacity)
        {
            vertices = new Vertex[vertexCapacity];
            edges = new Edge[edgeCapacity];
            faces = new Face[faceCapacity];
        }

        internal void FlagBoundaryEdges(int[] endRowEdges, int[] startRowEdges,
            WrapMode wrapMode, int endCap, int startCap)
        {
            // Start pairs with the end row and End with the start row; a row is marked only when
            // its own cap is set.
            if (endCap != Unset && wrapMode == WrapMode.Start ||
                endCap != Unset && wrapMode == WrapMode.Both)
            {
                MarkEdges(endRowEdges);
            }
            if (startCap != Unset && wrapMode == WrapMode.End ||
                startCap != Unset && wrapMode == WrapMode.Both)
            {
                MarkEdges(startRowEdges);
            }
        }

        protected void LinkVertexEdge(int vertexIndex, int edgeIndex)
        {
            var v = vertices[vertexIndex];
            // Scans the vertex's current edges so each edge is linked once, even though
            // neighbouring cells link the same shared edge again.
            for (int i = 0; i < v.CurrentEdges; i++)
            {
                if (v.Edges[i] == edgeIndex)
                {
                    // already there, so leave
                    return;
                }
            }
            vertices[vertexIndex].AddEdge(edgeIndex);
        }

        private int AddGridFace(int uCount, int vCount, uint column, uint row, 
            Point3f[] points, ref int[] endRowVertices, ref int[] startRowVertices, ref int[] endRowEdges, ref int[] startRowEdges)
        {
            // Corners go round the cell: (column,row), (column+1,row), (column+1,row+1),
            // (column,row+1); for uCount 4, row 1, column 2 this gives indices 6, 7, 11, 10.
            long index0 = uCount * row + column;
            long index1 = index0 + 1;
            long index2 = index1 + uCount;
            long index3 = index0 + uCount;

            var faceVertices = new int[4];
            // AddVertex returns the existing index for an equal vertex, so coincident points, such
            // as a row pinched to one point, can give repeated corner indices.
            faceVertices[0] = AddVertex(new Vertex(points[index0]));
            faceVertices[1] = AddVertex(new Vertex(points[index1]));
            faceVertices[2] = AddVertex(new Vertex(points[index2]));
            faceVertices[3] = AddVertex(new Vertex(points[index3]));

            int[] faceEdges;
            // With exactly three distinct corners the cell is rebuilt as a triangle from them;
            // with two or fewer it stays a quad and fails the check below.
            bool isTriangle = CollapseToTriangle(ref faceVertices);
            if (isTriangle)
            {
                if (!HasDistinctVertices(faceVertices, 3))
                {
                    throw new ClayCreatorException(StringTable.GetString(11880));
                }

                faceEdges = new int[3];
                // Edges join consecutive corners and close back to the first, and an edge shared
                // with a neighbouring cell is reused when AddEdge finds an equal Edge.
                faceEdges[0] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[0], faceVertices[1])));
                faceEdges[1] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[1], faceVertices[2])));
                faceEdges[2] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[2], faceVertices[0])));
            }
            else
            {
                // A quad with any repeated corner, meaning fewer than three distinct, is rejected
                // as degenerate.
                if (!HasDistinctVertices(faceVertices, 4))
                {
                    throw new ClayCreatorException(StringTable.GetString(11880));
                }

                faceEdges = new int[4];
                faceEdges[0] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[0], faceVertices[1])));
                faceEdges[1] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[1], faceVertices[2])));
                faceEdges[2] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[2], faceVertices[3])));
                faceEdges[3] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[3], faceVertices[0])));
            }

            var face = new Face(faceVertices, faceEdges, Unset);
            var di = AddFace(face);

            // Each corner is linked to its two incident edges: the first corner to the first and
            // last edge, every other corner to the edges before and after it.
            LinkVertexEdge(faceVertices[0], faceEdges[0]);
            if (isTriangle)
            {
                LinkVertexEdge(faceVertices[0], faceEdges[2]);
            }
            else
            {
                LinkVertexEdge(faceVertices[0], faceEdges[3]);

            }

            LinkVertexEdge(faceVertices[1], faceEdges[0]);
            LinkVertexEdge(faceVertices[1], faceEdges[1]);
            LinkVertexEdge(faceVertices[2], faceEdges[1]);
            LinkVertexEdge(faceVertices[2], faceEdges[2]);
            if (!isTriangle)
            {
                LinkVertexEdge(faceVertices[3], faceEdges[2]);
                LinkVertexEdge(faceVertices[3], faceEdges[3]);
            }

            // Every edge of the cell records this face's index.
            edges[faceEdges[0]].AddFace(di);
            edges[faceEdges[1]].AddFace(di);
            edges[faceEdges[2]].AddFace(di);
            if (!isTriangle)
            {
                edges[faceEdges[3]].AddFace(di);
            }

            // Start-row slots are filled in reverse column order: for uCount 4, columns 0, 1, 2
            // land in slots 2, 1, 0; edge slots sit one lower and wrap, so their edges land in
            // slots 1, 0, 2.
            if (row == 0)
            {
                long slot = uCount - 2 - column;
                startRowVertices[slot] = faceVertices[0];
                long edgeSlot = slot - 1;
                if (edgeSlot < 0)
                {
                    edgeSlot = startRowEdges.Length - 1;
                }
                startRowEdges[edgeSlot] = faceEdges[0];
            }

            // The last row of cells records, in forward column order, its far corner and the edge
            // in position 2 (for a triangle, the one closing back to the first corner); with
            // vCount 2 this row is also the start row.
            if ((long)row == vCount - 2)
            {
                long slot = column;
                if (!isTriangle)
                {
                    endRowVertices[slot] = faceVertices[3];
                }
                else
                {
                    endRowVertices[slot] = faceVertices[2];
                }
                endRowEdges[slot] = faceEdges[2];
            }

            if (!isTriangle)
            {
                return 4;
            }
            return 3;
        }

        private bool HasDistinctVertices(int[] indices, int count)
        {
            // Returns false at the first repeated index among the first count entries.
            var seen = new HashSet<int>();
            for (int i = 0; i < count; i++)
            {
                var index = indices[i];
                if (seen.Contains(index))
                {
                    return false;
                }
                seen.Add(index);
            }

            return true;
        }

        private void MarkEdges(int[] indices)
        {
            foreach (var edgeIndex in indices)
            {
                // Marks Clay's copy of the edges, not the working edges array.
                Clay.Edges[edgeIndex].MarkBoundary();
            }
        }

        /// <summary>
        /// copies the ring, then creates rings of points that move towards its centroid
        /// in equal steps, ending with a ring collapsed onto the centroid
        /// </summary>
        internal static Point3f[] InterpolateRing(int count, int ringCount, Point3f[] ring)
        {
            // The result is ringCount rows of count points, row-major like the grid, so it can go
            // back through DetectMeshType as a count by ringCount patch.
            int total = count * ringCount;

            var result = new Point3f[total];

            var centroid = new Point3f(ring[0].X, ring[0].Y, ring[0].Z);

            int pointCount = ring.Length;
            // A closed ring repeats its first point at the end; dropping that point keeps it from
            // being counted twice in the centroid. The tolerance comes from the active Rhino
            // document.
            if (ring[0].DistanceTo(ring[ring.Length - 1]) < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
            {
                pointCount = ring.Length - 1;
            }

            // ring[0] is already in the sum, so the loop starts at 1.
            for (int j = 1; j < pointCount; j++)
            {
                centroid.X = centroid.X + ring[j].X;
                centroid.Y += ring[j].Y;
                centroid.Z = centroid.Z + ring[j].Z;
            }
            centroid.X = centroid.X / pointCount;
            centroid.Y = centroid.Y / pointCount;
            centroid.Z = centroid.Z / pointCount;

            for (int i = 0; i < count; i++)
            {
                result[i] = new Point3f(ring[i].X, ring[i].Y, ring[i].Z);
            }

            // Each inner row moves every point toward the centroid by step/(ringCount - 1) of its
            // distance: with ringCount 3 and a point 6 units out, row 1 sits 3 units out and row 2
            // is the centroid.
            for (int step = 1; step < ringCount - 1; step++)
            {
                for (int i = 0; i < count; i++)
                {
                    var distance = centroid.DistanceTo(ring[i]);
                    distance = distance / (ringCount - 1);

                    var point = new Point3f(ring[i].X, ring[i].Y, ring[i].Z);
                    var direction = new Vector3d(centroid - point);
                    direction.Unitize();
                    point.Transform(Transform.Translation(direction * distance * step));
                    result[step * count + i] = point;
                }
            }

            // The last row is all centroid; with ringCount 1 this overwrites the copied ring.
            for (int i = total - count; i < total; i++)
            {
                result[i] = new Point3f(centroid.X, centroid.Y, centroid.Z);
            }
            return result;
        }

        internal static void ComputeRingOffsets(int uCount, int startCap, int endCap,
            out int endVertexCount, out int endEdgeCount, out int endFaceCount, out int startVertexCount, out int startEdgeCount, out int startFaceCount)
        {
            /*
             * corners:             
             * -1   == don't have them
             * 0    == cap
             * else == partial circle
             */

            bool endIsFlat = endCap == Unset || endCap == Cap;
            bool startIsFlat = startCap == Unset || startCap == Cap;

            // For k rings over uCount points: k*(uCount-1) faces, (k-1)*uCount + k*uCount edges,
            // and (k-1)*uCount + 1 vertices, the inner rows plus the centroid. For uCount 5 and k
            // 2 that is 8 faces, 15 edges and 6 vertices. A flat cap adds one face and nothing
            // else.
            int endFaces = endCap == Unset ? 0 : endCap == Cap ? 1 : endCap * (uCount - 1);
            int startFaces = startCap == Unset ? 0 : startCap == Cap ? 1 : startCap * (uCount - 1);

            int endEdges = endIsFlat ? 0 : (endCap - 1) * uCount + endCap * uCount;
            int startEdges = startIsFlat ? 0 : (startCap - 1) * uCount + startCap * uCount;

            int endVertices = endIsFlat ? 0 : (endCap - 1) * uCount + 1;
            int startVertices = startIsFlat ? 0 : (startCap - 1) * uCount + 1;

            endVertexCount = endVertices;
            endEdgeCount = endEdges;
            endFaceCount = endFaces;
            startVertexCount = startVertices;
            startEdgeCount = startEdges;
            startFaceCount = startFaces;
        }

        internal static bool AllPointsEqual(Point3f[] points)
        {
            // Compares every pair; an empty or one-point array counts as all equal.
            for (int i = 0; i < points.Length; i++)
            {
                for (int j = 0; j < points.Length; j++)
                {
                    if (points[i] != points[j])
                    {
                        return false;
                    }
                }

            }
            return true;
        }

        /// <summary>
        /// Check if does not have all quad faces.
        /// </summary>
        internal ClayMeshType ResolveMeshType(
            int uCount, int vCount,
            Point3f[] points, int startCap, int endCap)
        {
            // With two or fewer columns no cap faces are added and the caps do not affect the
            // type.
            if (uCount <= 2)
            {
                return ClayMeshType.AllQuads;
            }

            Point3f[] ringPoints;
            
            var startType = ClayMeshType.AllQuads;
            var endType = ClayMeshType.AllQuads;

            if (startCap > Unset)
            {
                var startRow = new Point3f[uCount];
                Array.Copy(points, startRow, uCount);
                // The start row is reversed, so its cap runs in the opposite direction to the end
                // cap.
                startRow = startRow.Reverse().ToArray();

                // A start row collapsed to one point gets no start cap, and the end row is still
                // looked at.
                if (AllPointsEqual(startRow))
                {
                    startType = ClayMeshType.AllQuads;
                }
                else if (startCap == Cap)
                {
                    AddNGonFace(startRow);
                    startType = ClayMeshType.NGons;
                }
                else
                {
                    // Builds startCap + 1 rows: the row itself, startCap - 1 inner rows and the
                    // centroid row, with faces going straight into this builder's storage. The
                    // centroid row is a single point, so where coincident vertices merge, its
                    // cells collapse to triangles and the type becomes RhinoMesh.
                    ringPoints = InterpolateRing(uCount, startCap + 1, startRow);
                    startType = DetectMeshTypeFromPoints(ringPoints, uCount, startCap + 1);
                }
            }

            if (endCap > Unset)
            {
                var endRow = new Point3f[uCount];
                // Copies the last grid row, which starts at index uCount*(vCount-1).
                Array.Copy(points, uCount * vCount - uCount, endRow, 0, uCount);
                if (AllPointsEqual(endRow))
                {
                    endType = ClayMeshType.AllQuads;
                }
                else if (endCap == Cap)
                {
                    AddNGonFace(endRow);
                    endType = ClayMeshType.NGons;
                }
                else
                {
                    ringPoints = InterpolateRing(uCount, endCap + 1, endRow);
                    endType = DetectMeshTypeFromPoints(ringPoints, uCount, endCap + 1);
                }
            }

            if (startType == ClayMeshType.NGons || endType == ClayMeshType.NGons)
            {
                return ClayMeshType.NGons;
            }
            else if (startType == ClayMeshType.RhinoMesh || endType == ClayMeshType.RhinoMesh)
            {
                return ClayMeshType.RhinoMesh;
            }
            else
            {
                return ClayMeshType.AllQuads;
            }
        }

        internal virtual void AddNGonFace(Point3f[] points)
        {
            // A ring whose last point exactly equals its first is treated as closed and the repeat
            // dropped, so the face gets one vertex per corner.
            int count = points[0] == points[points.Length - 1] ? points.Length - 1 : points.Length;
            int[] faceVertices = new int[count];
            int[] faceEdges = new int[count];

            for (int i = 0; i < count; i++)
            {
                faceVertices[i] = AddVertex(new Vertex(points[i]));
            }

            for (int i = 0; i < count; i++)
            {
                // The last corner wraps to the first: four corners give edges 0-1, 1-2, 2-3 and
                // 3-0.
                faceEdges[i] = AddEdge(new Edge(Edge.OrderedPair(faceVertices[i], faceVertices[(i + 1) % count])));
            }

            var face = new Face(faceVertices, faceEdges, Unset);

            int faceIndex = AddFace(face);

            for (int i = 0; i < count; i++)
            {
                edges[faceEdges[i]].AddFace(faceIndex);
            }
        }

        internal ClayMeshType DetectMeshTypeFromPoints(
            Point3f[] points,
            int uCount,
            int vCount)
        {
            int[] endRowVertices, endRowEdges, startRowVertices, startRowEdges;
            return DetectMeshType(points, uCount, vCount, out endRowVertices, out endRowEdges, out startRowVertices, out startRowEdges);

        }

        private bool CollapseToTriangle(ref int[] indices)
        {
            // Distinct keeps one copy of each index, so exactly three left means one corner was
            // repeated.
            var distinct = indices;
            distinct = distinct.Distinct().ToArray();
            if (distinct.Length == 3)
            {
                indices = distinct;
                return true;
            }
            return false;
        }

        internal int AddFace(Face face)
        {
            // An equal face already stored returns its index and nothing is added; faces has no
            // growth step, so AllocateStorage's face total is a hard limit.
            if (faceIndices.ContainsKey(face))
            {
                return faceIndices[face];
            }

            faces[faceCount] = face;

            faceIndices.Add(face, faceCount);


            //new face
            faceCount++;
            return faceCount - 1;
        }

        internal int AddEdge(Edge edge)
        {
            // edge already exists
            if (edgeIndices.ContainsKey(edge))
            {
                return edgeIndices[edge];
            }


            #region Collection Resizer

            // we don't know how many edges there will be so keep adding space to the edge collection 
            if (edges.Length == edgeCount)
            {
                // Grows by one slot at a time, copying the whole array each time.
                Edge[] previous = edges;
                edges = new Edge[edgeCount + 1];
                Array.Copy(previous, edges, previous.Length);
            }
            edges[edgeCount] = edge;

            #endregion

            edgeIndices.Add(edge, edgeCount);

            //new edge
            edgeCount++;
            return edgeCount - 1;

        }

        internal int AddVertex(Vertex vertex)
        {
            // vertex already exists
            if (vertexIndices.ContainsKey(vertex))
            {
                return vertexIndices[vertex];
            }

            // vertices has no growth step; its capacity comes from AllocateStorage.
            vertices[vertexCount] = vertex;
            vertexIndices.Add(vertex, vertexCount);

            //new vert
            vertexCount++;
            return vertexCount - 1;
        }
        #endregion
    }
}
