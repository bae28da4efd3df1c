using System;
using System.Collections;
using System.Collections.Generic;
using ClayKernel.MathTools;
using Rhino.Geometry;

namespace ClayMeshing {
    internal static class Subdivider {
        private const float ValenceThreeWeight = 0.06524759f;

        /// <summary>Subdivides specified source till specified level.</summary>
        /// <param name="source">Source-clay.</param>
        /// <param name="level">New level to currently subdivide the source to.</param>
        /// <returns>Subdivided clay.</returns>
        internal static ClayKernel.Geometry.Clay SubdivideOnce(ClayKernel.Geometry.Clay
            source,
            int level) {
            // Every step keeps one index layout. Old vertices sit at [0, V), face points at [V,
            // V+F), and edge points at [V+F, V+F+E). For a cube, with V=8, F=6 and E=12, that
            // gives 26 vertices: 0–7, 8–13 and 14–25.
            var subdivided = CreatePlaceholder(source, level);
            // Face points must exist before edge points, because the smooth edge rule reads the
            // face points of both adjacent faces from the subdivided clay.
            ComputeFacePoints(source, ref subdivided);
            List<int> creaseEdges;
            VertexRole[] vertexRoles;
            ComputeEdgePoints(source, ref subdivided, out creaseEdges,
                out vertexRoles);
            // Vertex points run after edge classification, because they need the per-vertex counts
            // of sharp and boundary edges that ComputeEdgePoints fills in.
            ComputeVertexPoints(source, ref subdivided, vertexRoles);
            ComputeCreaseEdgePoints(source, ref subdivided, creaseEdges);
            // Topology is built last, after every position in the layout has been written.
            return BuildTopology(source, subdivided, level);
        }

        /// <summary>Computes a vertex at the center of every face of the source clay.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="subdivided">Subdivided clay.</param>
        private static void ComputeFacePoints(ClayKernel.Geometry.Clay source,
            ref ClayKernel.Geometry.Clay subdivided) {
            // A fresh stamp is taken so that marks left by an earlier traversal do not hide
            // vertices of this face.
            var visitStamp = source.NextVisitStamp();
            var startIndex = (uint) source.Vertices.Length;
            for (var face = 0; face < source.Faces.Length; face++) {
                // A face's point goes to V + faceIndex, which is the slot edge and vertex rules
                // read back.
                subdivided.Vertices[startIndex + face] =
                    new ClayKernel.Geometry.Vertex(source.GetFaceCenter(face, visitStamp));
            }
        }

        /// <summary>Computes a vertex for every edge in specified clay for Catmull-Clark subdivision.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="subdivided">Subdivided clay to compute edge-vertices for.</param>
        /// <param name="creaseEdges">Edge-indices of the clay whose edge-vertices are computed in a second pass.</param>
        /// <param name="vertexRoles">Array with the number of boundary or crease edges adjacent to each vertex in the clay.
        ///  Used in <see cref="ComputeVertexPoints" />.
        ///  </param>
        private static void ComputeEdgePoints(ClayKernel.Geometry.Clay source,
            ref ClayKernel.Geometry.Clay subdivided, out List<int> creaseEdges,
            out VertexRole[] vertexRoles) {
            creaseEdges = new List<int>(source.Edges.Length);

            // Each entry counts how many sharp or boundary edges touch that vertex, using the enum
            // as a counter. 0 is Smooth, 1 is Crease, 2 is Corner, and 3 or more falls to the
            // keep-in-place branch of ComputeVertexPoints.
            vertexRoles = new VertexRole[source.Vertices.Length];
            var vertexStartIndex = (uint) source.Vertices.Length;
            // This offset is where edge points begin, after all old vertices and face points: V +
            // F.
            var faceStartIndex = (uint) (vertexStartIndex + source.Faces.Length);
            for (var edge = 0; edge < source.Edges.Length; edge++) {
                var clayEdge = source.Edges[edge];
                var edgeFaces = source.Edges[edge].Faces;
                var vertex1 = source.Vertices[clayEdge.I].Location;
                var vertex2 = source.Vertices[clayEdge.J].Location;
                // Only a crease level above 0.5 counts as sharp. Levels go down by one per step in
                // SplitEdge, so an edge stays sharp for about as many steps as its level.
                if (clayEdge.CreaseLevel > 0.5) {
                    if (clayEdge.Valance == 0) {
                        // If the edge is a crease with no valance (solo-crease; i.e. not attached to adjacent creases),
                        // its new vertex is placed at the midpoint of the edge to keep the fold sharp.

                        // Both endpoint vertices are marked as creased-vertices for the calculations later.
                        ++vertexRoles[clayEdge.I];
                        // Both endpoints are counted, so a vertex on two such edges reaches 2 and
                        // a vertex on three or more is pinned.
                        ++vertexRoles[clayEdge.J];
                        subdivided.Vertices[faceStartIndex + edge] =
                            new ClayKernel.Geometry.Vertex(Point3fTools.Midpoint(vertex2, vertex1));
                    } else {
                        // If the edge is a crease with valance,
                        // then a boundary crease marks its endpoints;
                        // the edge is recorded so that its edge-vertex is computed in a second pass,
                        // from the already repositioned endpoint vertices.
                        if (clayEdge.FacesAdj == 1) {
                            ++vertexRoles[clayEdge.I];
                            ++vertexRoles[clayEdge.J];
                        }

                        // Interior crease edges with valance do not bump the counts here. Their
                        // endpoints are still smoothed as ordinary vertices unless some other edge
                        // marks them.
                        creaseEdges.Add(edge);
                    }
                } else if (clayEdge.FacesAdj == 1) {
                    // If the edge is a boundary edge (attached to a single face only),
                    // then its endpoints are marked and its new vertex is placed at the midpoint of the edge.
                    ++vertexRoles[clayEdge.I];
                    ++vertexRoles[clayEdge.J];
                    subdivided.Vertices[faceStartIndex + edge] =
                        new ClayKernel.Geometry.Vertex(Point3fTools.Midpoint(vertex2, vertex1));
                } else {
                    // This branch needs both Faces[0] and Faces[1], so it relies on an edge with
                    // two faces that is not sharp.
                    var faceVertex1 = subdivided.Vertices[vertexStartIndex + edgeFaces[0]].Location;
                    var faceVertex2 = subdivided.Vertices[vertexStartIndex + edgeFaces[1]].Location;

                    // If the edge is a regular edge with adjacent faces,
                    // then we add its new edge-vertex according to normal catmull clark method.
                    subdivided.Vertices[faceStartIndex + edge] =
                        new ClayKernel.Geometry.Vertex(Point3fTools.Average(new[]
                            {faceVertex1, faceVertex2, vertex1, vertex2}));
                }
            }
        }

