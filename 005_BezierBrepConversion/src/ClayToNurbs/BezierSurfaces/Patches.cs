/*
 * Builds one Bezier control net per patch from a grid of vertices on a refined Clay mesh, then
 * adjusts the nets so that neighbouring patches meet smoothly. BuildPatch walks quad faces of the
 * refined mesh to collect a square grid of vertex indices and thins it to a (Degree + 1)-square
 * sample grid. It turns the grid a quarter at a time while both of its first two corners are new
 * vertices, then solves for control points that interpolate those samples, using the inverse
 * Bernstein matrix that the Degree setter keeps. While it builds, each patch registers its four
 * sides against the original-mesh edges they run along, so each edge records up to two patches,
 * with the side number and direction each uses. ProcessMesh runs after all patches are built: it
 * first lines up control points across shared smooth edges, then moves the corner point at each
 * non-crease vertex of valence 3 or 4 onto a plane fitted to the neighbouring points.
 */
using System;
using System.Collections.Generic;
using ClayKernel.Geometry;
using Rhino.Geometry;
using Rhino.Geometry.Intersect;


namespace ClayToNurbs.BezierSurfaces
{
    public class Patches
    {
        /// <summary>
        /// Records which patches run along one original-mesh edge: slot 0 holds the first patch
        /// registered and slot 1 the second. For each slot, Sides gives the side number 0..3 (0
        /// first row, 1 last column, 2 last row, 3 first column) and Orientations is +1 when the
        /// patch walks that side from the lower to the higher original vertex index, -1 otherwise.
        /// </summary>
        private class PatchConnection
        {
            /// <summary>
            /// Starts at 0, is 1 after construction and 2 once AddLink has run; slot 1 is only read
            /// when this exceeds 1.
            /// </summary>
            internal int UseCount;
            internal readonly int[] PatchIndices;
            internal readonly int[] Orientations;
            internal readonly int[] Sides;

            internal PatchConnection(int patchIndex, int orientation, int side)
            {
                PatchIndices = new int[2];
                PatchIndices[0] = patchIndex;
                Orientations = new int[2];
                Orientations[0] = orientation;
                Sides = new int[2];
                Sides[0] = side;
                UseCount++;
            }

            internal void AddLink(int patchIndex, int orientation, int side)
            {
                PatchIndices[1] = patchIndex;
                Orientations[1] = orientation;
                Sides[1] = side;
                UseCount++;
            }
        }

        /// <summary>
        /// One list per patch id, row-major with (Degree + 1)^2 points at index row * (Degree + 1)
        /// + column; patches never built stay null. ProcessMesh edits these lists in place.
        /// </summary>
        public List<Point3d>[] ControlPoints;
        /// <summary>
        /// Indexed by edge id of the original clay; null for edges on which no patch side was
        /// registered.
        /// </summary>
        private readonly PatchConnection[] _edgeConnections;
        private int _degree;
        /// <summary>
        /// After RegetBasis this holds the inverse of the Bernstein sample matrix, not the sample
        /// matrix itself; _mGtdT is its transpose.
        /// </summary>
        private Matrix _mGtd;
        private Matrix _mGtdT;

        internal Patches(int patchCount, int edgeCount, int degree)
        {
            _edgeConnections = new PatchConnection[edgeCount];
            ControlPoints = new List<Point3d>[patchCount];
            // Assigned through the property so the basis matrices exist before any patch is built.
            Degree = degree;
        }

        internal int Degree
        {
            get { return _degree; }
            set
            {
                // Only the matrices are recomputed; nets already stored in ControlPoints keep the
                // old degree's layout.
                _degree = value;
                RegetBasis();
            }
        }

        /// <summary>
        /// Uses the first two vertices of refined face faceId as the first grid edge. When the walk
        /// yields nothing, it returns and leaves ControlPoints[pId] untouched. With registerSides
        /// false, the surface is built but never entered in the edge connections, so ProcessMesh
        /// neither aligns its sides nor moves its corners.
        /// </summary>
        internal void BuildPatch(Clay clay, Clay refinedClay, int faceId, int level, int pId,
            bool registerSides = true)
        {
            var v0 = refinedClay.Faces[faceId].Vertices[0];
            var v1 = refinedClay.Faces[faceId].Vertices[1];
            var iStride = GetIsocurveStride(refinedClay, v0, v1, faceId, level);

            if (iStride == null || iStride.Count == 0) return;

            var ctrlPtIndices = UniqueBezierInd(iStride, level);
            // Indices below the original clay's vertex count are treated as original vertices,
            // which FindEdge in RegisterSides needs at a side's first corner.
            ctrlPtIndices = DeRational(ctrlPtIndices, clay.Vertices.Length);
            if (ctrlPtIndices.Length == 0) return;

            BuildSurface(refinedClay, ctrlPtIndices, pId);
            if (registerSides)
                RegisterSides(clay, ctrlPtIndices, pId);
        }

