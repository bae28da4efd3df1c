using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using System.Runtime.Serialization;
using ClayKernel.MathTools;
using Utils;
using ClayMeshing;

namespace ClayKernel.Geometry
{
    /// <summary>
    /// Mesh class used to generate the display mesh.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/ClayKernel")]
    public class Clay : IExtensibleDataObject
    {
        /* ************************************************* */
        /*   Fields, Properties, Constructors and Indexer    */
        /* ************************************************* */

        //operation id
        internal uint VisitStamp;

        //at this level an edge is given a crease bool.
        internal const double CreaseThreshold = 0.5;

        //scale equal 1/5
        private const double CreaseScale = 0.2;

        //IExtensibleDataObject
        private ExtensionDataObject _extensionData;

        /// <summary>
        /// Lets DataContract serialization keep data members it does not recognise, so they survive
        /// a read and write round trip.
        /// </summary>
        public ExtensionDataObject ExtensionData
        {
            get { return _extensionData; }
            set { _extensionData = value; }
        }

        /// <summary>The Korean text when the user interface is in Korean, else the English text.</summary>
        public static string T(string korean, string english)
        {
            // The culture is read on every call, so a change of UI language takes effect on the
            // next call.
            return System.Globalization.CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "ko" ? korean : english;
        }

        #region "DataMembers"

        //Type of mesh, either mesh type or brep type.
        [DataMember] internal ClayMeshType ClayType;

        #endregion

        /// <summary>
        /// Vertex and Face store positions in this array, so entries must not be reordered or
        /// removed; GrowEdges only appends slots.
        /// </summary>
        [DataMember]
        internal Edge[] _edges;

        internal Edge[] Edges
        {
            get { return _edges; }
            set { _edges = value; }
        }

        /// <summary>
        /// Edge face lists and ToRhinoMesh output maps refer to faces by their position in this
        /// array.
        /// </summary>
        [DataMember]
        internal Face[] _faces;

        internal Face[] Faces
        {
            get { return _faces; }
        }

        [DataMember]
        internal Vertex[] _vertices;

        internal Vertex[] Vertices
        {
            get { return _vertices; }
            set { _vertices = value; }
        }

        /* ************************************************* */
        /*           Public and Internal Methods             */
        /* ************************************************* */

        internal Clay(Mesh mesh)
        {
            // The mesh object is modified in place, and this happens before anything is counted,
            // so the counts and indices below describe the merged, quad-converted mesh.
            CleanAndNGonize(ref mesh);

            // If quad conversion left no triangles, the result is marked AllQuads; otherwise it is
            // RhinoMesh.
            ClayType = mesh.Faces.TriangleCount == 0 ? ClayMeshType.AllQuads : ClayMeshType.RhinoMesh;

            int numVertices = mesh.Vertices.Count;
            int numFaces = mesh.Faces.Count;
            int numEdges = mesh.TopologyEdges.Count;

            _vertices = new Vertex[numVertices];
            for (int i = 0; i < numVertices; i++)
            {
                _vertices[i] = new Vertex(mesh.Vertices[i]);
            }

            _faces = new Face[numFaces];
            for (int i = 0; i < numFaces; i++)
            {
                _faces[i] = new Face(mesh.Faces[i]);
            }

            _edges = new Edge[numEdges];
            for (int i = 0; i < numEdges; i++)
            {
                var edge = mesh.TopologyEdges.GetTopologyVertices(i);
                // A topology vertex can cover several mesh vertices; only the first mesh vertex
                // index of each one is used as the edge endpoint.
                int vertexI = mesh.TopologyVertices.MeshVertexIndices(edge.I)[0];
                int vertexJ = mesh.TopologyVertices.MeshVertexIndices(edge.J)[0];
                //make sure smaller vertex is I
                if (vertexI > vertexJ)
                {
                    vertexJ = mesh.TopologyVertices.MeshVertexIndices(edge.I)[0];
                    vertexI = mesh.TopologyVertices.MeshVertexIndices(edge.J)[0];
                }
                _edges[i] = new Edge(vertexI, vertexJ);
                // Each edge index is registered on both endpoints, which is what
                // CollectVertexEdges and CollectVertexFaces walk later.
                _vertices[vertexI].AddEdge(i); //add edge to vertex 
                _vertices[vertexJ].AddEdge(i); //add edge to vertex
            }

            //adj mesh map contains vertex indecies for a quad, and edges, I want a quad to be represented by edges...
            for (int i = 0; i < numFaces; i++)
            {
                //topology map has edges that the face is a part of, but does so in a creepy order. I want to see vertices as 
                //a part of each edge, so that the follow the correct order set by mesh.

                int[] edgeIndecies = mesh.TopologyEdges.GetEdgesForFace(i);
                // Rotates the topology edge list left by one: edges [a,b,c,d] become [b,c,d,a].
                int[] edgeRightOrder = new int[edgeIndecies.Length];

                for (int j = 0; j < edgeIndecies.Length; j++)
                {
                    int nextJ = (j + 1) % edgeIndecies.Length;
                    edgeRightOrder[j] = edgeIndecies[nextJ];
                }

                for (int j = 0; j < edgeRightOrder.Length; j++)
                {
                    _faces[i].AddEdge(edgeRightOrder[j]);
                    // An interior edge gets this call from both of its faces and ends with two
                    // faces; a boundary edge ends with one.
                    _edges[edgeRightOrder[j]].AddFace(i);
                }
            }
        }