        /// <summary>Computes the edge-vertices of the crease edges with valance,
        /// from the already repositioned endpoint vertices of the subdivided clay.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="subdivided">Subdivided clay to compute edge-vertices for.</param>
        /// <param name="creaseEdges">Edge-indices of the clay for which the crease edge value need to be computed.</param>
        private static void ComputeCreaseEdgePoints(ClayKernel.Geometry.Clay source,
            ref ClayKernel.Geometry.Clay subdivided, List<int> creaseEdges) {
            // This is the same edge-point offset V + F used by ComputeEdgePoints, so these writes
            // overwrite nothing else.
            var edgeStartIndex = (uint) (source.Vertices.Length +
                                         source.Faces.Length);
            for (var feip = 0; feip < creaseEdges.Count; ++feip) {
                var ei = creaseEdges[feip];
                var clayEdge = source.Edges[ei];
                // These read the moved endpoints from the subdivided clay, not the originals from
                // source, so the new midpoint follows the smoothed crease.
                var vertex1 = subdivided.Vertices[clayEdge.I].Location;
                var vertex2 = subdivided.Vertices[clayEdge.J].Location;
                subdivided.Vertices[edgeStartIndex + (uint) ei] =
                    new ClayKernel.Geometry.Vertex(Point3fTools.Midpoint(vertex1, vertex2));
            }
        }

        /// <summary>Calculates and assigns the new location of every original vertex in the subdivided Clay.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="subdivided">Subdivided clay to compute new vertex-locations for.</param>
        /// <param name="vertexRoles">Array with the number of boundary or crease edges adjacent to each vertex in the clay.
        ///  Used for calculations.
        ///  </param>
        private static void ComputeVertexPoints(ClayKernel.Geometry.Clay source,
            ref ClayKernel.Geometry.Clay subdivided, VertexRole[] vertexRoles) {
            for (var vi = 0; vi < source.Vertices.Length; vi++) {
                var oldVertex = source.Vertices[vi];
                var vertexAdjacentEdgeType = vertexRoles[vi];
                // The extra valence applies only while the first per-vertex value is positive. It
                // is reduced by one each step below, so its effect runs out after a fixed number
                // of steps.
                var extraValence = oldVertex.CreaseLevel > 0
                    ? oldVertex.Valance
                    : 0;
                // Smooth vertices touch no sharp or boundary edge and get the full Catmull-Clark
                // vertex rule.
                if (vertexAdjacentEdgeType == VertexRole.Smooth) {
                    var location = ComputeSmoothVertex(source, subdivided, vi,
                        extraValence);
                    subdivided.Vertices[vi] =
                        new ClayKernel.Geometry.Vertex(location);
                } else if (vertexAdjacentEdgeType == VertexRole.Corner
                           || vertexAdjacentEdgeType == VertexRole.Crease) {
                    var location = ComputeCreaseVertex(source, vi, extraValence);
                    subdivided.Vertices[vi] =
                        new ClayKernel.Geometry.Vertex(location);
                } else {
                    // A vertex with three or more marked edges keeps its position so that the
                    // point where the edges meet stays fixed.
                    subdivided.Vertices[vi] = new ClayKernel.Geometry.Vertex(oldVertex.Location);
                }

                subdivided.Vertices[vi].Valance = oldVertex.Valance;
                // Lowering this by one per step ends the extra-valence effect once it is no longer
                // positive.
                subdivided.Vertices[vi].CreaseLevel = oldVertex.CreaseLevel - 1.0;
                subdivided.Vertices[vi].TypeInPrimitive = oldVertex.TypeInPrimitive;
            }
        }

        #region Point3f calculation