        private int[] DeRational(int[] ctrlPtIndices, int orgVertexCount)
        {
            // When both index 0 and index Degree are new vertices, BpGetQtr turns the grid a
            // quarter and the check repeats; the result is the first orientation in which at least
            // one of them is an original vertex.
            if (ctrlPtIndices[0] >= orgVertexCount && ctrlPtIndices[Degree] >= orgVertexCount)
            {
                var qtrControlPts = BpGetQtr(ctrlPtIndices);
                return DeRational(qtrControlPts, orgVertexCount);
            }
            return ctrlPtIndices;
        }

        /// <summary>
        /// Reorders the grid column by column, starting from index degree-col in each column.
        /// </summary>
        private int[] BpGetQtr(int[] pts)
        {
            // Output position col * (Degree + 1) + row takes the point at that row and column
            // Degree - col, which turns the grid a quarter. For degree 2, input 0..8 becomes
            // 2,5,8,1,4,7,0,3,6, so the old index Degree lands at 0 and the old last index lands
            // at Degree.
            var tempPts = new int[pts.Length];
            var k = 0; //counter
            for (var col = 0; col < Degree + 1; col++)
            {
                var start = Degree - col;
                for (var row = 0; row < Degree + 1; row++)
                {
                    var ind = start + (Degree + 1) * row;
                    tempPts[k++] = pts[ind];
                }
            }
            return tempPts;
        }

        /// <summary>
        /// Collects the (n+1) x (n+1) refined vertex indices row by row, where n is 2^level for a
        /// level of at least 1. Each inner call adds two rows of n+1 points and moves v0, v1 and
        /// faceId two rows up, so n/2 calls give n rows. The top row is then v0 plus the n points
        /// from GetIsocurveBorder. For level 2, n = 4: two calls give 20 indices, and the top row
        /// brings the total to 25.
        /// </summary>
        private List<int> GetIsocurveStride(Clay refinedClay, int v0, int v1, int faceId, int level)
        {
            var n = 2;
            for (var j = 1; j < level; j++)
                n *= 2;
            var controlPoints = new List<int>();
            for (var i = 0; i < n; i += 2)
                controlPoints.AddRange(GetIsocurveStride(refinedClay, ref v0, ref v1, ref faceId, n));
            // v2 is the second point of the last row added, the vertex directly below v1.
            var v2 = controlPoints[controlPoints.Count - n]; //look behind
            controlPoints.Add(v0);
            // After the last inner call, faceId is the face beyond the top row; crossing v0-v1
            // again returns to the quad just below, which GetIsocurveBorder starts from.
            faceId = FindFaceAcross(refinedClay, v0, v1, faceId);
            controlPoints.AddRange(GetIsocurveBorder(refinedClay, v1, v2, faceId, n));
            return controlPoints;
        }

        /// <summary>
        /// Walks rightward along the top row. Each step crosses the vertical edge from the lower to
        /// the upper vertex into the next quad and adds that quad's upper far vertex. The result
        /// holds iter points, v1 included.
        /// </summary>
        private IEnumerable<int> GetIsocurveBorder(Clay refinedClay, int v1, int v2, int faceId, int iter)
        {
            var controlPoints = new List<int> { v1 };
            faceId = FindFaceAcross(refinedClay, v2, v1, faceId);
            var pts = FacePoints(refinedClay, v2, v1, faceId);
            controlPoints.Add(pts[1]);
            for (var i = 2; i < iter; i++)
            {
                faceId = FindFaceAcross(refinedClay, pts[0], pts[1], faceId);
                pts = FacePoints(refinedClay, pts[0], pts[1], faceId);
                controlPoints.Add(pts[1]);
            }
            return controlPoints;
        }