        /// <summary>
        /// All three arrays start with null slots, and the caller must fill each slot before use.
        /// The type defaults to AllQuads.
        /// </summary>
        internal Clay(int nFaces, int nVertices, int nEdges)
        {
            _vertices = new Vertex[nVertices];
            _faces = new Face[nFaces];
            _edges = new Edge[nEdges];
            ClayType = ClayMeshType.AllQuads;
        }

        internal Clay(Point3f[] points)
        {
            // Five or more points give NGons, four give AllQuads and three give RhinoMesh. Fewer
            // than three throws before any array is allocated.
            if (points.Length >= 5)
            {
                ClayType = ClayMeshType.NGons;
            }
            else if (points.Length == 4)
            {
                ClayType = ClayMeshType.AllQuads;
            }
            else if (points.Length == 3)
            {
                ClayType = ClayMeshType.RhinoMesh;
            }
            else
            {
                throw new KernelException("The number of faces outside");
            }
            _vertices = new Vertex[points.Length];
            _faces = new Face[1];
            _edges = new Edge[points.Length];

            var face = new int[points.Length];
            var edges = new int[points.Length];

            for (int i = 0; i < points.Length; i++)
            {
                int nextI = (i + 1) % points.Length;
                _vertices[i] = new Vertex(points[i]);
                // Vertex i touches edge i (to the next point) and edge i-1; for vertex 0 that
                // second edge is the last one.
                _vertices[i].AddEdge(i);
                _vertices[i].AddEdge((i + points.Length - 1) % points.Length);
                face[i] = i;
                // Edge i joins point i to the next point, so the last edge closes the loop; for a
                // quad, edge 3 joins points 3 and 0.
                var edgeKey = new EdgeDirectory.EdgeKey(i, nextI);
                _edges[i] = new Edge(edgeKey);
                edges[i] = i;
                _edges[i].AddFace(0); //only 1 path, so face index always = 0.
            }
            // A parent of -1 means the face has no parent; ToRhinoMesh then groups the face under
            // its own index.
            _faces[0] = new Face(face, edges, -1);
        }

        /// <summary>
        /// Chains to the sized constructor, which sets AllQuads, so ClayType must be copied last to
        /// keep the source's type.
        /// </summary>
        internal Clay(Clay toCopy) : this(toCopy._faces.Length, toCopy._vertices.Length, toCopy._edges.Length)
        {
            for (int i = 0; i < _vertices.Length; i++)
            {
                _vertices[i] = new Vertex(toCopy._vertices[i]);
            }
            for (int i = 0; i < _faces.Length; i++)
            {
                _faces[i] = new Face(toCopy._faces[i]);
            }
            for (int i = 0; i < _edges.Length; i++)
            {
                // Each element is rebuilt through its own copy constructor, so the indices in the
                // copy keep the same meaning as in the source.
                _edges[i] = new Edge(ref toCopy._edges[i]);
            }
            ClayType = toCopy.ClayType;
        }

