/*
 * Moves a Clay mesh's vertices onto surrounding Rhino geometry and removes vertices, edges or
 * faces from it. ProjectToGeometry copies the vertex positions into a point array and hands that
 * array to one of two movers. PullPointsToGeometry steps each point toward the nearest geometry,
 * and ProjectPointsAlongNormals shoots a segment along each vertex normal. Either mover may first
 * centre and scale the points with AlignBoundsToGeometry, and the moved points are then written
 * into a copy of the clay. RemoveElements rebuilds a compacted Clay by renumbering the surviving
 * indices, while DeleteElements and DeleteEdges route a deletion to specialised removal routines.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Operations;
using Rhino;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;

namespace ClayMeshing
{

    static partial class ClayCutter
    {
        /// <summary>
        /// Returns one moved copy of the clay, or a result carrying only an error message.
        /// multipleRebuilds is the number of extra pull steps per vertex, subType picks normal
        /// projection when it is not Off, and globalSmoothLevel goes straight to the subdivider.
        /// </summary>
        internal static ClayResult ProjectToGeometry(Clay clay,
            int multipleRebuilds,
            Toggle subType,
            IEnumerable<GeometryBase> geometryContext,
            bool scale,
            bool maintainAspectRatio,
            int globalSmoothLevel)
        {
            #region Checks

            if (clay == null)
            {
                return new ClayResult { ErrorMessage = StringTable.GetString(9318) };
            }

            // Point3d gives the movers double precision; index i in this array stays matched to
            // vertex i of the clay and of the copy made below.
            var vertices = clay.Vertices.Select(v => (Point3d)v.Location).ToArray();

            Clay initialScaledCopy;
            ClayResult result;

            #endregion

            if (subType == Toggle.Off)
            {
                if (!PullPointsToGeometry(vertices, multipleRebuilds, geometryContext, scale, maintainAspectRatio))
                {
                    return new ClayResult
                    {
                        ErrorMessage = StringTable.GetString(9365)
                    };
                }
            }
            else
            {
                // Normals must be computed before GetVertexNormal is read, and each lookup is
                // given a fresh visit stamp.
                clay.ComputeAllVertexNormals();

                var vertexNormals = new List<Vector3f>();

                for (var i = 0; i < clay.Vertices.Length; i++)
                {
                    vertexNormals.Add(clay.GetVertexNormal(i, clay.NextVisitStamp()));
                }

                if (!ProjectPointsAlongNormals(vertices,
                    vertexNormals.ToArray(),
                    geometryContext,
                    scale,
                    maintainAspectRatio))
                {
                    return new ClayResult
                    {
                        ErrorMessage = StringTable.GetString(9456)
                    };
                }
            }

            // The copy receives the moved positions, narrowed back to single precision.
            initialScaledCopy = new Clay(clay);

            // Push modified lattice points to Clay's geometry

            for (var i = 0; i < vertices.Length; i++)
            {
                initialScaledCopy.Vertices[i].Location = new Point3f((float)vertices[i].X, (float)vertices[i].Y, (float)vertices[i].Z);
            }

            // The subdivided result is only used to measure per-vertex offsets against the copy;
            // it is not returned.
            Clay rebuilt = Subdivider.SubdivideLevels(initialScaledCopy,
                null, 0, globalSmoothLevel);

            // Translate initial scaled copy by the offset between it and the rebuilt result

            for (var i = 0; i < initialScaledCopy.Vertices.Length; i++)
            {
                // For each vertex index of the copy, the shift is the copy's position minus the
                // position at the same index in the subdivided clay. For example, copy (1,0,0) and
                // rebuilt (0.8,0,0) give a shift of (0.2,0,0). The loop needs the subdivided clay
                // to have at least as many vertices as the copy.
                var vec = initialScaledCopy.Vertices[i].Location - rebuilt.Vertices[i].Location;

                initialScaledCopy.Vertices[i].Location.Transform(Transform.Translation((Vector3d)vec));
            }

            result = new ClayResult { Clays = new[] { initialScaledCopy } };

            return result;
        }

        /// <summary>
        /// Centres the points on the union of the geometry boxes and, when scale is set, enlarges
        /// them uniformly. The points are changed in place. Callers pass their maintainAspectRatio
        /// flag as the third argument.
        /// </summary>
        static bool AlignBoundsToGeometry(IEnumerable<GeometryBase> geometryContextInput, ref Point3d[] vertices,
            bool scale)
        {
            if (vertices == null || geometryContextInput == null) return false;

            // Find translation amount

            var meshBounds = new BoundingBox(vertices);
            var totalBounds = BoundingBox.Empty;

            foreach (GeometryBase geo in geometryContextInput)
            {
                totalBounds.Union(geo.GetBoundingBox(true));
            }

            // Both boxes are measured before the move, which stays correct because a translation
            // does not change box sizes. An invalid vector returns false before any point is
            // moved.
            var translationAmount = totalBounds.Center - meshBounds.Center;

            if (!translationAmount.IsValid) return false;

            // Translate initial copy to new geometry site

            var translation = Transform.Translation(translationAmount);

            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i].Transform(translation);
            }

            // Scale geometry if auto scale is on

            if (!scale) return true;

            // Scaling only ever grows the points. It is skipped when the geometry box is no larger
            // than the point box on all three axes.
            var totalWidth = totalBounds.Max.X - totalBounds.Min.X;
            var totalHeight = totalBounds.Max.Y - totalBounds.Min.Y;
            var totalDepth = totalBounds.Max.Z - totalBounds.Min.Z;
            var meshWidth = meshBounds.Max.X - meshBounds.Min.X;
            var meshHeight = meshBounds.Max.Y - meshBounds.Min.Y;
            var meshDepth = meshBounds.Max.Z - meshBounds.Min.Z;

            if (totalWidth <= meshWidth
                && totalHeight <= meshHeight
                && totalDepth <= meshDepth)
            {
                // No need to scale up

                return true;
            }

            var widthDifference = totalWidth - meshWidth;
            var heightDifference = totalHeight - meshHeight;
            var depthDifference = totalDepth - meshDepth;

            // Greatest difference determines scale factor

            double scaleFactor;
            // The axis that must grow most sets one uniform factor. For example, points spanning
            // 2×2×2 and geometry spanning 10×4×6 give differences 8, 2 and 4, so width wins and
            // the factor is 10/2 = 5.
            var greatestDifference = Math.Max(Math.Max(widthDifference, heightDifference), depthDifference);

            // double.Epsilon is the smallest positive double, so these tests amount to exact
            // equality; on a tie width is chosen first, then height.
            if (Math.Abs(widthDifference - greatestDifference) < double.Epsilon)
            {
                scaleFactor = totalWidth / meshWidth;
            }
            else if (Math.Abs(heightDifference - greatestDifference) < double.Epsilon)
            {
                scaleFactor = totalHeight / meshHeight;
            }
            else
            {
                scaleFactor = totalDepth / meshDepth;
            }

            // A zero point extent on the chosen axis gives infinity, or NaN for 0/0. The method
            // then returns false, but the translation above has already been applied.
            if (double.IsInfinity(scaleFactor) || double.IsNaN(scaleFactor))
            {
                return false;
            }

            // Scaling about the geometry centre keeps the points centred there and keeps their
            // proportions.
            var regionFullScale = Transform.Scale(totalBounds.Center, scaleFactor);

            for (var i = 0; i < vertices.Length; i++)
            {
                vertices[i].Transform(regionFullScale);
            }

            return true;
        }

        /// <summary>
        /// Replaces each point with the nearest hit on a segment through it along its normal.
        /// Points with no hit are left where they are. Both arrays must be non-null and of equal
        /// length.
        /// </summary>
        static bool ProjectPointsAlongNormals(Point3d[] replacementPoints, Vector3f[] vertexNormals,
            IEnumerable<GeometryBase> geometryContext, bool scale, bool maintainAspectRatio)
        {
            if (replacementPoints == null || vertexNormals == null)
            {
                return false;
            }

            if (replacementPoints.Length != vertexNormals.Length) return false;

            // Translate and scale mesh within geometry context

            if (scale)
            {
                // The alignment result is ignored, so a failed centring or scaling still goes on
                // to projection.
                AlignBoundsToGeometry(geometryContext, ref replacementPoints, maintainAspectRatio);
            }

            // The segment reaches 100 normal lengths on each side of the point; geometry farther
            // away along the normal is not found.
            var lengthMagnitude = 100;

            for (var i = 0; i < replacementPoints.Count(); i++)
            {
                var tempLine = new Line(replacementPoints[i], (Vector3d)(vertexNormals[i] * lengthMagnitude));
                var opposingLine = new Line(replacementPoints[i], (Vector3d)(vertexNormals[i] * -lengthMagnitude));

                // Running the segment from the forward end to the backward end finds surfaces both
                // in front of and behind the vertex.
                var doubleVector = new Line(tempLine.To, opposingLine.To);

                List<Point3d> finalIntersections = IntersectLineWithGeometry(geometryContext, doubleVector);

                if (finalIntersections == null) continue;
                if (!finalIntersections.Any()) continue;

                // Distance is measured to the current point; the strict comparison keeps the first
                // of several equally near hits.
                var closest = Point3d.Unset;
                var shortestDistance = double.MaxValue;

                // Replace with the nearest intersection

                foreach (Point3d e in finalIntersections)
                {
                    var compare = e.DistanceTo(replacementPoints[i]);

                    if (compare < shortestDistance)
                    {
                        shortestDistance = compare;
                        closest = e;
                    }
                }

                replacementPoints[i] = closest;
            }

            // Returns true whenever the input checks pass, even if no point moved.
            return true;
        }

        /// <summary>
        /// Gathers intersection points from every Mesh and Brep in the context. Other geometry
        /// types are ignored and overlap results are discarded. The returned list is empty rather
        /// than null when nothing is hit.
        /// </summary>
        static List<Point3d> IntersectLineWithGeometry(IEnumerable<GeometryBase> geometryContext, Line doubleVector)
        {
            var finalIntersections = new List<Point3d>();

            foreach (var geo in geometryContext)
            {
                switch (geo)
                {
                    case Mesh _:

                        var meshIntersection = Intersection.MeshLine(geo as Mesh, doubleVector, out _);

                        if (meshIntersection != null)
                        {
                            finalIntersections.AddRange(meshIntersection);
                        }

                        break;

                    case Brep _:

                        // The Brep intersection tolerance is the active Rhino document's absolute
                        // tolerance.
                        Intersection.CurveBrep(doubleVector.ToNurbsCurve(), geo as Brep,
                            RhinoDoc.ActiveDoc.ModelAbsoluteTolerance, out _, out var brepIntersection);

                        if (brepIntersection != null)
                        {
                            finalIntersections.AddRange(brepIntersection);
                        }

                        break;
                }
            }

            return finalIntersections;
        }

        /// <summary>
        /// Finds the nearest point over all Meshes and Brep-convertible geometry. If nothing
        /// qualifies it returns Point3d.Unset and double.MaxValue. Only strictly farther candidates
        /// are skipped, so on equal distances the later geometry wins.
        /// </summary>
        static Point3d FindClosestPoint(IEnumerable<GeometryBase> geometryContext, Point3d pt, out double shortestDistance)
        {
            var closestBoundaryPoint = Point3d.Unset;
            shortestDistance = double.MaxValue;

            foreach (var geo in geometryContext)
            {
                Point3d closePointOnGeo;

                switch (geo)
                {
                    case Mesh _:
                        closePointOnGeo = (geo as Mesh).ClosestPoint(pt); break;
                    default:
                        // Geometry without a Brep form is skipped; convertible geometry is
                        // converted again on every call.
                        if (!geo.HasBrepForm) continue;
                        closePointOnGeo = Brep.TryConvertBrep(geo).ClosestPoint(pt);
                        break;
                }

                var dis = closePointOnGeo.DistanceTo(pt);

                if (dis > shortestDistance) continue;

                closestBoundaryPoint = closePointOnGeo;
                shortestDistance = dis;
            }

            return closestBoundaryPoint;
        }

        /// <summary>
        /// Pulls each point toward the closest geometry in localSplits + 1 steps, recomputing the
        /// closest point before each step. Returns false only for a null array.
        /// </summary>
        static bool PullPointsToGeometry(Point3d[] replacementPoints, int localSplits,
            IEnumerable<GeometryBase> geometryContext, bool scale, bool maintainAspectRatio)
        {
            if (replacementPoints == null) return false;

            // The context is enumerated once per step per point, so it is materialised into an
            // array once.
            var geometryArray = geometryContext as GeometryBase[] ?? geometryContext.ToArray();

            // Translate and scale mesh within geometry context

            if (scale)
            {
                AlignBoundsToGeometry(geometryArray, ref replacementPoints, maintainAspectRatio);
            }

            for (var i = 0; i < replacementPoints.Count(); i++)
            {
                // Step j moves 1/j of the remaining distance. With localSplits = 2 the point moves
                // 1/3, then half of what is left, then all of it. The last step (j = 1) therefore
                // lands on the closest point found at that moment. A localSplits below zero runs
                // no steps.
                for (var j = localSplits + 1; j > 0; j--)
                {
                    var boundaryPoint = FindClosestPoint(geometryArray, replacementPoints[i], out var boundaryDistance);
                    var dir = boundaryPoint - replacementPoints[i];
                    // At zero distance Unitize cannot normalise, but the increment is then zero,
                    // so the point stays put.
                    dir.Unitize();

                    var increment = boundaryDistance / j;

                    // Each step round-trips through Point3f, so the result carries single
                    // precision.
                    var movedPoint = new Point3f((float)replacementPoints[i].X,
                        (float)replacementPoints[i].Y, (float)replacementPoints[i].Z);

                    movedPoint.Transform(Transform.Translation(dir * increment));

                    replacementPoints[i] = movedPoint;
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a new Clay without the listed vertices, edges and faces. Every surviving
        /// reference is shifted down by the number of deleted indices in front of it. Faces with
        /// more than four vertices make the result NGons; otherwise any triangle makes it
        /// RhinoMesh, and if neither occurs it stays AllQuads.
        /// </summary>
        internal static ClayResult RemoveElements(Clay clay, List<int> deleteVertexList, List<int> deleteEdgeList, List<int> deleteFaceList)
        {
            // Determine mesh type: NGons, Rhino, or AllQuads

            var determineMeshType = ClayMeshType.AllQuads;

            // Array sizes come from subtracting list lengths, so each list must hold distinct
            // indices that are in range.
            var retopClayMesh = new Clay(clay.Faces.Length - deleteFaceList.Count,
                clay.Vertices.Length - deleteVertexList.Count,
                clay.Edges.Length - deleteEdgeList.Count);

            // Bit arrays give constant-time membership tests while walking the elements.
            var isDeleteVertex = BitArrayHelpers.ToBitArray(deleteVertexList, clay.Vertices.Length);
            var isDeleteEdge = BitArrayHelpers.ToBitArray(deleteEdgeList, clay.Edges.Length);
            var isDeleteFace = BitArrayHelpers.ToBitArray(deleteFaceList, clay.Faces.Length);

            // Reconstruct vertices

            int vertexIndex = 0;
            int retopVertexIndex = 0;

            while (vertexIndex < clay.Vertices.Length)
            {
                if (!isDeleteVertex[vertexIndex])
                {
                    var fromVertex = clay.Vertices[vertexIndex];
                    var toVertex = new Vertex(fromVertex.Location);

                    // Deleted edges are dropped from the vertex's edge list. Each surviving edge
                    // index loses the count of deleted indices not above it. For example, with
                    // edges {2,5} deleted, edge 6 becomes 4 and edge 3 becomes 2.
                    for (int j = 0; j < (long)fromVertex.CurrentEdges; j++)
                    {
                        if (!isDeleteEdge[fromVertex.Edges[j]])
                        {
                            var offset = 0;

                            foreach (var i in deleteEdgeList)
                            {
                                if (fromVertex.Edges[j] >= i) offset++;
                            }

                            var shiftedEdge = fromVertex.Edges[j] - offset;

                            toVertex.AddEdge(shiftedEdge);
                        }
                    }

                    retopClayMesh.Vertices[retopVertexIndex] = toVertex;
                    retopVertexIndex++;
                }

                vertexIndex++;
            }

            int edgeIndex = 0;
            int retopEdgeIndex = 0;

            while (edgeIndex < clay.Edges.Length)
            {
                if (!isDeleteEdge[edgeIndex])
                {
                    var fromEdge = clay.Edges[edgeIndex];

                    var offsetI = 0;
                    var offsetJ = 0;

                    // Endpoints are shifted by the count of deleted vertex indices strictly below
                    // them; they are not checked against the deletion set.
                    for (int i = 0; i < deleteVertexList.Count; i++)
                    {
                        if (fromEdge.I > deleteVertexList[i]) offsetI++;
                        if (fromEdge.J > deleteVertexList[i]) offsetJ++;
                    }

                    var fromEdgeI = fromEdge.I;
                    var fromEdgeJ = fromEdge.J;

                    fromEdgeI -= offsetI;
                    fromEdgeJ -= offsetJ;

                    var toEdge = new Edge(fromEdgeI, fromEdgeJ);
                    // Valence and crease level are carried over unchanged.
                    toEdge.SetValanceAndCrease(fromEdge.Valance, fromEdge.CreaseLevel);

                    // Adjacent faces that are being deleted are dropped, and the survivors are
                    // renumbered the same way as edges.
                    for (int j = 0; j < (long)fromEdge.FacesAdj; j++)
                    {
                        if (!isDeleteFace[fromEdge.Faces[j]])
                        {
                            var offset = 0;

                            foreach (var i in deleteFaceList)
                            {
                                if (fromEdge.Faces[j] >= i) offset++;
                            }

                            var shiftedFaceIndex = fromEdge.Faces[j] - offset;

                            toEdge.AddFace(shiftedFaceIndex);
                        }
                    }

                    retopClayMesh.Edges[retopEdgeIndex] = toEdge;
                    retopEdgeIndex++;
                }

                edgeIndex++;
            }

            int faceIndex = 0;
            int retopFaceIndex = 0;

            while (faceIndex < clay.Faces.Length)
            {
                if (!isDeleteFace[faceIndex])
                {
                    var edgeReferences = new List<int>();
                    var fromFace = clay.Faces[faceIndex];

                    // Face edge and vertex references are renumbered but not filtered against the
                    // deletion sets.
                    for (int i = 0; i < fromFace.CurrentEdges; i++)
                    {
                        var offset = 0;

                        foreach (var j in deleteEdgeList)
                        {
                            if (fromFace.Edges[i] >= j) offset++;
                        }

                        edgeReferences.Add(fromFace.Edges[i] - offset);
                    }

                    var vertexReferences = new List<int>();

                    foreach (var index in fromFace.Vertices)
                    {
                        var offset = 0;

                        foreach (var i in deleteVertexList)
                        {
                            if (index >= i) offset++;
                        }

                        vertexReferences.Add(index - offset);
                    }

                    // Faces beyond the allocated count are not stored.
                    if (retopFaceIndex < retopClayMesh.Faces.Length)
                    {
                        // NGons is never downgraded once set. For example, faces with 4, 3 and 5
                        // vertices end as NGons, while 4 and 3 alone end as RhinoMesh.
                        if (vertexReferences.Count > 4)
                        {
                            // N-Gon Case

                            determineMeshType = ClayMeshType.NGons;
                        }
                        else if (vertexReferences.Count == 3 && determineMeshType != ClayMeshType.NGons)
                        {
                            // Triangle Case
                            
                            determineMeshType = ClayMeshType.RhinoMesh;
                        }

                        // The face keeps its source face's Parent.
                        var face = new Face(
                            vertexReferences.ToArray(),
                            edgeReferences.ToArray(),
                            fromFace.Parent);

                        retopClayMesh.Faces[retopFaceIndex] = face;
                        retopFaceIndex++;
                    }
                }

                faceIndex++;
            }

            retopClayMesh.ClayType = determineMeshType;

            return new ClayResult { Clays = new[] { retopClayMesh } };
        }

        /// <summary>
        /// Dispatches on deleteType; vertex deletion goes to ExtractComponent, and any other value
        /// gives an error result.
        /// </summary>
        internal static TripleResult DeleteElements(Clay clay, List<int> deletionList, DeleteType deleteType)
        {
            switch (deleteType)
            {
                case DeleteType.Edges:
                    return DeleteEdges(clay, deletionList);
                case DeleteType.Faces:
                    return RemoveFaces(clay, deletionList);
                case DeleteType.Vertices:
                    return ExtractComponent(clay, deletionList);
                default:
                    return new TripleResult
                    {
                        ErrorMessage = StringTable.GetString(9535)
                    };
            }
        }

        /// <summary>
        /// Removes a set of edges. A closed loop of several edges deletes the faces it encloses,
        /// while any other selection goes to SplitRegion.
        /// </summary>
        internal static TripleResult DeleteEdges(Clay clay, List<int> deleteEdgeList)
        {
            RegionTopology.BoundaryState boundaryState;

            // On empty input the error result still carries the original clay, so the caller keeps
            // its geometry.
            if (deleteEdgeList == null || deleteEdgeList.Count == 0)
            {
                var result = new TripleResult
                {
                    ErrorMessage = StringTable.GetString(9604),
                    Clays = new[] { clay }
                };

                return result;
            }

            boundaryState = RegionTopology.BoundaryState.Invalid;

            if (deleteEdgeList.Count > 1)
            {
                // If more than one edge is selected, check whether the edges enclose a region of faces

                boundaryState = RegionTopology.ClassifyFaceLoop(clay, deleteEdgeList, false);

                // Only a Closed classification removes faces. Any error or empty result from the
                // edge-to-face conversion gives an error with no clays.
                if (boundaryState == RegionTopology.BoundaryState.Closed)
                {
                    SelectionState faceSelection = BitArrayHelpers.ConvertSelection(clay, SelectionMode.Edge, SelectionMode.Face, deleteEdgeList, false);

                    if (!faceSelection.HasError)
                    {
                        if (faceSelection.Indices.Count > 0)
                        {
                            return RemoveFaces(clay, faceSelection.Bits);
                        }
                    }

                    return new TripleResult { ErrorMessage = StringTable.GetString(9665) };
                }

                // Open or other non-closed selections pass their classified state on to
                // SplitRegion.
                return SplitRegion(clay, deleteEdgeList, boundaryState);
            }

            // A single edge: gather the faces adjacent to it

            var edgeIndex = deleteEdgeList[0];
            var edgeFaces = new List<int>();

            for (var i = 0; i < (long)clay.Edges[edgeIndex].FacesAdj; i++)
            {
                edgeFaces.Add(clay.Edges[edgeIndex].Faces[i]);
            }

            // For a single edge, an error is returned when the faces beside it share more than one
            // edge. Otherwise SplitRegion is called with the Invalid state, since no loop was
            // classified.
            if (CountSharedEdges(clay, edgeFaces) > 1)
            {
                return new TripleResult { ErrorMessage = StringTable.GetString(9604) };
            }

            return SplitRegion(clay, deleteEdgeList, boundaryState);
        }

        /// <summary>
        /// Bit-array overload: converts the set bits to an index list and uses the list version.
        /// </summary>
        internal static TripleResult DeleteEdges(Clay clay, BitArray deleteEdgeList)
        {
            return DeleteEdges(clay, BitArrayHelpers.ToIndexList(deleteEdgeList));
        }
    }
}