        /// <summary>
        /// Walks one strip of quads, starting with quad faceId whose lower edge is v0-v1, and
        /// returns the strip's lower row followed by its upper row, with iter + 1 points each. On
        /// return, v0 and v1 are the first edge two rows higher and faceId is the quad above that
        /// edge, ready for the next call.
        /// </summary>
        private IEnumerable<int> GetIsocurveStride(Clay refinedClay, ref int v0, ref int v1, ref int faceId,
            int iter)
        {
            var controlPoints = new List<int> { v0, v1 };
            var pts = FacePoints(refinedClay, v0, v1, faceId);
            // Collects the strip's upper row, which is appended after the lower row at the end.
            var controlPoints0 = new List<int> { pts[0], pts[1] };
            var pts0 = pts[0];
            var pts1 = pts[1];
            var faceId0 = faceId;
            // With pts[0] set to v1, pts becomes the shared vertical edge of the first quad; the
            // loop crosses it into the next quad, whose FacePoints give the next lower and upper
            // vertex.
            pts[0] = v1; //shift the points
            for (var i = 0; i < iter - 1; i++)
            {
                faceId = FindFaceAcross(refinedClay, pts[0], pts[1], faceId);
                pts = FacePoints(refinedClay, pts[0], pts[1], faceId);
                controlPoints.Add(pts[0]);
                controlPoints0.Add(pts[1]);
            }

            // Crossing the first quad's upper edge and reading the far points of that quad gives
            // the vertices two rows above the starting v0 and v1.
            faceId = FindFaceAcross(refinedClay, pts0, pts1, faceId0);
            pts = FacePoints(refinedClay, pts0, pts1, faceId);
            v0 = pts[0];
            v1 = pts[1];
            // Steps into the quad above the new v0-v1 edge, which is the starting face the next
            // call expects.
            faceId = FindFaceAcross(refinedClay, v0, v1, faceId);
            controlPoints.AddRange(controlPoints0);
            return controlPoints;
        }

        //the face on the other side of the edge v0-v1
        private int FindFaceAcross(Clay refinedClay, int v0, int v1, int faceId)
        {
            // Searches v0's edges for one that ends at v1 and returns its other face; when no such
            // edge exists, faceId comes back unchanged.
            var vertex = refinedClay.Vertices[v0];
            var vEdges = vertex.Edges;
            for (var w = 0; w < vertex.CurrentEdges; w++)
            {
                var edge = refinedClay.Edges[vEdges[w]];
                if (edge.I == v1 || edge.J == v1)
                {
                    faceId = edge.Faces[0] == faceId ? edge.Faces[1] : edge.Faces[0];
                    break;
                }
            }
            return faceId;
        }

        /// <summary>
        /// Returns the face's two vertices other than v0 and v1, ordered so that indices[0] shares
        /// an edge with v0. On a quad, v0, v1, indices[1] and indices[0] then go round the face. A
        /// face with only one other vertex leaves indices[1] at 0.
        /// </summary>
        private int[] FacePoints(Clay refinedClay, int v0, int v1, int faceId)
        {
            var face = refinedClay.Faces[faceId];

            var indices = new int[2];
            var c = 0;
            foreach (var vId in face.Vertices)
            {
                if (vId == v0 || vId == v1) continue;
                indices[c++] = vId;
            }

            var vertex = refinedClay.Vertices[v0];
            var vEdges = vertex.Edges;
            int w = 0, fn = indices[0];
            for (; w < vertex.CurrentEdges; w++)
            {
                var edge = refinedClay.Edges[vEdges[w]];
                if (edge.I == fn || edge.J == fn) break;
            }

            // The loop only runs to the end when the first candidate has no edge to v0, and then
            // the two candidates are swapped.
            if (w == vertex.CurrentEdges)
            {
                indices[0] = indices[1];
                indices[1] = fn;
            }

            return indices;
        }

        private void RegisterSides(Clay clay, int[] ctrlPtIndices, int pId)
        {
            // Walks the grid boundary corner to corner: side 0 is the first row from 0 to Degree,
            // side 1 the last column down to the last index, side 2 the last row back to last -
            // Degree, and side 3 the first column back to 0. For degree 3 the corners are 0, 3, 15
            // and 12.
            var last = (_degree + 1) * (_degree + 1) - 1;
            AddConnection(clay, ctrlPtIndices[0], ctrlPtIndices[_degree], pId, 0);
            AddConnection(clay, ctrlPtIndices[_degree], ctrlPtIndices[last], pId, 1);
            AddConnection(clay, ctrlPtIndices[last], ctrlPtIndices[last - _degree], pId, 2);
            AddConnection(clay, ctrlPtIndices[last - _degree], ctrlPtIndices[0], pId, 3);
        }

        private void AddConnection(Clay clay, int va, int vb, int pId, int side)
        {
            var edgeId = FindEdge(clay, va, vb);
            // Orientation +1 means this patch traverses the side from the lower to the higher
            // vertex index; SideIndices and SetSidePoints use it so that both patches list a
            // shared side in the same order.
            var orientation = va < vb ? 1 : -1;
            // A side whose ends are not joined by an edge of the original clay registers nothing.
            if (edgeId == -1)
                return;
            if (_edgeConnections[edgeId] == null)
            {
                _edgeConnections[edgeId] = new PatchConnection(pId, orientation, side);
                return;
            }
            // A second patch on the same edge fills slot 1.
            _edgeConnections[edgeId].AddLink(pId, orientation, side);
        }