        //create a new mesh with extra face, vertex, and edges.
        internal Clay(Clay toCopy, int extraFaces, int extraEdges, int extraVertices) : this(toCopy.Faces.Length + extraFaces, toCopy._vertices.Length + extraVertices, 
            toCopy.Edges.Length + extraEdges)
        {
            // Copies fill the leading slots; the extra faces, edges and vertices stay null at the
            // end of each array until the caller assigns them.
            for (int i = 0; i < toCopy.Faces.Length; i++)
            {
                _faces[i] = new Face(toCopy._faces[i]);
            }
            for (int i = 0; i < toCopy._edges.Length; i++)
            {
                _edges[i] = new Edge(ref toCopy._edges[i]);
            }
            for (int i = 0; i < toCopy._vertices.Length; i++)
            {
                _vertices[i] = new Vertex(toCopy._vertices[i]);
            }
            ClayType = toCopy.ClayType;
        }


        #region "SmartAccess Block"

        /// <summary>
        /// Add extra slots to the end of edges.
        /// </summary>
        /// <param name="extraEdges">How much extra edges to include.</param>
        internal void GrowEdges(int extraEdges)
        {
            Edge[] tempEdges = new Edge[_edges.Length + extraEdges];
            // Existing edges keep their positions, so indices already held by vertices and faces
            // remain valid after the array is replaced.
            Array.Copy(_edges, tempEdges, _edges.Length);
            _edges = tempEdges;
        }

        #endregion

