using System;
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using Rhino.Geometry;
using Rhino.Geometry.Collections;
namespace ClayMeshing {
    internal static partial class ClayCutter { private static double HalfPi = Math.PI*0.5; private static double FullAngle = Math.PI*2;
        internal static ClayResult BuildFromComponents (List<Point3d> points, List<List<int>> faces, List<HashSet<int>> adjacency) { if (points == null || points.Count == 0 || faces == null || faces.Count == 0 || adjacency == null || adjacency.Count == 0) { return new ClayResult { ErrorMessage = StringTable.GetString( 8784 )}; }
            // Every part is oriented separately. The first failure stops the whole build, and no
            // parts are returned.
            List<List<List<int>>> groups = GroupByComponent( faces, adjacency, points.Count ); List<Clay> clays = new List<Clay>(); foreach (List<List<int>> group in groups) { FaceListMeshBuilder builder = new FaceListMeshBuilder( points, group ); ClayResult oriented = OrientClay( builder.Clay, 0 ); if (oriented.HasError) { return oriented; }
                clays.Add( oriented.Clays[0] ); }
            return new ClayResult { Clays = clays.ToArray() }; }
        internal static ClayResult BuildFromPoints (List<Point3f> points, List<int> face) { if (points == null || points.Count == 0 || face == null || face.Count == 0) { return new ClayResult { ErrorMessage = StringTable.GetString( 8839 )}; }
            FaceListMeshBuilder builder = new FaceListMeshBuilder( points, new List<List<int>> { face });
            return new ClayResult { Clays = new[] { builder.Clay } }; }
        private static List<List<List<int>>> GroupByComponent (List<List<int>> faces, List<HashSet<int>> adjacency, int vertexCount) {
            // Labels begin at 1, and 0 means not yet visited, so the array must start zeroed. The
            // adjacency list must not be longer than vertexCount.
            int[] labels = new int[vertexCount]; LabelComponents( adjacency, ref labels );
            List<List<List<int>>> groups = new List<List<List<int>>>(); int groupCount = 0;
            // A face is assigned to a group by the label of its first vertex only, which assumes
            // every vertex of a face lies in one connected part. Groups are created in the order
            // in which their labels first appear among the faces.
            Dictionary<int, int> groupIndex = new Dictionary<int, int>(); foreach (List<int> face in faces) { int label = labels[face[0]]; if (!groupIndex.ContainsKey( label )) {
                    groups.Add( new List<List<int>>() ); groupIndex.Add( label, groupCount ); groupCount++; }
                groups[groupIndex[label]].Add( face ); }
            return groups; }
        private static void LabelComponents (List<HashSet<int>> adjacency, ref int[] labels) {
            // This uses an iterative depth-first flood fill with an explicit stack, so large parts
            // do not cause deep recursion. A vertex with no neighbours still gets its own label.
            Stack<int> stack = new Stack<int>(); int label = 1; int start = 0; while (start < adjacency.Count) { if (labels[start] == 0) { stack.Push( start ); labels[start] = label; while (stack.Count > 0) { int current = stack.Pop(); foreach (int neighbour in adjacency[current]) { if (labels[neighbour] == 0) { labels[neighbour] = label; stack.Push( neighbour ); } } } label++; }
                start++; } }
        #region //bridges
        /// <summary>
        /// Subdivide manually operates with a list of indices to subdivide the Clay object.
        /// </summary>
        /// <param name="clay">the Clay object to subdivide</param>
        /// <param name="vertexIndices">indices of vertices from the original Clay object. The faces created will be allied in the same order as indices are passed</param>
        internal static ClayResult MergeChainedLoops ( Clay clay, List<int> vertexIndices) { if (vertexIndices == null || vertexIndices.Count <= 1) { return new ClayResult { ErrorMessage = StringTable.GetString( 8892 ) }; }
            // Only the case of exactly two groups with one entry each goes to JoinTwoPaths. Every
            // other grouping is joined loop by loop.
            List<List<int>> groups = RegionTopology.FindConnectedFaceGroups( clay, vertexIndices ); if (groups.Count == 2)
                if (groups[0].Count == 1)
                    if (groups[1].Count == 1) { return JoinTwoPaths(clay, groups); }
            return JoinPathsIntoLoop( clay, groups ); }
        /// <param name="clay">the Clay object loaded with the data 
        /// </param>
        /// <param name="faceLoops">the face loops to subdivide. Entry [a] is a list of List containing indices of Vertices from the original Clay object that will compose the face. Entry [b] is a list of loops of edges to add</param>
        internal static IndexGroups BuildFromLoops ( Clay clay, List<List<List<int>>> faceLoops, uint faceIndex = UInt32.MaxValue) { if (faceLoops.Count == 0) { return new IndexGroups { ErrorMessage = StringTable.GetString( 9028 ) }; }
            // A closing vertex that repeats the first one is removed. Without this, the modulo
            // step would create a zero-length edge from the last vertex back to the same first
            // vertex.
            foreach (List<List<int>> loopGroup in faceLoops) foreach (List<int> loop in loopGroup) if (loop[loop.Count - 1] == loop[0]) {
                        loop.RemoveAt( loop.Count - 1 ); }
            IndexEdges(clay, faceLoops, out EdgeDirectory edgeDirectory, out List<Edge> newEdges);
            // Only the first loop of each group is tested, but every loop in the group is reversed
            // along with it, so the loops of one group keep the same winding as each other.
            foreach (List<List<int>> loopGroup in faceLoops) { if (IsLoopReversed( clay, loopGroup[0], faceIndex )) foreach (List<int> loop in loopGroup) loop.Reverse(); }
            return AssembleClay(clay, faceLoops, edgeDirectory, newEdges); }
        /// <param name="clay">the Clay object loaded with the data 
        /// </param>
        /// <param name="vertexGroups">a List if Lists with vertex indices. The face created will follow the same order as the Lists passed</param>
        internal static ClayResult MergeChainedLoops ( Clay clay, List<List<int>> vertexGroups) { List<List<List<int>>> faceLoops = new List<List<List<int>>>(); bool hasNGons = false; for (int index = 0; index < vertexGroups.Count; index++) { IndexGroupSet boundary = RegionTopology.ComputeBoundaryLoops( clay, vertexGroups[index]);
                // Each vertex group must produce exactly one outer boundary, since each group
                // becomes one face.
                if (boundary.HasError || boundary.OuterIndices.Count != 1) { return new ClayResult { ErrorMessage = StringTable.GetString( 9113 )}; }
                // A face with more than four corners is an n-gon.
                List<int> loop = boundary.OuterIndices[0]; faceLoops.Add(new List<List<int>> { loop }); if (loop.Count > 4) hasNGons = true; }
            IndexGroups result = BuildFromLoops( clay, faceLoops, UInt32.MaxValue );
            if (result.HasError) { return result; }
            // The built object replaces the argument, so the NGons type is set on the new object.
            clay = result.Clays[0];
            if (hasNGons) { clay.ClayType = ClayMeshType.NGons; }
            return new ClayResult { Clays = new[] { clay } }; }
        /// <summary>
        /// Used by the Subdivide method that adds new lines to faces to check if an edge of the loop runs in the same direction as in an existing face; if so the loop has to be flipped, to keep the orientation of the faces consistent
        /// </summary>
        /// <param name="clay">the Clay object from where the geometry will be extracted
        /// </param>
        /// <param name="loop">one loop of the face loops (the vertex indices for one face)</param>
        /// <param name="faceIndex">the index of the current face to append</param>
        private static bool IsLoopReversed ( Clay clay, List<int> loop, uint faceIndex) { for (int i = 0; i < loop.Count; i++) { int start = loop[i];
                // Only the first existing edge, in loop order, that the loop shares decides the
                // result. The same direction as an existing face means the loop must be flipped.
                // The opposite direction means it already agrees, and the search stops there.
                int end = loop[(i + 1)%loop.Count]; foreach (Face face in clay.Faces) if (face.Id != faceIndex) for (int corner = 0; corner < face.Vertices.Length; corner++) { int next = (corner + 1)%face.Vertices.Length;
                            int faceStart = face.Vertices[corner]; int faceEnd = face.Vertices[next];
                            if (start == faceStart && end == faceEnd) {
                                return true; }
                            // If no edge is shared with any face other than faceIndex, the loop is
                            // left as given.
                            if (start == faceEnd && end == faceStart) return false; } }
            return false; }
        /// <summary>
        /// creates the new Clay object that holds the updated geometry
        /// </summary>
        /// <param name="clay">the Clay object to update
        /// </param>
        /// <param name="faceLoops">the face loops to subdivide. Entry [a] is a list of List containing indices of Vertices from the original Clay object that will compose the face. Entry [b] is a list of loops of edges to add</param>
        /// <param name="edgeDirectory">the directory of edges from the previous mesh, used to retrieve the current index of an edge associated with a given face</param>
        /// <param name="newEdges">the new edges</param>
        private static IndexGroups AssembleClay ( Clay clay, List<List<List<int>>> faceLoops, EdgeDirectory edgeDirectory, List<Edge> newEdges) { int faceCount = 0; foreach (List<List<int>> loopGroup in faceLoops) { faceCount += loopGroup.Count; }
            Clay result = new Clay( clay, faceCount, newEdges.Count, 0 );
            List<int> newFaceIndices = new List<int>( faceCount ), newEdgeIndices = new List<int>( newEdges.Count );
            int faceIndex = clay.Faces.Length, edgeIndex = clay.Edges.Length;
            // Each new face takes the next index after the existing faces, and each new edge the
            // next index after the existing edges. New edges are numbered in the order they are
            // first met here, so the order of loops and corners decides which index an edge gets.
            for (int groupIndex = 0; groupIndex < faceLoops.Count; groupIndex++) { List<List<int>> loopGroup = faceLoops[groupIndex]; for (int loopIndex = 0; loopIndex < loopGroup.Count; loopIndex++) { List<int> loop = loopGroup[loopIndex]; List<int> edgeIndices = new List<int>(); for (int corner = 0; corner < loop.Count; corner++) { int startVertex = loop[corner]; int endVertex = loop[(corner + 1)%loop.Count];
                        Tuple<int, int> pair = Edge.SortIndices( startVertex, endVertex ); EdgeDirectory.EdgeKey key = new EdgeDirectory.EdgeKey( pair.Item1, pair.Item2 );
                        // IndexEdges has already stored every edge of every loop, so this lookup
                        // cannot miss. A value of -1 means the edge was not in the source mesh; it
                        // gets the next free index, and its directory entry is then updated so
                        // that a later loop sharing the edge reuses that index.
                        Edge edge; int existingIndex = edgeDirectory.Directory[key], targetIndex = existingIndex >= 0 ? existingIndex : edgeIndex;
                        if (existingIndex >= 0) { edge = new Edge( ref result.Edges[existingIndex] ); }
                        else { edge = new Edge( key.GetFirst(), key.GetSecond() );
                            result.Vertices[startVertex].AddEdge( edgeIndex );
                            result.Vertices[endVertex].AddEdge( edgeIndex );
                            edgeDirectory.Directory[key] = edgeIndex;
                            newEdgeIndices.Add( edgeIndex ); edgeIndex++; }
                        edge.AddFace( faceIndex ); result.Edges[targetIndex] = edge; edgeIndices.Add( targetIndex ); }
                    Face face = new Face( loop.ToArray(), edgeIndices.ToArray(), -1 ); result.Faces[faceIndex] = face;
                    // A triangle turns a Polylines object into a RhinoMesh, and any face with more
                    // than four corners marks the result as NGons. A later quad or triangle never
                    // lowers an NGons type.
                    if (face.Vertices.Length == 3 && result.ClayType == ClayMeshType.Polylines) { result.ClayType = ClayMeshType.RhinoMesh; }
                    else if (face.Vertices.Length > 4) result.ClayType = ClayMeshType.NGons; newFaceIndices.Add( faceIndex ); faceIndex++; } }
            return new IndexGroups { Clays = new[] { result }, SecondaryIndices = newEdgeIndices, PrimaryIndices = newFaceIndices }; }
        /// <summary>
        /// This runs before the orientation check and before AssembleClay. It fills the directory
        /// with every edge key, using -1 for edges not yet in the mesh, and collects those edges so
        /// the result can be sized before any face is added.
        /// </summary>
        private static void IndexEdges ( Clay clay, List<List<List<int>>> faceLoops, out EdgeDirectory edgeDirectory, out List<Edge> newEdges) { edgeDirectory = new EdgeDirectory( clay ); newEdges = new List<Edge>();
            for (int groupIndex = 0; groupIndex < faceLoops.Count; groupIndex++) { List<List<int>> loopGroup = faceLoops[groupIndex]; for (int loopIndex = 0; loopIndex < loopGroup.Count; loopIndex++) { List<int> loop = loopGroup[loopIndex]; for (int corner = 0; corner < loop.Count; corner++) { int startVertex = loop[corner], endVertex = loop[(corner + 1)%loop.Count]; Tuple<int, int> pair = Edge.SortIndices( startVertex, endVertex );
                        EdgeDirectory.EdgeKey key = new EdgeDirectory.EdgeKey( pair.Item1, pair.Item2 ); if (!edgeDirectory.Directory.ContainsKey( key )) { edgeDirectory.Directory.Add( key, -1 ); newEdges.Add( new Edge( key.GetFirst(), key.GetSecond() ) ); } } } }
        }
        private static ClayResult JoinPathsIntoLoop ( Clay clay, List<List<int>> groups) { List<List<List<int>>> faceLoops = new List<List<List<int>>>(); foreach (List<int> group in groups) { IndexPair2 ordered = RegionTopology.OrderLoopEdges( clay, group ); if (ordered.HasError) { return new ClayResult { ErrorMessage = StringTable.GetString( 9184 ) }; } faceLoops.Add(new List<List<int>> { ordered.StartIndices }); }
            return BuildFromLoops( clay, faceLoops, UInt32.MaxValue ); }
        private static ClayResult JoinTwoPaths ( Clay clay, List<List<int>> groups) { IndexPair2 first = RegionTopology.OrderLoopEdges( clay, groups[0] ), second = RegionTopology.OrderLoopEdges( clay, groups[1] );
            if (first.HasError || second.HasError) { return new ClayResult { ErrorMessage = StringTable.GetString( 9184 ) }; }
            // The midpoint of each path's two endpoints sets the axis direction, and that axis
            // runs through the first point of the first path. Whichever end of the second path
            // lies nearer this axis decides how the second path is appended.
            List<int> firstPath = first.StartIndices, secondPath = second.StartIndices; Point3d firstMiddle = (new Point3d( clay.Vertices[firstPath[0]].Location ) + new Point3d( clay.Vertices[firstPath[firstPath.Count - 1]].Location )) / 2, secondMiddle = (new Point3d( clay.Vertices[secondPath[0]].Location ) + new Point3d( clay.Vertices[secondPath[secondPath.Count - 1]].Location )) / 2;
            Vector3d direction = firstMiddle - secondMiddle; Line axis = new Line( (Point3d) clay.Vertices[firstPath[0]].Location, direction );
            double startDistance = axis.DistanceTo( (Point3d) clay.Vertices[secondPath[0]].Location, false ), endDistance = axis.DistanceTo( (Point3d) clay.Vertices[secondPath[secondPath.Count - 1]].Location, false ); List<int> joined = new List<int>();
            List<List<List<int>>> faceLoops;
            // When the start of the second path is nearer the axis, the second path is appended in
            // reverse. Otherwise it is appended in its given order. In both cases the joined loop
            // keeps the first path's order.
            if (startDistance < endDistance) { joined.AddRange( firstPath ); for (int p = secondPath.Count - 1; p >= 0; p--) joined.Add( secondPath[p] ); }
            else { joined.AddRange( firstPath );
                joined.AddRange( secondPath ); }
            faceLoops = new List<List<List<int>>> { new List<List<int>> { joined } }; return BuildFromLoops( clay, faceLoops, UInt32.MaxValue ); }
        #endregion
        #region //preview
        /// <summary>
        /// processes the input mesh. If the mesh does not have normals, it computes them.
        /// </summary>
        /// <param name="mesh">base mesh to process</param>
        /// <param name="mode">selects whether the vertices are pulled to the geometry or projected along the normals</param>
        internal static ClayResult ProjectMeshToGeometry ( Mesh mesh, int thickness, Toggle mode, IEnumerable<GeometryBase> targets, bool scale, bool maintainAspectRatio) { if (mesh == null) { return new ClayResult { ErrorMessage = StringTable.GetString( 9318 ) }; }
            MeshVertexList vertexList = mesh.Vertices; Point3d[] points = vertexList.Select( vertex => new Point3d( vertex ) ).ToArray();
            if (mode == Toggle.Vertices) { if (!PullPointsToGeometry( points, thickness, targets, scale, maintainAspectRatio)) { return new ClayResult { ErrorMessage = StringTable.GetString( 9365 ) }; } }
            else { if (!mesh.Normals.Any()) { mesh.Normals.ComputeNormals(); }
                Vector3f[] normals = mesh.Normals.ToArray();
                if (!ProjectPointsAlongNormals( points, normals, targets, scale, maintainAspectRatio)) { return new ClayResult { ErrorMessage = StringTable.GetString( 9456 ) }; }

            }
            // The moved points are written into a duplicate, so the input mesh's vertices stay
            // unchanged. The points are narrowed back to single precision here.
            Mesh projected = mesh.DuplicateMesh();
            for (int i = 0; i < points.Length; i++) { projected.Vertices[i] = new Point3f( (float) points[i].X, (float) points[i].Y, (float) points[i].Z ); }
            return new ClayResult { Clays = new[] { new Clay( projected ) } }; }

        #endregion
    }
}