        private int FindEdge(Clay clay, int va, int vb)
        {
            // Indices at or beyond the original vertex count exist only in the refined clay and
            // have no original edge.
            if (va >= clay.Vertices.Length)
                return -1;
            var vertex = clay.Vertices[va];
            for (var i = 0; i < vertex.CurrentEdges; i++)
            {
                var edge = clay.Edges[vertex.Edges[i]];
                if (edge.I == vb || edge.J == vb)
                    return vertex.Edges[i];
            }
            return -1;
        }

        private void RegetBasis()
        {
            // q becomes Degree!, e.g. 6 for degree 3, which is the numerator of the binomial
            // coefficient in ComputeBezierBlend.
            var q = 1;
            for (var k = 2; k <= _degree; k++)
                q *= k;
            _mGtd = ComputeMatrix(q);
            var inverse = _mGtd.Duplicate();
            // Tries a 1e-24 zero tolerance first; on failure it repeats with 1e-12 on a fresh
            // copy, since Invert works on the matrix itself.
            if (!inverse.Invert(1e-24))
            {
                inverse = _mGtd.Duplicate();
                inverse.Invert(1e-12);
            }
            _mGtd = inverse.Duplicate();
            _mGtdT = inverse.Duplicate();
            _mGtdT.Transpose();
        }

        /// <summary>
        /// Row i samples every Bernstein basis function at u = i / Degree, so a row times the
        /// control points gives the surface at that evenly spaced parameter. For degree 2 the rows
        /// are [1,0,0], [0.25,0.5,0.25] and [0,0,1], and the inverse is [1,0,0], [-0.5,2,-0.5],
        /// [0,0,1].
        /// </summary>
        private Matrix ComputeMatrix(int q)
        {
            var dp = _degree + 1;
            var result = new Matrix(dp, dp);
            for (var i = 0; i < dp; i++)
            {
                var ui = (double)i / _degree;
                for (var k = 0; k < dp; k++)
                    result[i, k] = ComputeBezierBlend(ui, k, _degree, q);
            }
            return result;
        }

        //picks the (degree + 1)^2 control point indices out of the vertex grid
        private int[] UniqueBezierInd(List<int> ctrlPtIndices, int level)
        {
            // Takes every delta-th column and row of the grid, which is 2^level + 1 wide, with
            // delta = 2^level / Degree. For level 2 and degree 2, width 5 and delta 2 pick rows
            // and columns 0, 2 and 4, nine indices. The picks fill the (Degree + 1)^2 array
            // exactly only when Degree divides 2^level.
            var qtrDegPlus1Squared = ((_degree + 1) * (_degree + 1));
            var sqrtQtrDeg = (int)Math.Pow(2, level) + 1;
            // Returns null when the walk produced fewer indices than the full grid.
            if (ctrlPtIndices.Count < sqrtQtrDeg * sqrtQtrDeg)
                return null;
            var qtrBezierControlPointInd = new int[qtrDegPlus1Squared];
            var delta = (sqrtQtrDeg - 1) / _degree;
            var k = 0;
            for (var dv = 0; dv < sqrtQtrDeg; dv += delta)
                for (var du = 0; du < sqrtQtrDeg; du += delta)
                {
                    qtrBezierControlPointInd[k++] = ctrlPtIndices[du + dv * sqrtQtrDeg];
                }

            return qtrBezierControlPointInd;
        }

        /// <summary>
        /// Gathers sample locations in the same row-major order as the indices and solves them into
        /// ControlPoints[pId]. The return value only reflects whether the ControlPoints array
        /// itself exists and is non-empty.
        /// </summary>
        internal bool BuildSurface(Clay refinedClay, int[] ctrlPtIndices, int pId)
        {
            var ctrlpts = new Point3d[ctrlPtIndices.Length];
            for (var i = 0; i < ctrlPtIndices.Length; i++)
                ctrlpts[i] = refinedClay.Vertices[ctrlPtIndices[i]].Location;

            this.QtrBezierPatch(ctrlpts, pId);
            if (ControlPoints == null || ControlPoints.Length == 0)
                return false;
            return true;
        }