        /// <summary>Calculates point of a vertex in 3D space.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="subdivided">Current clay being subdivided calculate vertex locations on.</param>
        /// <param name="vertexIndex">The vertex being calculated.</param>
        /// <param name="extraValence">The additional valence added to this-current vertex.</param>
        /// <returns>The location of the vertex in 3D space.</returns>
        private static Point3f ComputeSmoothVertex(ClayKernel.Geometry.Clay source, ClayKernel.Geometry.Clay subdivided, int
            vertexIndex, int extraValence) {
            // Face points of the subdivided clay start at V, the number of source vertices.
            var faceVertexStartIndex = source.Vertices.Length;
            var location = source.Vertices[vertexIndex].Location;

            // Average of face-points.
            var averageFacePoint = new Point3f();
            // A fresh stamp keeps earlier traversals from hiding faces in the collection.
            var adjacentFaces = source.CollectVertexFaces(vertexIndex,
                source.NextVisitStamp());
            var adjacentFaceCount = adjacentFaces.Count;
            foreach (var adjacentFace in adjacentFaces)
                averageFacePoint = Point3fTools.Add(averageFacePoint,
                    subdivided.Vertices[faceVertexStartIndex + adjacentFace]
                        .Location);
            // An isolated vertex with no faces would divide by zero here.
            averageFacePoint = Point3fTools.Scale(averageFacePoint, 1f / adjacentFaceCount);

            // Average of edge endpoint sums (twice the average of the edge mid-points).
            var averageEdgeMidPoint = new Point3f();
            // The edge count here is the valence n used in the weights below.
            var vertexClayEdgeCount = (int) source.Vertices[vertexIndex].CurrentEdges;
            for (var currentClayEdgeIndex = 0; currentClayEdgeIndex < vertexClayEdgeCount; currentClayEdgeIndex++) {
                var v = source.Vertices[vertexIndex].Edges[currentClayEdgeIndex];
                var edge = source.Edges[v];
                var edgeCenter = Point3fTools.Add(source.Vertices[edge.I].Location,
                    source.Vertices[edge.J].Location);
                averageEdgeMidPoint = Point3fTools.Add(averageEdgeMidPoint, edgeCenter);
            }

            averageEdgeMidPoint = Point3fTools.Scale(averageEdgeMidPoint, 1f / vertexClayEdgeCount);

            // At valence 3 the (n − 3)P term would vanish. A small fixed weight is taken from the
            // face average and given to the old point instead. 0.06524759 + 0.9347524 ≈ 1, so the
            // total weight is still 3 + extraValence before dividing.
            if (vertexClayEdgeCount == 3) {
                var locationWeight = ValenceThreeWeight + extraValence;
                averageFacePoint = Point3fTools.Scale(averageFacePoint, 0.9347524f);
                location = Point3fTools.Scale(location, locationWeight);
                var point = Point3fTools.Add(new[] {averageFacePoint, averageEdgeMidPoint, location});
                return Point3fTools.Scale(point, 1f / (vertexClayEdgeCount + extraValence));
            }

            // Round vertices always use the quad-valence weights (Q + 2R + P) / 4, whatever their
            // real edge count. For n = 4 this matches the general rule: (Q + 2R + 1·P) / 4.
            if (source.Vertices[vertexIndex].TypeInPrimitive == ClayKernel.ClayMeshVertexType.Round) {
                var point = Point3fTools.Add(new[] {averageFacePoint, averageEdgeMidPoint, location});
                return Point3fTools.Scale(point, 0.25f);
            }

            // This is the general rule (Q + 2R + (n − 3 + k)P) / (n + k), where k is the extra
            // valence. For n = 5 and k = 0 that is (Q + 2R + 2P) / 5.
            location = Point3fTools.Scale(location, vertexClayEdgeCount - 3 + extraValence);
            var combined = Point3fTools.Add(new[] {averageFacePoint, averageEdgeMidPoint, location});
            return Point3fTools.Scale(combined, 1f / (vertexClayEdgeCount + extraValence));
        }

        /// <summary>Calculates point of a vertex in 3D space, if the vertex is marked to be connected to a crease edge.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="vertexIndex">The vertex being calculated.</param>
        /// <param name="extraValence">The additional valence added to this-current vertex.</param>
        /// <returns>The location of the vertex in 3D space.</returns>
        private static Point3f ComputeCreaseVertex(ClayKernel.Geometry.Clay source, int
            vertexIndex,
            int extraValence) {
            // Only the mid points of the sharp/boundary edges attached to the vertex take part in the calculation.
            var location = source.Vertices[vertexIndex].Location;
            // The midpoints of the marked edges are summed here. The old point adds 2 +
            // extraValence more shares at the end.
            var averageEdgesMidPoint = new Point3f();
            int edgeCount = 0;
            // With no extra valence, both boundary and sharp edges pull the vertex. Otherwise only
            // boundary edges do.
            if (extraValence == 0) {
                for (var c = 0; c < source.Vertices[vertexIndex].CurrentEdges; c++) {
                    var edgeIndex = source.Vertices[vertexIndex].Edges[c];
                    var edge = source.Edges[edgeIndex];
                    if (edge.FacesAdj == 1 || edge.CreaseLevel > 0.5) {
                        var vertex1 = source.Vertices[edge.I].Location;
                        var vertex2 = source.Vertices[edge.J].Location;
                        var edgeCenter = Point3fTools.Midpoint(vertex1, vertex2);
                        averageEdgesMidPoint = Point3fTools.Add(averageEdgesMidPoint, edgeCenter);
                        ++edgeCount;
                    }
                }
            } else {
                for (var c = 0; c < source.Vertices[vertexIndex].CurrentEdges; c++) {
                    var edgeIndex = source.Vertices[vertexIndex].Edges[c];
                    var edge = source.Edges[edgeIndex];
                    if (edge.FacesAdj == 1) {
                        var vertex1 = source.Vertices[edge.I].Location;
                        var vertex2 = source.Vertices[edge.J].Location;
                        var edgeCenter = Point3fTools.Midpoint(vertex1, vertex2);
                        averageEdgesMidPoint = Point3fTools.Add(averageEdgesMidPoint, edgeCenter);
                        ++edgeCount;
                    }
                }
            }

            // For two marked edges with ends a and b and k = 0, this gives (m1 + m2 + 2P) / 4 = (a
            // + b + 6P) / 8, which is the usual 1/8, 6/8, 1/8 crease rule.
            var point = 2 + extraValence;
            location = Point3fTools.Scale(location, point);
            averageEdgesMidPoint = Point3fTools.Add(averageEdgesMidPoint, location);
            // The divisor counts every midpoint plus the old point's shares, so the weights sum to
            // 1.
            edgeCount += point;
            return Point3fTools.Scale(averageEdgesMidPoint, 1f / edgeCount);
        }

        #endregion

        #region Clay subdivision