        /// <summary>
        /// With minimum set, every edge needs at least targetFaces adjacent faces; otherwise every
        /// edge needs exactly that many. The first edge that fails returns false, and an empty edge
        /// array returns true.
        /// </summary>
        internal bool CheckEdgeFaceCount(uint targetFaces, bool minimum)
        {
            foreach (var edge in _edges)
            {
                if (minimum)
                {
                    if (edge.FacesAdj < targetFaces)
                    {
                        return false;
                    }
                }
                else
                {
                    if (edge.FacesAdj != targetFaces)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        internal Vector3f ComputeTriangleNormal(Face face)
        {
            return ComputeTriangleNormal(face.Vertices);
        }

        internal Vector3f ComputeTriangleNormal(int[] triangle)
        {
            // Normal is (v1 - v0) x (v2 - v0); for example, (0,0,0), (1,0,0), (0,1,0) give (1,0,0)
            // x (0,1,0) = (0,0,1). Counter-clockwise order points the normal toward the viewer,
            // and only the first three indices are read.
            int i0 = triangle[0];
            int i1 = triangle[1];
            int i2 = triangle[2];

            var a = new Vector3f(Vertices[i1].Location.X - Vertices[i0].Location.X,
                Vertices[i1].Location.Y - Vertices[i0].Location.Y, Vertices[i1].Location.Z - Vertices[i0].Location.Z);
            var b = new Vector3f(Vertices[i2].Location.X - Vertices[i0].Location.X,
                Vertices[i2].Location.Y - Vertices[i0].Location.Y, Vertices[i2].Location.Z - Vertices[i0].Location.Z);
            var n = Vector3f.CrossProduct(a, b);
            n.Unitize();
            return n;
        }

        /// <summary>
        /// Newell's method sums over every edge. For the unit square (0,0,0), (1,0,0), (1,1,0),
        /// (0,1,0), only the edge from (1,1) to (0,1) contributes: Z gets (1-0)*(1+1) = 2, which
        /// unitizes to (0,0,1), matching the triangle rule for the same winding.
        /// </summary>
        internal Vector3f ComputePolygonNormal(Face face)
        {
            var normal = new Vector3f(0,0,0);
            for (int i = 0; i < face.Vertices.Length; i++)
            {
                Vertex vl = _vertices[face.Vertices[i]];
                Vertex vr = _vertices[face.Vertices[(i + 1) % face.Vertices.Length]];
                Point3f l = vl.Location;
                Point3f r = vr.Location;
                normal.X = normal.X + ((l.Y - r.Y)*(l.Z + r.Z));
                normal.Y = normal.Y + ((l.Z - r.Z)*(l.X + r.X));
                normal.Z = normal.Z + ((l.X - r.X)*(l.Y + r.Y));
            }
            normal.Unitize();
            return normal;
        }

        internal void ComputeVertexNormal(int vI, uint target)
        {
            // Faces are gathered with a local bit set rather than the stamp, so a face reached
            // through two edges is counted once and no face Op is changed by the gathering.
            List<int> newFaces = CollectUniqueVertexFaces(vI);
            Vector3f toAverage = new Vector3f(0f, 0f, 0f);
            foreach (int faceI in newFaces)
            {
                // GetFaceNormal stamps each face it recomputes, so within one pass a face shared
                // by several vertices has its normal computed only once and is then reused.
                Vector3f normal = GetFaceNormal(faceI, target, false);
                toAverage.X = toAverage.X + normal.X;
                toAverage.Y = toAverage.Y + normal.Y;
                toAverage.Z = toAverage.Z + normal.Z;
            }

            int count = newFaces.Count();
            toAverage.X = toAverage.X/count;
            toAverage.Y = toAverage.Y/count;
            toAverage.Z = toAverage.Z/count;

            toAverage.Unitize();
            //always write normals right away, whenever finding one in this process
            _vertices[vI].Normal = toAverage;
        }

        internal void ComputeAllVertexNormals()
        {
            // One stamp covers the whole pass, which is what lets the face normals be reused
            // across vertices.
            uint op = NextVisitStamp();
            for (int i = 0; i < _vertices.Length; i++)
            {
                ComputeVertexNormal(i, op);
            }
        }

        /// <summary>
        /// Returns the edge itself if it is not yet stamped, plus the unstamped edges at both
        /// endpoints. The edge is stamped first, so the endpoint scans do not add it again; in a
        /// regular quad grid an interior edge yields 1 + 3 + 3 = 7 edges.
        /// </summary>
        internal List<int> CollectConnectedEdges(int edgeIndex, uint target)
        {
            List<int> container = new List<int>();
            if (_edges[edgeIndex].Op < target)
            {
                container.Add(edgeIndex);
                _edges[edgeIndex].Op = target;
            }
            container.AddRange(CollectVertexEdges(_edges[edgeIndex].I, target));
            container.AddRange(CollectVertexEdges(_edges[edgeIndex].J, target));
            return container;
        }

        internal void RefreshFaces()
        {
            for (int i = 0; i < Faces.Length; i++)
            {
                var face = Faces[i];
                // Each face is replaced by the Face that ClayCutter.ReverseFace returns for it.
                Faces[i] = ClayCutter.ReverseFace(face);
            }
            _faces = Faces;
        }

        private void CleanAndNGonize(ref Mesh mesh)
        {
            // Merges vertices at the same location, ignoring normals and other per-vertex data, so
            // that neighbouring faces share vertex indices.
            mesh.Vertices.CombineIdentical(true,true);
            // Merges adjacent triangle pairs into quads using a 15 degree angle tolerance and a
            // diagonal length ratio of 1; Compact then drops unused vertices.
            mesh.Faces.ConvertTrianglesToQuads(Rhino.RhinoMath.ToRadians(15),1);
            mesh.Compact();
        }

        internal Point3d GetEdgeMidpoint(int iEdge)
        {
            // An out-of-range index returns Point3d.Unset instead of throwing, so callers must
            // test the result. The midpoint itself is computed in double precision.
            if (iEdge < 0 || Edges.Length <= iEdge)
            {
                return Point3d.Unset;
            }
            return (new Point3d(_vertices[_edges[iEdge].I].Location) + new Point3d(_vertices[_edges[iEdge].J].Location))/
                   2.0;
        }

        //for computing center when adaptive smoothing
        internal Point3f GetFaceCenter(int face, uint target)
        {
            Face currentFace = _faces[face];
            // The cached center is reused only when the face already carries this pass's stamp
            // (for example, one set by GetFaceNormal) and a center has been stored.
            if (currentFace.Op < target || currentFace.Center == Point3f.Unset)
            {
                return ComputeFaceCenter(face);
            }
            return currentFace.Center;
        }

        //straight calc
        internal Point3f ComputeFaceCenter(int face)
        {
            Face currentFace = _faces[face];
            var n = currentFace.Vertices.Length;
            currentFace.Center = new Point3f();
            var verts = new Point3f[n];
            for (int i = 0; i < n; i++)
            {
                verts[i] = _vertices[currentFace.Vertices[i]].Location;
            }
            // Writes the result of Point3fTools.Average over the face's vertex locations into
            // Center, so later GetFaceCenter calls can reuse it.
            currentFace.Center = Point3fTools.Average(verts);
            return currentFace.Center;
        }

        /// <summary>
        /// Gets the face normal, recomputing it when it is out of date or forced.
        /// </summary>
        /// <param name="face"></param>
        /// <returns>FaceNormal</returns>
        internal Vector3f GetFaceNormal(int face, uint target, bool force = false)
        {
            Face current = _faces[face];
            // A normal is recomputed when forced, when the face was last stamped before this pass,
            // or when no normal is stored yet.
            if (force || current.Op < target || current.Normal == Vector3f.Unset)
            {
                // Because this writes the same Op that CollectVertexFaces reads, taking normals
                // under a target hides those faces from a later face collection under the same
                // target.
                current.Op = target; //set the operation here, it will never be reset as well, exact same as Center
                return ComputeFaceNormal(face);
            }
            return current.Normal;
        }

        internal Vector3f ComputeFaceNormal(int face)
        {
            Face theFace = _faces[face];
            // Faces with three or fewer vertices use the first-three-vertex cross product; larger
            // faces use the Newell sum so every vertex contributes.
            Func<Face, Vector3f> faceNormalMethod = theFace.Vertices.Length <= 3 ? (Func<Face, Vector3f>)ComputeTriangleNormal : ComputePolygonNormal;
            theFace.Normal = faceNormalMethod(theFace);
            return theFace.Normal;
        }

        /// <summary>
        /// Output vertex indices equal Clay vertex indices. innerMesh gives the Clay face index for
        /// each output face, and mapOut maps each parent face (or the face itself when it has no
        /// parent) to the output faces made from it.
        /// </summary>
        internal Mesh ToRhinoMesh(out int[] innerMesh, out Dictionary<int, List<int>> mapOut)
        {
            // A fresh stamp makes the centers and normals used for triangulation come from current
            // vertex positions rather than from an earlier pass.
            uint fTarget = NextVisitStamp();

            Mesh outMesh = new Mesh();

            Point3f[] locations = new Point3f[_vertices.Length];
            mapOut = new Dictionary<int, List<int>>(_faces.Length);
            int indexJ, counter = 0;

            for (indexJ = 0; indexJ < _vertices.Length; indexJ++)
            {
                locations[indexJ] = _vertices[indexJ].Location;
            }
            outMesh.Vertices.AddVertices(locations);

            if (ClayType.HasFlag(ClayMeshType.NGons))
            {
                // With NGons, a face under five vertices takes one slot and an n-gon takes n - 2
                // triangle slots; for example, a pentagon takes 3 and a hexagon takes 4.
                int extraFaces = 0;
                for (int i = 0; i < _faces.Length; i++)
                {
                    if (_faces[i].Vertices.Length < 5)
                    {
                        extraFaces++;
                    }
                    else
                    {
                        extraFaces += _faces[i].Vertices.Length - 2;
                    }
                }
                innerMesh = new int[extraFaces];
            }
            else
            {
                innerMesh = new int[_faces.Length];
            }
            for (indexJ = 0; indexJ < _faces.Length; indexJ++)
            {
                // Subfaces that carry a parent are grouped under that parent's key, so every piece
                // of a split face is reported together.
                int current = _faces[indexJ].Parent >= 0 ? _faces[indexJ].Parent : indexJ;
                if (!mapOut.ContainsKey(current)) mapOut.Add(current, new List<int>());
                if (_faces[indexJ].Vertices.Length == 4)
                {
                    outMesh.Faces.AddFace(_faces[indexJ].Vertices[0], _faces[indexJ].Vertices[1],
                        _faces[indexJ].Vertices[2], _faces[indexJ].Vertices[3]);
                    mapOut[current].Add(counter);
                    innerMesh[counter++] = indexJ;
                    continue;
                }
                if (_faces[indexJ].Vertices.Length == 3)
                {
                    outMesh.Faces.AddFace(_faces[indexJ].Vertices[0], _faces[indexJ].Vertices[1],
                        _faces[indexJ].Vertices[2]);
                    mapOut[current].Add(counter);
                    innerMesh[counter++] = indexJ;
                    continue;
                }
                // Faces with five or more vertices are triangulated in a plane through their
                // center, with the normal recomputed by force from current positions.
                var center = GetFaceCenter(indexJ, fTarget);
                var normal = GetFaceNormal(indexJ, fTarget, true);
                var measurePlane = new Plane(center, normal);
                var pts = new Point3f[_faces[indexJ].Vertices.Length];
                //first create the points needed.
                for (int i = 0; i < _faces[indexJ].Vertices.Length; i++)
                {
                    pts[i] = new Point3f(_vertices[_faces[indexJ].Vertices[i]].Location.X,
                        _vertices[_faces[indexJ].Vertices[i]].Location.Y,
                        _vertices[_faces[indexJ].Vertices[i]].Location.Z);
                }
                PolygonTriangulation triangle = new PolygonTriangulation(pts, measurePlane);

                // Each set holds positions within this face's vertex list (0 to n-1), so they are
                // mapped back through the face's Vertices; for example, set [0,2,3] on vertices
                // [10,11,12,13,14] gives the triangle 10, 12, 13.
                List<List<int>> sets = triangle.Triangulate();
                //now that we have triangulation sets, we have to use the real indecies with the new indecies,
                //since this process occurs independent
                foreach (List<int> set in sets)
                {
                    if (set.Count == 3)
                    {
                        outMesh.Faces.AddFace(_faces[indexJ].Vertices[set[0]], _faces[indexJ].Vertices[set[1]],
                            _faces[indexJ].Vertices[set[2]]);
                        mapOut[current].Add(counter);
                        innerMesh[counter++] = indexJ;
                        continue;
                    }
                    if (set.Count == 4)
                    {
                        outMesh.Faces.AddFace(_faces[indexJ].Vertices[set[0]], _faces[indexJ].Vertices[set[1]],
                            _faces[indexJ].Vertices[set[2]], _faces[indexJ].Vertices[set[3]]);
                        mapOut[current].Add(counter);
                        innerMesh[counter++] = indexJ;
                        continue;
                    }
                }
            }
            //Always smooth
            bool complete = outMesh.Normals.ComputeNormals();
            return outMesh;
        }


        internal uint NextVisitStamp()
        {
            // Wrapping to zero would give targets lower than the Op values already stored, so
            // every element would look already visited; throwing stops that from happening.
            if (VisitStamp == uint.MaxValue)
            {
                throw new ArgumentOutOfRangeException("operationID is about to roll over unsafely");
            }
            return ++VisitStamp;
        }

        /// <summary>
        /// Builds the corner triangle (corner, next, previous); for a quad, corner 0 uses vertices
        /// 0, 1 and 3. It also stamps the face and rewrites its stored normal through
        /// ComputeFaceNormal.
        /// </summary>
        internal Vector3f ComputeCornerNormal(int face, uint target, int corner)
        {
            // Marks the face as visited for this pass; its normal is computed here.
            _faces[face].Op = target;
            int count = _faces[face].Vertices.Length;
            int next = (corner + 1) % count;
            int previous = corner == 0 ? count - 1 : corner - 1;
            int[] triangle = new int[]
            {
                _faces[face].Vertices[corner], _faces[face].Vertices[next], _faces[face].Vertices[previous]
            };
            Vector3f normal = ComputeTriangleNormal(triangle);
            Vector3f faceNormal = ComputeFaceNormal(face);
            // A degenerate corner falls back to the computed face normal.
            if (normal.Length < 1e-12)
            {
                normal = faceNormal;
            }
            else if (normal.X * faceNormal.X + normal.Y * faceNormal.Y + normal.Z * faceNormal.Z < 0f)
            {
                //flip to agree with the face normal
                normal = new Vector3f(-normal.X, -normal.Y, -normal.Z);
            }
            return normal;
        }

        internal Vector3f GetVertexNormal(int vI, uint target)
        {
            // A vertex is recomputed only when its stamp is older than the target.
            if (_vertices[vI].Op < target)
            {
                ComputeVertexNormal(vI, target);
            }
            return _vertices[vI].Normal;
        }

        internal BoundingBox GetBoundingBox()
        {
            // With no vertices, the box stays BoundingBox.Empty.
            BoundingBox b = BoundingBox.Empty;
            for (int i = 0; i < _vertices.Length; i++)
            {
                b.Union(_vertices[i].Location);
            }
            return b;
        }

        /// <summary>
        /// Only locations are changed here; stored normals and centers are not, so they need a new
        /// stamp before they are read again.
        /// </summary>
        internal void TransformVertices(Transform transform)
        {
            for (int i = 0; i < _vertices.Length; i++)
            {
                _vertices[i].Location.Transform(transform);
            }
        }

        internal void TransformVerticesAlongSymmetry(Transform transform, List<int> which, System.Collections.BitArray whichBool, Plane plane, SymmetryAxis axis)
        {
            // Only the listed indices are moved; an index listed twice is transformed twice.
            foreach (var point in which)
            {
                _vertices[point].Location.Transform(transform);
            }
        }

        /// <summary>
        /// As above, an index that appears twice in the list is transformed twice.
        /// </summary>
        internal void TransformVertexList(Transform transform, List<int> which)
        {
            foreach (var point in which)
            {
                _vertices[point].Location.Transform(transform);
            }
        }

        internal void SetEdgeCreases(List<int> edges, int creaseLevel, int valance, bool updateVertices = true)
        {
            // The set holds each shared endpoint once, so two changed edges that meet at a vertex
            // refresh that vertex only once.
            var touched = new HashSet<int>();
            foreach (int edgeIndex in edges)
            {
                Edge edge = Edges[edgeIndex];
                edge.RefreshVertexEdge(creaseLevel, valance);
                // A negative crease level still refreshes the edge, but its endpoints are not
                // queued for a vertex update.
                if (creaseLevel >= 0)
                {
                    //vertices of a changed edge need their creases refreshed
                    touched.Add(edge.I);
                    touched.Add(edge.J);
                }
            }
            if (updateVertices)
            {
                UpdateVertexCreases(touched);
            }
        }

        /// <summary>
        /// Both operands are ints, so the quotient is truncated before widening: 10 faces and 4
        /// edges per quad give 2, not 2.5. With no edges per quad, 10 faces give 10 * 0.2 = 2.0.
        /// </summary>
        internal void ScaleCreaseLevels(int edgePerQuad, int totalFaces)
        {
            double multipler;
            if (edgePerQuad > 0)
            {
                multipler = totalFaces / edgePerQuad;
            }
            else
            {
                multipler = totalFaces * CreaseScale;
            }
            foreach (Edge edge in _edges)
            {
                // Only positively creased edges are scaled; zero and negative levels stay as they
                // are.
                if (edge.CreaseLevel > 0)
                {
                    edge.CreaseLevel = edge.CreaseLevel * multipler;
                }
            }
        }

        /// <summary>
        /// For each vertex, sums crease levels into TempValadence and valances into TempCreaseLevel
        /// over its creased edges, then rounds each average away from zero. For example, edge
        /// creases 1, 2 and 0.3 with valances 3, 0 and 0 average (1 + 2) / 2 = 1.5, which rounds to
        /// 2, and the valance is 3 / 1 = 3.
        /// </summary>
        internal void UpdateVertexCreases(IEnumerable<int> nodes)
        {
            foreach (int i in nodes)
            {
                //compute average in place
                Vertex v = _vertices[i];
                int counterForValence = 0;
                int counterForCrease = 0;
                v.TempValadence = 0.0;
                v.TempCreaseLevel = 0;
                for (int k = 0; k < v.CurrentEdges; k++)
                {
                    var e = _edges[v.Edges[k]];
                    // Written as a negation so that crease levels at or below 0.5, and NaN, are
                    // all skipped.
                    if (!(e.CreaseLevel > CreaseThreshold))
                        continue;

                    //crease
                    v.TempValadence += e.CreaseLevel;
                    counterForCrease++;
                    //valance is set only if longer than 0 and corner.
                    if (!(e.Valance > 0))
                        continue;
                    v.TempCreaseLevel += e.Valance;
                    counterForValence++;
                }
                // With no valance-bearing edge the valance is 0 rather than a division by zero.
                int valance = counterForValence > 0
                                  ? (int)
                                        Math.Round((double) v.TempCreaseLevel/counterForValence,
                                                   MidpointRounding.AwayFromZero)
                                  : 0; //if no value then there is no valance
                //avgCreaseLevel always happens
                int avgCreaseLevel = counterForCrease > 0
                                         ? (int) Math.Round(v.TempValadence/counterForCrease, MidpointRounding.AwayFromZero)
                                         : 0;
                // The valance average is passed first and the crease average second.
                v.RefreshVertexEdge(valance, avgCreaseLevel);
            }
        }

        /// <summary>
        /// Returns the incident edges not yet stamped in this pass and stamps them, so a later call
        /// with the same target at a neighbouring vertex skips shared edges.
        /// </summary>
        internal List<int> CollectVertexEdges(int vertIndex, uint target)
        {
            var container = new List<int>();

            for (int i = 0; i < _vertices[vertIndex].CurrentEdges; i++)
            {
                if (_edges[_vertices[vertIndex].Edges[i]].Op < target)
                {
                    _edges[_vertices[vertIndex].Edges[i]].Op = target; //updated current edge to point to the target
                    container.Add(_vertices[vertIndex].Edges[i]);
                }
            }
            return container;
        }

        /// <summary>
        /// Each adjacent face is returned once per target and stamped. Faces already stamped by an
        /// earlier collection or by GetFaceNormal with the same target are left out.
        /// </summary>
        internal List<int> CollectVertexFaces(int vertIndex, uint target)
        {
            var container = new List<int>(4);

            for (int j = 0; j < _vertices[vertIndex].CurrentEdges; j++)
            {
                for (int k = 0; k < _edges[_vertices[vertIndex].Edges[j]].FacesAdj; k++)
                {
                    if (_faces[_edges[_vertices[vertIndex].Edges[j]].Faces[k]].Op < target)
                    {
                        container.Add(_edges[_vertices[vertIndex].Edges[j]].Faces[k]);
                        _faces[_edges[_vertices[vertIndex].Edges[j]].Faces[k]].Op = target;
                    }
                }
            }
            
            return container;
        }

        /// <summary>
        /// Needs no stamp and changes no Op; at an interior vertex of a quad grid, 4 edges with 2
        /// faces each give 8 visits but 4 faces.
        /// </summary>
        internal List<int> CollectUniqueVertexFaces(int vertIndex)
        {
            var container = new List<int>();
            var containerFlags = new System.Collections.BitArray(Faces.Length);

            for (int j = 0; j < _vertices[vertIndex].CurrentEdges; j++)
            {
                for (int k = 0; k < _edges[_vertices[vertIndex].Edges[j]].FacesAdj; k++)
                {
                    if (!containerFlags[_edges[_vertices[vertIndex].Edges[j]].Faces[k]])
                    {
                        container.Add(_edges[_vertices[vertIndex].Edges[j]].Faces[k]);
                        containerFlags[_edges[_vertices[vertIndex].Edges[j]].Faces[k]] = true;
                    }
                }
            }

            return container;
        }

        /// <summary>
        /// The vertex itself is always the first entry, followed by each unstamped endpoint of its
        /// edges; an interior vertex of valence 4 yields 5 entries. The check uses != rather than
        /// &lt;, so only an exact match with the target counts as visited.
        /// </summary>
        internal List<int> CollectNeighborVertices(int vertIndex, uint target)
        {
            var container = new List<int>((int) _vertices[vertIndex].CurrentEdges*2) {vertIndex};
            _vertices[vertIndex].Op = target;

            for (int j = 0; j < _vertices[vertIndex].CurrentEdges; j++)
            {
                int tempI = _edges[_vertices[vertIndex].Edges[j]].I;
                int tempJ = _edges[_vertices[vertIndex].Edges[j]].J;
                if (_vertices[tempI].Op != target)
                {
                    container.Add(tempI);
                    _vertices[tempI].Op = target;
                }
                if (_vertices[tempJ].Op != target)
                {
                    container.Add(tempJ);
                    _vertices[tempJ].Op = target;
                }
            }

            return container;
        }

        internal bool HasAllEdgesShared()
        {
            // True when every edge borders two or more faces, meaning the mesh has no boundary
            // edges; an empty edge array also gives true.
            return CheckEdgeFaceCount(2, true);
        }

        internal void ApplySpaceMorph(SpaceMorph morph)
        {
            for (int i = 0; i < _vertices.Length; i++)
            {
                // The morph works on a double-precision point, and the result is narrowed back to
                // the float Point3f stored on the vertex.
                _vertices[i].Location = PointExtensions.ToPoint3f(morph.MorphPoint(_vertices[i].Location));
            }
        }
    }
}