        /// <summary>
        /// Computes the control net P = Ginv * Q * Ginv^T, where Q is the square sample grid, so
        /// the Bezier surface passes through each sample at parameters (i/Degree, j/Degree). The
        /// first loop forms Ginv * Q per coordinate; the second multiplies by the transpose. In one
        /// direction with degree 2, samples 0, 1, 0 give control values 0, 2, 0, since -0.5*0 + 2*1
        /// - 0.5*0 = 2.
        /// </summary>
        private void QtrBezierPatch(Point3d[] qtrBezierPts, int pId)
        {
            var bezierControlPoints = new List<Point3d>();
            var dp = _degree + 1;
            var matrixX = new Matrix(dp, dp);
            var matrixY = new Matrix(dp, dp);
            var matrixZ = new Matrix(dp, dp);

            for (var i = 0; i < dp; i++)
            {
                for (var j = 0; j < dp; j++)
                {
                    matrixX[i, j] = 0;
                    matrixY[i, j] = 0;
                    matrixZ[i, j] = 0;
                    for (var k = 0; k < dp; k++)
                    {
                        // Row k, column j of the sample grid, in the input array's row-major
                        // order.
                        var controlPt = qtrBezierPts[dp * k + j];

                        matrixX[i, j] = matrixX[i, j] + _mGtd[i, k] * controlPt.X;

                        matrixY[i, j] = matrixY[i, j] + _mGtd[i, k] * controlPt.Y;

                        matrixZ[i, j] = matrixZ[i, j] + _mGtd[i, k] * controlPt.Z;
                    }
                }
            }
            //multiplication of results times transpose(gtd)
            for (var i = 0; i < dp; i++)
            {
                for (var j = 0; j < dp; j++)
                {
                    var pt = new Point3d();
                    for (var k = 0; k < dp; k++)
                    {
                        pt.X = pt.X + matrixX[i, k] * _mGtdT[k, j];
                        pt.Y = pt.Y + matrixY[i, k] * _mGtdT[k, j];
                        pt.Z += matrixZ[i, k] * _mGtdT[k, j];
                    }
                    bezierControlPoints.Add(pt);
                }
            }
            // Replaces any earlier net stored for this patch id.
            ControlPoints[pId] = bezierControlPoints;
        }

        /// <summary>
        /// Bernstein basis n!/(i!(n-i)!) (1-u)^(n-i) u^i, with q supplying n!. For n = 2, i = 1 and
        /// u = 0.5: 2/(1*1) * 0.5 * 0.5 = 0.5.
        /// </summary>
        private double ComputeBezierBlend(double u, int i, int n, int q)
        {
            var bi = 1;
            var bnmi = 1;
            for (var k = 2; k <= i; k++)
                bi *= k;
            for (var k = 2; k <= n - i; k++)
                bnmi *= k;
            var uOnei = (1.0 - u);
            return System.Math.Pow(uOnei, n - i) * System.Math.Pow(u, i) * q / (bi * bnmi);
        }

        /// <summary>
        /// Side alignment runs before the corner step, so corners are fitted to neighbours that are
        /// already aligned. Edges with a positive crease level or a single adjacent face keep their
        /// side points, and vertices touching any crease edge keep their corners. Edge ids from
        /// _edgeConnections index orgClay.Edges directly.
        /// </summary>
        internal void ProcessMesh(Clay orgClay)
        {
            var creaseVertices = new HashSet<int>();
            foreach (var edge in orgClay.Edges)
            {
                if (edge.CreaseLevel <= 0) continue;
                creaseVertices.Add(edge.I);
                creaseVertices.Add(edge.J);
            }
            for (var edgeId = 0; edgeId < _edgeConnections.Length; edgeId++)
            {
                var edge = orgClay.Edges[edgeId];
                if (edge.CreaseLevel > 0 || edge.FacesAdj == 1) continue;
                AlignSharedSide(edgeId);
            }
            for (var v = 0; v < orgClay.Vertices.Length; v++)
            {
                if (creaseVertices.Contains(v)) continue;
                ExtendVertexCreaseLine(orgClay, v);
            }
        }