        /// <summary>Uses the source clay to set up the subdivided edges and faces and attach them to the new vertices.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="subdivided">The subdivided clay.</param>
        /// <param name="level">Current level at which the subdivision is being performed.</param>
        /// <returns>Subdivided clay.</returns>
        private static ClayKernel.Geometry.Clay BuildTopology(ClayKernel.Geometry.Clay source, ClayKernel.Geometry.Clay
            subdivided, int level) {
            var edgeCount = source.Edges.Length;
            var faceCount = source.Faces.Length;
            var vertexCount = source.Vertices.Length;
            var edgeVertexStartIndex = vertexCount + faceCount;
            // At the first step, new edges take the source edge index as their parent. After that
            // they inherit the stored parent.
            var isFirstLevel = (level == 0);
            for (var clayEdgeIndex = 0; clayEdgeIndex < edgeCount; clayEdgeIndex++) {
                var clayEdge = source.Edges[clayEdgeIndex];
                // Each source edge e splits into half edges 2e, which starts at I, and 2e + 1,
                // which starts at J. GetChildEdgeIndex depends on this pairing.
                var index1 = clayEdgeIndex * 2;
                var index2 = clayEdgeIndex * 2 + 1;
                SplitEdge(subdivided, clayEdge, clayEdgeIndex, index1, edgeVertexStartIndex,
                    isFirstLevel);
                SplitEdge(subdivided, clayEdge, clayEdgeIndex, index2, edgeVertexStartIndex,
                    isFirstLevel, false);
                // The edge point inherits the edge's valance and its crease level lowered by one,
                // like its two half edges.
                subdivided.Vertices[edgeVertexStartIndex + clayEdgeIndex]
                    .SetValanceAndCrease(clayEdge.Valance, clayEdge.CreaseLevel - 1.0);
            }

            // Since we already know the number of new vertices and edges we are set up to add to the subdivided clay,
            // we can now easily calculate and record new indexes for the vertices and edges in a single loop.
            var startIndex = edgeCount * 2;
            var elementCount = 0;
            var innerEdgeIndex = 0;
            for (var oldFaceindex = 0; oldFaceindex < faceCount; oldFaceindex++) {
                // This holds the inner-edge index for each side of the current face, so the child
                // quads below can look up their two inner edges.
                var vertexChildEdgeArray = new int[source.Faces[oldFaceindex].CurrentEdges];
                for (var currentEdgeIndex = 0;
                    currentEdgeIndex < source.Faces[oldFaceindex].CurrentEdges;
                    currentEdgeIndex++) {
                    var label = startIndex + innerEdgeIndex++;
                    var i = source.Faces[oldFaceindex].Edges[currentEdgeIndex];
                    vertexChildEdgeArray[currentEdgeIndex] = label;
                    var clayEdge = new ClayKernel.Geometry.Edge(vertexCount + oldFaceindex,
                        edgeVertexStartIndex + i);
                    subdivided.Edges[label] = clayEdge;
                    subdivided.Vertices[vertexCount + oldFaceindex].AddEdge(label);
                    // The inner edge is registered on both of its ends, the face point and the
                    // edge point.
                    subdivided.Vertices[edgeVertexStartIndex + i].AddEdge(label);
                }

                var childFace = source.Faces[oldFaceindex];
                // Child faces point back to the top-level face. A face with Parent −1 is itself
                // top-level.
                var parentFace = childFace.Parent == -1 ? oldFaceindex : childFace.Parent;
                for (var currentVertexIndex = 0; currentVertexIndex < childFace.Vertices.Length; currentVertexIndex++) {
                    // Child faces are numbered in one running sequence. A source face with k
                    // corners produces k quads.
                    var label = elementCount++;
                    var localPreviousVertexIndex = currentVertexIndex - 1;
                    if (currentVertexIndex == 0)
                        localPreviousVertexIndex = childFace.Vertices.Length - 1;
                    // Each child quad runs: the corner vertex, the point of the edge after the
                    // corner, the face point, and the point of the edge before the corner. This
                    // takes Edges[k] to join Vertices[k] and Vertices[k + 1].
                    var vertexArray =
                        new[] {childFace.Vertices[currentVertexIndex], edgeVertexStartIndex + childFace.Edges[currentVertexIndex], vertexCount + oldFaceindex, edgeVertexStartIndex +
                                                                                                                                                                childFace.Edges[localPreviousVertexIndex]};

                    // These are the half edges of the next and previous sides that touch this
                    // corner. They come from the first split pass, so that pass must run first.
                    var edgeIndex1 = GetChildEdgeIndex(subdivided, childFace, currentVertexIndex, currentVertexIndex);
                    var edgeIndex2 = GetChildEdgeIndex(subdivided, childFace, currentVertexIndex, localPreviousVertexIndex);
                    var edgesArray = new[] {edgeIndex1, vertexChildEdgeArray[currentVertexIndex], vertexChildEdgeArray[localPreviousVertexIndex], edgeIndex2};

                    subdivided.Edges[edgeIndex1].AddFace(label);
                    subdivided.Edges[vertexChildEdgeArray[currentVertexIndex]].AddFace(label);
                    subdivided.Edges[vertexChildEdgeArray[localPreviousVertexIndex]].AddFace(label);
                    subdivided.Edges[edgeIndex2].AddFace(label);

                    // The parent is set again after construction to the top-level face worked out
                    // above.
                    var currentFace = new ClayKernel.Geometry.Face(vertexArray, edgesArray, source.Faces[oldFaceindex].Parent);
                    subdivided.Faces[label] = currentFace;
                    currentFace.Parent = parentFace;
                }
            }

            return subdivided;
        }