        /// <summary>
        /// For each edge at v, takes the control point next to the corner along that edge in the
        /// edge's first patch, fits a plane to these points, projects the current corner onto it,
        /// and writes the result as the corner of every patch around v.
        /// </summary>
        private void ExtendVertexCreaseLine(Clay orgClay, int v)
        {
            var vertex = orgClay.Vertices[v];
            if (vertex.CurrentEdges > 4) return;
            var points = new List<Point3d>();
            var edgeId = vertex.Edges[0];
            var edge = orgClay.Edges[edgeId];
            var connection = _edgeConnections[edgeId];
            // Tells FirstOrderAdjPoint and FirstOrderPoint which end of the side is v; their
            // tables pair true with the side end that has the lower original vertex index, which
            // is the start of the side when the orientation is positive.
            var firstOrderId = v == edge.I;
            var ptN1 = FirstOrderAdjPoint(connection, firstOrderId);
            points.Add(ptN1);

            for (var i = 1; i < vertex.CurrentEdges; i++)
            {
                edgeId = vertex.Edges[i];
                edge = orgClay.Edges[edgeId];
                firstOrderId = edge.I == v;
                connection = _edgeConnections[edgeId];
                ptN1 = FirstOrderAdjPoint(connection, firstOrderId);
                points.Add(ptN1);
            }

            // With fewer than three edges there is no plane to fit.
            if (points.Count < 3)
                return;
            // connection and firstOrderId still refer to the last edge of the loop here, and the corner is
            // taken from that edge's first patch.
            var corner = FirstOrderPoint(connection, firstOrderId);
            Plane plane;
            // With four neighbours, the plane goes through their centroid with its normal toward
            // the corner, so the projection below lands exactly on the centroid: neighbours
            // (±1,0,0) and (0,±1,0) with corner (0,0,0.5) move the corner to the origin. With
            // three, the plane passes through them and the corner drops perpendicularly onto it.
            if (points.Count > 3)
            {
                var centroid = new Point3d();
                foreach (var p in points)
                    centroid += p;
                centroid /= points.Count;
                var normal = corner - centroid;
                // A corner already at the centroid leaves no normal direction, and nothing
                // changes.
                if (normal.Length < 1e-12)
                    return;
                plane = new Plane(centroid, normal);
            }
            else
                plane = new Plane(points[0], points[1], points[2]);
            // LinePlane gives a parameter on the unbounded line along the plane normal, so the hit
            // is the perpendicular foot of the corner.
            var vLine = new Line(corner, plane.Normal);
            double t;
            if (!Intersection.LinePlane(vLine, plane, out t))
                return;
            corner = vLine.PointAt(t);
            var visitedPatches = new HashSet<int>();
            for (var i = 0; i < vertex.CurrentEdges; i++)
            {
                edgeId = vertex.Edges[i];
                edge = orgClay.Edges[edgeId];
                firstOrderId = edge.I == v;
                connection = _edgeConnections[edgeId];
                var indices = connection.PatchIndices;
                var index = indices[0];
                if (!visitedPatches.Contains(index))
                {
                    // The patch id is used directly as an index into orgClay.Faces, so here patch
                    // ids must match original face ids.
                    var isTriangle = orgClay.Faces[index].Vertices.Length == 3;
                    CornerRelocate(connection, 0, firstOrderId, corner, isTriangle);
                    visitedPatches.Add(index);
                }
                if (connection.UseCount > 1)
                {
                    index = indices[1];
                    if (!visitedPatches.Contains(index))
                    {
                        var isTriangle = orgClay.Faces[index].Vertices.Length == 3;
                        CornerRelocate(connection, 1, firstOrderId, corner, isTriangle);
                        visitedPatches.Add(index);
                    }
                }
                // Stops once as many distinct patches as edges at v have been moved.
                if (visitedPatches.Count == vertex.CurrentEdges)
                    break;
            }
        }

        /// <summary>
        /// Writes corner into the slot-iOrder patch at its corner at v, using the same side and
        /// orientation table as FirstOrderPoint; the list in ControlPoints changes in place.
        /// </summary>
        private void CornerRelocate(PatchConnection connection, int iOrder, bool firstOrderId, Point3d corner,
            bool isTriangle)
        {
            var ptsA = ControlPoints[connection.PatchIndices[iOrder]];
            var side = connection.Sides[iOrder];
            var orientation = connection.Orientations[iOrder];
            //the patch's index on the control boxes
            var cornerIndex = -1;
            switch (side)
            {
            case 0:
                if (orientation > 0)
                    cornerIndex = firstOrderId ? 0 : _degree;
                else
                    cornerIndex = firstOrderId ? _degree : 0;
                break;
            case 1:
                if (orientation > 0)
                    cornerIndex = firstOrderId ? _degree : ptsA.Count - 1;
                else
                    cornerIndex = firstOrderId ? ptsA.Count - 1 : _degree;
                break;
            case 2:
                if (orientation > 0)
                    cornerIndex = firstOrderId ? ptsA.Count - 1 : _degree * (_degree + 1);
                else
                    cornerIndex = firstOrderId
                        ? _degree * (_degree + 1)
                        : ptsA.Count - 1;
                break;
            case 3:
                if (orientation > 0)
                    cornerIndex = firstOrderId ? _degree * (_degree + 1) : 0;
                else
                    cornerIndex = firstOrderId ? 0 : _degree * (_degree + 1);
                break;
            }
            // cornerIndex stays -1 only for a side number outside 0..3, and then nothing is
            // written.
            if (cornerIndex > -1)
            {
                //a triangle patch collapses its last row into the corner
                if (isTriangle && (cornerIndex == ptsA.Count - 1 || cornerIndex == _degree * (_degree + 1)))
                {
                    for (var i = ptsA.Count - 1 - _degree; i <= ptsA.Count - 1; i++)
                        ptsA[i] = corner;
                    return;
                }
                ptsA[cornerIndex] = corner;
            }
        }