        /// <summary>Calculates the index of child-edge of a face.
        /// Each edge of a subdivided face is divided into two half edges;
        /// the half edge that touches the specified face vertex is returned.
        /// </summary>
        /// <param name="subdivided">Subdivided clay holding the half edges.</param>
        /// <param name="face">Source Clay face.</param>
        /// <param name="vertexPosition">Position of the vertex within the face.</param>
        /// <param name="edgePosition">Position of the edge within the face.</param>
        /// <returns>The index of the half edge that touches the vertex.</returns>
        private static int GetChildEdgeIndex(ClayKernel.Geometry.Clay subdivided, ClayKernel.Geometry.Face
            face, int vertexPosition,
            int edgePosition) {
            var edgeIndex = face.Edges[edgePosition] * 2;
            var clayEdge = subdivided.Edges[edgeIndex];

            if (clayEdge.I == face.Vertices[vertexPosition] ||
                clayEdge.J == face.Vertices[vertexPosition])
                return edgeIndex;
            return edgeIndex + 1;
        }

        /// <summary>Subdivides the edge and added alpha- and beta-subdivided edges to the subdivided clay.</summary>
        /// <param name="subdivided">Subdivided clay to be edited.</param>
        /// <param name="sourceEdge">Edge of the source clay to be subdivided.</param>
        /// <param name="sourceEdgeIndex">Index of edge in the source clay.</param>
        /// <param name="newEdgeIndex">Index of edge in by which the new alpha- and beta-subdivided edges will be stored in the Subdivided clay.</param>
        /// <param name="edgeVertexStartIndex">Offset by which the edge-vertices are to be saved in the index array of <see cref="T:ClayKernel.Geometry.Clay" />.
        /// </param>
        /// <param name="isFirstLevel">Parent-ness; if true, the source edge index is used as the parent of the new edge.</param>
        /// <param name="isAlpha">If true, alpha-subdivided; else, beta-subdivided.</param>
        private static void SplitEdge(ClayKernel.Geometry.Clay subdivided, ClayKernel.Geometry.Edge
            sourceEdge, int sourceEdgeIndex,
            int newEdgeIndex, int edgeVertexStartIndex, bool isFirstLevel, bool
                isAlpha = true) {
            // Create the subdivided clay-edge, and assign it the relevant vertex-indexes and index in the array it occurs in.
            if (isAlpha) {
                subdivided.Edges[newEdgeIndex] =
                    new ClayKernel.Geometry.Edge(sourceEdge.I, edgeVertexStartIndex + sourceEdgeIndex);
                subdivided.Vertices[sourceEdge.I].AddEdge(newEdgeIndex);
            } else {
                subdivided.Edges[newEdgeIndex] =
                    new ClayKernel.Geometry.Edge(sourceEdge.J, edgeVertexStartIndex + sourceEdgeIndex);
                subdivided.Vertices[sourceEdge.J].AddEdge(newEdgeIndex);
            }

            // Assign the Valance of the source edge and its crease level lowered by one to the new edge.
            subdivided.Edges[newEdgeIndex].SetValanceAndCrease(sourceEdge.Valance,
                sourceEdge.CreaseLevel - 1.0);

            // Attach the newly created edge to the edge-vertex of the source edge.
            subdivided.Vertices[edgeVertexStartIndex + sourceEdgeIndex].AddEdge(newEdgeIndex);
            // Later steps copy the parent stored at the first step, so every half edge traces back
            // to an edge of the first-level mesh.
            subdivided.Edges[newEdgeIndex].Parent =
                isFirstLevel ? sourceEdgeIndex : sourceEdge.Parent;
        }

        /// <summary>Focus and de-focus current subdivision level.</summary>
        /// <param name="baseClay">Current ClayMesh with which the current clay was created.</param>
        /// <param name="currentClay">Current clay which in which we need to focus on (or de-focus)</param>
        /// <param name="level">The current-level at which the current clay is subdivided.</param>
        /// <param name="targetLevel">The level at which the current clay is to shown in the editor.</param>
        /// <returns>Clay subdivided to the target level.</returns>
        internal static ClayKernel.Geometry.Clay SubdivideLevels(ClayKernel.Geometry.Clay baseClay,
            ClayKernel.Geometry.Clay currentClay, int level, int targetLevel) {
            if (level == targetLevel) return currentClay;
            // Going back to a coarser level cannot be undone in place, so it restarts from a copy
            // of the base clay.
            if (level > targetLevel) level = 0;
            if (level == 0) currentClay = new ClayKernel.Geometry.Clay(baseClay);
            // Crease levels are scaled for the steps still to run before any subdivision reads
            // them.
            currentClay.ScaleCreaseLevels(level, targetLevel);
            while (level < targetLevel)
                currentClay = SubdivideOnce(currentClay, level++);
            return currentClay;
        }

        /// <summary>Creates a placeholder subdivided clay for the levels of subdivision to be iterated to.</summary>
        /// <param name="source">Source clay.</param>
        /// <param name="level">The starting subdivision level.</param>
        /// <returns>Clay which will be used as a placeholder to subdivide the source clay on to.</returns>
        private static ClayKernel.Geometry.Clay CreatePlaceholder(ClayKernel.Geometry.Clay source, int
            level) {
            // The vertex total follows the index layout V + F + E. For a cube that is 8 + 6 + 12 =
            // 26.
            var vertexCount = source.Vertices.Length + source.Faces.Length +
                              source.Edges.Length;
            var edgeCount = 0;
            if (level == 0) {
                // At the first step faces can have any number of sides, so the sum of face sizes
                // is the number of child quads and of inner edges.
                for (var i = 0; i < source.Faces.Length; i++) edgeCount += source.Faces[i].Vertices.Length;
            } else {
                // After one step every face is a quad, so there are four children and four inner
                // edges per face.
                edgeCount = source.Faces.Length * 4;
            }

            // This is inner edges plus two half edges per source edge. For a cube: 24 + 24 = 48.
            var faceCount = edgeCount + source.Edges.Length * 2;
            return new ClayKernel.Geometry.Clay(edgeCount, vertexCount, faceCount);
        }

        #endregion

        /// <summary>Smooths out the current clay.</summary>
        /// <param name="clay">Clay subdivided till specified level.</param>
        /// <param name="level">Level of subdivision to smooth on.</param>
        internal static Point3f[] GetLimitPositions(ClayKernel.Geometry.Clay clay, int level) {
            var vertexIndices = new List<int>(clay.Vertices.Length);
            for (var index = 0; index < clay.Vertices.Length; index++) vertexIndices.Add(index);
            return GetLimitPositions(clay, level, vertexIndices);
        }

        /// <summary>Smooths out the specified vertices in current clay.</summary>
        /// <param name="clay">Clay subdivided till specified level.</param>
        /// <param name="level">Level of subdivision to smooth on.</param>
        /// <param name="vertexIndices">Vertex indexes to smoothen in the mesh.</param>
        internal static Point3f[] GetLimitPositions(ClayKernel.Geometry.Clay clay, int level,
            List<int> vertexIndices) {
            var result = new Point3f[vertexIndices.Count];
            var resultIndex = 0;
            foreach (var vertexIndex in vertexIndices) {
                // A vertex on any boundary edge takes the boundary rule. Every other vertex takes
                // the interior weights.
                var valence = TryGetBoundaryEdges(clay, vertexIndex, out var boundaryEdges);
                result[resultIndex++] = valence
                    ? ComputeBoundaryLimit(clay, vertexIndex, level, boundaryEdges)
                    : ComputeInteriorLimit(clay, vertexIndex, level);
            }

            return result;
        }

        /// <summary>Gathers the indexes of the boundary edges connected to a vertex.</summary>
        /// <param name="clay">Clay to perform edge-gathering in.</param>
        /// <param name="vertexIndex">Vertex index to gather the edge from.</param>
        /// <param name="boundaryEdges">All boundary edge indexes will be set in this output reference.</param>
        /// <returns>True if the list of Edge-index in the output has any element; else, False.</returns>
        private static bool TryGetBoundaryEdges(ClayKernel.Geometry.Clay clay, int vertexIndex,
            out List<int> boundaryEdges) {
            
            boundaryEdges = new List<int>();
            
            for (var index = 0; index < clay.Vertices[vertexIndex].CurrentEdges; index++) {
                if (clay.Edges[clay.Vertices[vertexIndex].Edges[
                    index]].FacesAdj == 1)
                    boundaryEdges.Add(clay.Vertices[vertexIndex].Edges[index]);
            }

            if (boundaryEdges.Count > 0) return true;
            return false;
        }

        /// <summary>Computes the location of a boundary vertex for specified vertex-index in the source.</summary>
        /// <param name="clay">Clay to perform vertex-computation in.</param>
        /// <param name="vertexIndex">Index of vertex to be calculated.</param>
        /// <param name="level">The amount of times the crease rule is applied to this vertex.</param>
        /// <param name="boundaryEdges">The boundary edge indexes of the vertex in the specified source.</param>
        private static Point3f ComputeBoundaryLimit(ClayKernel.Geometry.Clay clay, int
            vertexIndex, int level, List<int> boundaryEdges) {
            var oldVertex = clay.Vertices[vertexIndex];

            // Gathering information.
            var edgeVertexIndices = new int[boundaryEdges.Count];
            for (var i = 0; i < boundaryEdges.Count; i++) {
                var edge = clay.Edges[boundaryEdges[i]];
                // This is the far endpoint of each boundary edge.
                var index = edge.I != vertexIndex ? edge.I : edge.J;
                edgeVertexIndices[i] = index;
            }

            // The crease rule (1/8, 6/8, 1/8) is applied along the boundary,
            // using the two neighboring boundary vertices and the vertex itself.

            var p0 = clay.Vertices[edgeVertexIndices[0]].Location;
            var p1 = clay.Vertices[edgeVertexIndices[1]].Location;
            var p2 = oldVertex.Location;
            // With level 0 the loop does not run, and the vertex position is returned unchanged.
            for (var iter = 0; iter < level; iter++) {
                var x = CreaseStencil(p0.X, p1.X, p2.X);
                var y = CreaseStencil(p0.Y, p1.Y, p2.Y);
                var z = CreaseStencil(p0.Z, p1.Z, p2.Z);

                // Set up for next iteration.
                if (iter == level - 1)
                    return new Point3f(x, y, z);

                // Note: Since this is a subdivided edge,
                // we need p0, and p1 to go closer to p2.
                p0 = Point3fTools.Midpoint(p0, p2);
                p1 = Point3fTools.Midpoint(p1, p2);
                p2 = new Point3f(x, y, z);
            }

            return p2;
        }

        /// <summary>Calculates one coordinate of a crease vertex.</summary>
        /// <param name="neighbor0">Coordinate of the first neighboring boundary vertex.</param>
        /// <param name="neighbor1">Coordinate of the second neighboring boundary vertex.</param>
        /// <param name="center">Coordinate of the crease vertex.</param>
        /// <returns>Calculated coordinate for Crease movement.</returns>
        private static float CreaseStencil(float neighbor0, float neighbor1, float
            center) {
            // The weights 1/8, 1/8 and 6/8 sum to 1. For example, 0, 8 and 4 give (0 + 8 + 24) / 8
            // = 4.
            return (1 / 8f) * (neighbor0 + neighbor1 + 6 * center);
        }