        /// <summary>
        /// Returns slot 0's corner control point at the side end chosen by firstOrderId. For degree
        /// 2, side 1 with positive orientation, true gives index 2 and false gives index 8.
        /// </summary>
        private Point3d FirstOrderPoint(PatchConnection connection, bool firstOrderId)
        {
            var ptsA = ControlPoints[connection.PatchIndices[0]];
            var side = connection.Sides[0];
            var orientation = connection.Orientations[0];
            switch (side)
            {
            case 0:
                if (orientation > 0)
                    return firstOrderId ? ptsA[0] : ptsA[_degree];
                return firstOrderId ? ptsA[_degree] : ptsA[0];
            case 1:
                if (orientation > 0)
                    return firstOrderId ? ptsA[_degree] : ptsA[(_degree + 1) * (_degree + 1) - 1];
                return firstOrderId ? ptsA[(_degree + 1) * (_degree + 1) - 1] : ptsA[_degree];
            case 2:
                if (orientation > 0)
                    return firstOrderId ? ptsA[(_degree + 1) * (_degree + 1) - 1] : ptsA[_degree * (_degree + 1)];
                return firstOrderId ? ptsA[_degree * (_degree + 1)] : ptsA[(_degree + 1) * (_degree + 1) - 1];
            case 3:
                if (orientation > 0)
                    return firstOrderId ? ptsA[_degree * (_degree + 1)] : ptsA[0];
                return firstOrderId ? ptsA[0] : ptsA[_degree * (_degree + 1)];
            }
            // never happens
            return new Point3d();
        }

        /// <summary>
        /// Returns the control point one step from that corner along the same side of slot 0's
        /// patch. For degree 3, side 1 with positive orientation runs 3, 7, 11, 15, so true gives 7
        /// and false gives 11.
        /// </summary>
        private Point3d FirstOrderAdjPoint(PatchConnection connection, bool firstOrderId)
        {
            var ptsA = ControlPoints[connection.PatchIndices[0]];
            var side = connection.Sides[0];
            var orientation = connection.Orientations[0];
            switch (side)
            {
            case 0:
                if (orientation > 0)
                    return firstOrderId ? ptsA[1] : ptsA[_degree - 1];
                return firstOrderId ? ptsA[_degree - 1] : ptsA[1];
            case 1:
                if (orientation > 0)
                    return firstOrderId
                        ? ptsA[_degree + _degree + 1]
                        : ptsA[(_degree + 1) * _degree - 1];
                return firstOrderId
                    ? ptsA[(_degree + 1) * _degree - 1]
                    : ptsA[_degree + _degree + 1];
            case 2:
                if (orientation > 0)
                    return firstOrderId
                        ? ptsA[(_degree + 1) * (_degree + 1) - 2]
                        : ptsA[(_degree + 1) * _degree + 1];
                return firstOrderId
                    ? ptsA[(_degree + 1) * _degree + 1]
                    : ptsA[(_degree + 1) * (_degree + 1) - 2];
            case 3:
                if (orientation > 0)
                    return firstOrderId
                        ? ptsA[(_degree + 1) * (_degree - 1)]
                        : ptsA[_degree + 1];
                return firstOrderId
                    ? ptsA[_degree + 1]
                    : ptsA[(_degree + 1) * (_degree - 1)];
            }
            // never happens
            return new Point3d();
        }

        /// <summary>
        /// On a smooth edge shared by two patches, moves each interior side point onto the line
        /// through its inward neighbours in both patches. It writes the same points into both
        /// patches, so the shared side stays identical and the side point lies between the two
        /// inner rows. The end points 0 and Degree are left to ExtendVertexCreaseLine.
        /// </summary>
        private void AlignSharedSide(int edgeId)
        {
            var connection = _edgeConnections[edgeId];
            if (connection == null || connection.UseCount == 1)
                return;
            // All three lists run from the side end with the lower original vertex index, so entry
            // j is the same place along the edge in both patches.
            var sideA = SideIndices(connection, 0, 0);
            var innerA = SideIndices(connection, 0, 1);
            var innerB = SideIndices(connection, 1, 1);
            var ptsA = ControlPoints[connection.PatchIndices[0]];
            var ptsB = ControlPoints[connection.PatchIndices[1]];
            var newPoints = new List<Point3d>();
            for (var j = 1; j < _degree; j++)
                newPoints.Add(AlignPoint(ptsA[sideA[j]], ptsA[innerA[j]], ptsB[innerB[j]]));
            SetSidePoints(connection, 0, newPoints);
            SetSidePoints(connection, 1, newPoints);
        }