        /// <summary>Computes the location of an interior vertex for specified vertex-index in the source.</summary>
        /// <param name="clay">Clay to perform vertex-computation in.</param>
        /// <param name="vertexIndex">Index of vertex to be calculated.</param>
        /// <param name="level">The amount of subdivision levels the weights are computed for.</param>
        private static Point3f ComputeInteriorLimit(ClayKernel.Geometry.Clay clay, int
            vertexIndex, int level) {
            var oldVertex = clay.Vertices[vertexIndex];

            var valence = (int) oldVertex.CurrentEdges;
            // Unless the vertex type is 0, the coefficients below use 4 in place of the real
            // valence.
            var adjacentVertexCount = (int) oldVertex.TypeInPrimitive == 0 ? valence : 4;

            List<Tuple<Point3f, float>> edgeNeighbors;
            List<Tuple<Point3f, float>> faceVertices;
            GatherNeighbors(clay, vertexIndex, valence,
                out var faceCount,
                out edgeNeighbors,
                out faceVertices,
                out var faceWeightSum
            );

            // Sum the weighted contributions of:
            // a) the vertices of the adjacent faces,
            // b) the neighboring vertices along the edges,
            // c) the old vertex.
            Point3f sumVert;
            sumVert = default(Point3f);

            // At level 1 the three sums reproduce one Catmull-Clark step. For a regular quad
            // vertex (n = 4, four faces) that is 1/64 for each diagonal, 3/32 for each edge
            // neighbour and 9/16 for the vertex, which sum to 1.
            AccumulateFaceVertices(level, valence, adjacentVertexCount, faceCount, faceVertices, ref sumVert);
            AccumulateEdgeNeighbors(level, valence, adjacentVertexCount, faceCount, edgeNeighbors, ref sumVert);
            AccumulateOldVertex(level, valence, adjacentVertexCount, faceCount, faceWeightSum,
                oldVertex, ref sumVert);
            return sumVert;
        }

        private static void GatherNeighbors(ClayKernel.Geometry.Clay clay, int vertexIndex,
            int valence, out int faceCount, out List<Tuple<Point3f, float>> edgeNeighbors, out List<Tuple<Point3f, float>> faceVertices,
            out float faceWeightSum) {
            var neighborEdge = clay.Vertices[vertexIndex].Edges;

            faceCount = 0;
            faceWeightSum = 0;
            edgeNeighbors = new List<Tuple<Point3f, float>>();
            faceVertices = new List<Tuple<Point3f, float>>();
            var visitedFaces = new BitArray(clay.Faces.Length, false);
            for (var index = 0; index < valence; index++) {
                var edge = clay.Edges[neighborEdge[index]];
                var neighborVertindx = edge.I != vertexIndex ? edge.I : edge.J;
                // This reads Faces[1], so every edge of the vertex must have two faces. Boundary
                // vertices are routed to the boundary rule before reaching this point.
                var clayFace0 = clay.Faces[edge.Faces[0]];
                var clayFace1 = clay.Faces[edge.Faces[1]];
                // The face weight is 1 over the face size, so 1/4 for a quad.
                var face0avg = 1f / clayFace0.Vertices.Length;
                var face1avg = 1f / clayFace1.Vertices.Length;

                edgeNeighbors.Add(new Tuple<Point3f, float>(clay.Vertices[neighborVertindx].Location,
                    face0avg + face1avg));

                // Each face shares two edges with the vertex. The bit set keeps it from being
                // counted or sampled twice.
                if (!visitedFaces[edge.Faces[0]]) {
                    visitedFaces[edge.Faces[0]] = true;
                    faceWeightSum += face0avg;
                    faceVertices.AddRange(GetFaceDiagonals(clay, clayFace0, vertexIndex, face0avg));
                    faceCount++;
                }

                if (!visitedFaces[edge.Faces[1]]) {
                    visitedFaces[edge.Faces[1]] = true;
                    faceWeightSum += face1avg;
                    faceVertices.AddRange(GetFaceDiagonals(clay, clayFace1, vertexIndex, face1avg));
                    faceCount++;
                }
            }

        }

        private static List<Tuple<Point3f, float>> GetFaceDiagonals(ClayKernel.Geometry.Clay clay, ClayKernel.Geometry.Face face, int
            vertexIndex, float weight) {
            var uniqueVertexLocations = new List<Tuple<Point3f, float>>();

            for (var index = 0; index < face.Vertices.Length; index++) {
                // Only face corners that are neither this vertex nor one of its edge neighbours
                // are kept. For a quad that is the single opposite corner.
                if (IsDiagonalVertex(clay, vertexIndex, face.Vertices[index]))
                    uniqueVertexLocations.Add(new Tuple<Point3f, float>(clay.Vertices[face.Vertices[index]].Location,
                        weight));
            }

            return uniqueVertexLocations;
        }

        private static bool IsDiagonalVertex(ClayKernel.Geometry.Clay clay, int vertexIndex,
            int candidateIndex) {
            if (candidateIndex == vertexIndex) return false;
            var neighborEdge = clay.Vertices[vertexIndex].Edges;

            for (var index = 0; index < neighborEdge.Length; index++) {
                var edge = clay.Edges[neighborEdge[index]];
                var neighborVertindx = edge.I != vertexIndex ? edge.I : edge.J;
                if (candidateIndex == neighborVertindx)
                    return false;
            }

            return true;
        }