        /// <summary>
        /// Returns the foot of the perpendicular from point onto the line through innerA and
        /// innerB: the normal of the three points' plane, crossed with innerA - innerB, gives the
        /// in-plane direction perpendicular to that line. Example: point (0,0,1), innerA (-1,0,0)
        /// and innerB (1,0,0) give direction (0,0,-2) and the result (0,0,0). The point comes back
        /// unchanged when it coincides with either neighbour or the lines are not found to meet.
        /// </summary>
        private Point3d AlignPoint(Point3d point, Point3d innerA, Point3d innerB)
        {
            var dirA = point - innerA;
            if (dirA.Length < 1e-12)
                return point;
            dirA.Unitize();
            var dirB = point - innerB;
            if (dirB.Length < 1e-12)
                return point;
            dirB.Unitize();
            var normal = Vector3d.CrossProduct(dirA, dirB);
            var across = innerA - innerB;
            var direction = Vector3d.CrossProduct(normal, across);
            var line0 = new Line(point, direction);
            var line1 = new Line(innerB, across);
            double t0, t1;
            if (Intersection.LineLine(line0, line1, out t0, out t1, 1e-12, false))
                return line0.PointAt(t0);
            return point;
        }

        //indices of the row along the patch side, offset rows inwards
        private List<int> SideIndices(PatchConnection connection, int iOrder, int offset)
        {
            // Offset 0 gives the side itself and offset 1 the row or column one step into the
            // patch. For degree 3, side 1 with positive orientation, offset 0 gives 3, 7, 11, 15
            // and offset 1 gives 2, 6, 10, 14.
            var side = connection.Sides[iOrder];
            var orientation = connection.Orientations[iOrder];
            var indices = new List<int>();
            var dp = _degree + 1;
            var count = dp * dp;
            switch (side)
            {
            case 0:
                if (orientation > 0)
                    for (var i = 0; i < dp; i++)
                        indices.Add(i + offset * dp);
                else
                    for (var i = 0; i < dp; i++)
                        indices.Add(dp - 1 - i + offset * dp);
                break;
            case 1:
                if (orientation > 0)
                    for (var i = dp - 1; i < count; i += dp)
                        indices.Add(i - offset);
                else
                    for (var i = 0; i < count; i += dp)
                        indices.Add(count - 1 - i - offset);
                break;
            case 2:
                if (orientation > 0)
                    for (var i = 0; i < dp; i++)
                        indices.Add(count - 1 - i - offset * dp);
                else
                    for (var i = 0; i < dp; i++)
                        indices.Add(count - dp + i - offset * dp);
                break;
            case 3:
                if (orientation > 0)
                    for (var i = 0; i < count; i += dp)
                        indices.Add(count - dp - i + offset);
                else
                    for (var i = 0; i < count; i += dp)
                        indices.Add(i + offset);
                break;
            }
            return indices;
        }

        //replaces the inner points of the patch side
        private void SetSidePoints(PatchConnection connection, int iOrder, List<Point3d> points)
        {
            // Writes points[0..Degree-2] to the side's interior positions in the order SideIndices
            // lists them, leaving both corners untouched. For degree 3, side 3 with positive
            // orientation writes index 8 and then index 4.
            var pts = ControlPoints[connection.PatchIndices[iOrder]];
            var side = connection.Sides[iOrder];
            var orientation = connection.Orientations[iOrder];
            var dp = _degree + 1;
            var count = pts.Count;
            switch (side)
            {
            case 0:
                if (orientation > 0)
                    for (var i = 1; i < dp - 1; i++)
                        pts[i] = points[i - 1];
                else
                    for (var i = 1; i < dp - 1; i++)
                        pts[dp - 1 - i] = points[i - 1];
                break;
            case 1:
                if (orientation > 0)
                    for (int k = 2 * dp - 1, j = 0; k < count - dp; k += dp, j++)
                        pts[k] = points[j];
                else
                    for (int k = dp, j = 0; k < count - dp; k += dp, j++)
                        pts[count - 1 - k] = points[j];
                break;
            case 2:
                if (orientation > 0)
                    for (var i = 1; i < dp - 1; i++)
                        pts[count - 1 - i] = points[i - 1];
                else
                    for (var i = 1; i < dp - 1; i++)
                        pts[count - dp + i] = points[i - 1];
                break;
            case 3:
                if (orientation > 0)
                    for (int k = dp, j = 0; k < count - dp; k += dp, j++)
                        pts[count - dp - k] = points[j];
                else
                    for (int k = dp, j = 0; k < count - dp; k += dp, j++)
                        pts[k] = points[j];
                break;
            }
        }
    }
}