        private static void AccumulateFaceVertices(int level, int valence, int
            adjacentCount, int faceCount, List<Tuple<Point3f, float>> faceVertices, ref Point3f
            sum) {
            // At level 1 each face corner gets w / (F·n). For quads with n = F = 4 that is (1/4) /
            // 16 = 1/64.
            var N = faceCount * valence;
            for (var i = 0; i < faceVertices.Count; i++) {
                float weight;
                var neighbors = faceVertices[i];
                if (level == 1) {
                    weight = neighbors.Item2 / N;
                } else {
                    // For deeper levels, the coefficients for level − 1 carry the step before this
                    // one.
                    var faceTerm = neighbors.Item2 * FaceCoefficient(level - 1, valence,
                        faceCount, adjacentCount);

                    var edgeTerm = 0.5f * neighbors.Item2 * EdgeCoefficient(level - 1, valence,
                        faceCount, adjacentCount);
                    
                    weight = neighbors.Item2 / N * VertexCoefficient(level - 1, valence,
                        faceCount, adjacentCount) + edgeTerm + faceTerm;
                }
                sum = Point3fTools.Add(sum, Point3fTools.Scale(neighbors.Item1, weight));
            }
        }

        private static void AccumulateEdgeNeighbors(int level, int valence, int
            adjacentCount, int faceCount, List<Tuple<Point3f, float>> edgeNeighbors, ref Point3f
            sum) {
            for (var i = 0; i < edgeNeighbors.Count; i++) {
                float weight;
                var neighbors = edgeNeighbors[i];
                if (level == 1) {
                    // At level 1 this is (w / F + 1/n) / n. With w = 1/2, F = 4 and n = 4 that
                    // gives (1/8 + 1/4) / 4 = 3/32.
                    weight = (neighbors.Item2 / faceCount + 1.0f / valence) / valence;
                } else {
                    var faceTerm = neighbors.Item2 * FaceCoefficient(level - 1, valence, faceCount,
                        adjacentCount);
                    var edgeTerm = (0.5f * neighbors.Item2 + 0.25f) * EdgeCoefficient(level - 1, valence, faceCount,
                        adjacentCount);
                    weight = (neighbors.Item2 / (faceCount * valence) + 1.0f / (valence * valence)) * VertexCoefficient(level - 1, valence, faceCount,
                                 adjacentCount) + edgeTerm + faceTerm;
                }
                sum.X += neighbors.Item1.X * weight;
                sum.Y += neighbors.Item1.Y * weight;
                sum.Z += neighbors.Item1.Z * weight;
            }
        }

        private static void AccumulateOldVertex(int level, int valence, int
                adjacentCount, int faceCount, float
                faceWeightSum, ClayKernel.Geometry.Vertex oldVertex, ref Point3f
                sum) {
            float weight;
            if (level == 1)
                weight = faceWeightSum / (faceCount * valence) + 1.0f - 2.0f / valence;
            else {
                var faceTerm = faceWeightSum * FaceCoefficient(level - 1,
                    valence, faceCount,
                    adjacentCount);
                var edgeTerm = (0.5f * faceWeightSum + 0.25f * faceCount) * EdgeCoefficient(
                                                             level - 1,
                                                             valence,
                                                             faceCount, adjacentCount);
                weight = (faceWeightSum / (faceCount * valence) + 1.0f - 2.0f / valence) *
                         VertexCoefficient(level - 1, valence, faceCount,
                             adjacentCount) + edgeTerm + faceTerm;
            }

            var p = Point3fTools.Scale(oldVertex.Location, weight);
            sum = Point3fTools.Add(sum, p);
        }

        private static float EdgeCoefficient(int level, int valence, int
                faceCount,
                int adjacentCount) {
            // Compute the sum of the ancestor coefficients from above
            // using a recursive expression.
            // Level i coefficients can be expressed as k^i scaled and
            // summed element-wise, such that they sum to one.
            // This can be expressed recursively, i.e k^i+1 = S k^i.
            if (level <= 1)
                return 0.5f / (faceCount * adjacentCount) + 1.0f / (valence * adjacentCount);
            var vertexTerm = (0.5f / (faceCount * adjacentCount) + 1.0f /
                                                     (valence *
                                                      adjacentCount)) *
                                                    VertexCoefficient(level - 1, valence, faceCount,
                                                        adjacentCount);
            var edgeTerm = 0.5f * EdgeCoefficient(level - 1, valence,
                faceCount, adjacentCount);
            var faceTerm = 0.5f *
                                                   FaceCoefficient(level - 1, valence,
                                                       faceCount, adjacentCount);

            return vertexTerm + edgeTerm + faceTerm;
        }

        private static float FaceCoefficient(int level, int valence, int
                faceCount, int adjacentCount) {
            if (level <= 1) return 0.25f / (faceCount * adjacentCount);
            var vertexTerm = 0.25f / (faceCount * adjacentCount) *
                                                   VertexCoefficient(level - 1, valence,
                                                       faceCount, adjacentCount);
            var edgeTerm = 0.125f * EdgeCoefficient(level - 1, valence,
                faceCount, adjacentCount);
            var faceTerm = 0.25f *
                                                   FaceCoefficient(level - 1, valence,
                                                       faceCount, adjacentCount);

            return vertexTerm + edgeTerm + faceTerm;
        }

        private static float VertexCoefficient(int level, int valence, int
            faceCount, int adjacentCount) {
            if (level <= 1)
                return (valence - 1.75f) / adjacentCount;
            var vertexTerm = (valence - 1.75f) / adjacentCount *
                                                   VertexCoefficient(level - 1, valence,
                                                       faceCount,
                                                       adjacentCount);
            var edgeTerm = 0.375f * faceCount * EdgeCoefficient(level - 1,
                                                      valence, faceCount,
                                                      adjacentCount);
            var faceTerm = 0.25f * faceCount *
                                                   FaceCoefficient(level - 1, valence,
                                                       faceCount, adjacentCount);

            return vertexTerm + edgeTerm + faceTerm;
        }

        public enum VertexRole {
            /// <summary>
            /// The values match the marked-edge counts stored in ComputeEdgePoints: 0, 1, 2 and 3.
            /// </summary>
            Smooth = 0,
            Crease = 1,
            Corner = 2,
            Dart = 3
        }
    }
}
