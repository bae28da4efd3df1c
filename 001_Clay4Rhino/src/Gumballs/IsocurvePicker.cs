/*
 * Lets the user pick an isocurve on a clay mesh that runs across quad strips bounded by
 * user-selected edges, and returns it as a Rhino curve. The constructor turns each selected
 * primitive edge into a region. A region holds the faces and crossing edges of the quad strip
 * walked from that edge, plus polylines for the edge and for any Marked edges in the strip; when
 * the mode is not Basic, all of this is mapped onto the smooth mesh. At pick time HitTestRay
 * chooses the nearest edge, face and region, and UpdateEdgeBreaks builds preview segments inside
 * the active region. PickIsocurve then joins those segments, trims them between the region's
 * bounding selected edges and, in smooth mode, splits and re-interpolates the result. The shared
 * fields activeRegion and pickedFace, and the base-class EdgeIndex, must be set by a hit test
 * before the preview, trim or smoothing code reads them.
 */
#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gumballs
{
    /// <summary>
    /// Regions are keyed by the index of the selected primitive edge, and every per-region
    /// dictionary below uses that key, so a selected edge listed twice makes the constructor throw
    /// on the duplicate Add.
    /// </summary>
    class IsocurvePicker : EdgeDivider
    {
        private const double Tolerance = 1e-06;
        /// <summary>
        /// Selected primitive edge indices as passed in; their order decides which region
        /// TrySelectRegion tries first.
        /// </summary>
        private readonly System.Collections.Generic.List<int> selectedEdges;
        /// <summary>
        /// Selected edges in the index space of the mesh being picked: primitive indices in Basic
        /// mode, otherwise every smooth edge whose Parent is a selected edge. FindBoundingEdges
        /// tests edges against this set.
        /// </summary>
        private readonly System.Collections.Generic.HashSet<int> selectedEdgeSet;
        private readonly ClayKernel.VisualizationMode visualizationMode;
        private readonly Clay4Rhino.DocObjects.ClayObjectBase clayObject;
        /// <summary>
        /// Faces of each region's strip, as primitive indices in Basic mode and smooth indices
        /// otherwise; UpdateEdgeBreaks and BuildFaceEdgeMap only use faces found here.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> regionFaces;
        /// <summary>
        /// Crossing edges of each region's strip; in smooth mode these are the smooth edges of the
        /// strips started from the selected edge's smooth child edges.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> regionEdges;
        /// <summary>
        /// One polyline per selected primitive edge: two points in Basic mode, otherwise the chain
        /// of its smooth child edges. TryTrimToRegion looks up bounding edges here.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, Rhino.Geometry.Polyline> edgePolylines;
        /// <summary>
        /// Polylines of the Marked strip edges per region; a key is present exactly when splitEdges
        /// has the same key, which SplitAtBreaks relies on.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Rhino.Geometry.Polyline>> splitPolylines;
        /// <summary>
        /// Primitive indices of the Marked edges in each region's strip; a key is added only when
        /// at least one such edge exists.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> splitEdges;
        /// <summary>
        /// Key of the region chosen by the last successful TrySelectRegion, or -1 before any; it
        /// indexes regionFaces and regionEdges in the preview, trim and split code.
        /// </summary>
        private int activeRegion;
        /// <summary>
        /// Face chosen by FindClosestEdge on the last hit; the flood fill in FindBoundingEdges
        /// starts here.
        /// </summary>
        private int pickedFace;
        private Rhino.Geometry.Curve isocurve;

        public IsocurvePicker(Clay4Rhino.DocObjects.ClayObjectBase clayObject, ClayKernel.Geometry.Clay clay, ClayKernel.VisualizationMode visualizationMode, Rhino.Commands.RunMode runMode, System.Collections.Generic.List<int> edges)
        : base(new System.Collections.Generic.List<ClayKernel.Geometry.Clay>(){clay}
        , runMode
        , null) {
            this.selectedEdges = edges;
            this.edgePolylines = new System.Collections.Generic.Dictionary<int, Rhino.Geometry.Polyline>();
            this.splitPolylines = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<Rhino.Geometry.Polyline>>();
            this.splitEdges = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>>();
            this.clayObject = clayObject;
            this.regionFaces = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>>();
            this.regionEdges = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>>();
            this.visualizationMode = visualizationMode;
            this.activeRegion = -1;
            this.pickedFace = -1;
            // MapSelectedEdges reads selectedEdges and visualizationMode, so both must be assigned
            // before this call.
            this.selectedEdgeSet = this.MapSelectedEdges(clayObject, this.selectedEdges);
            // Basic mode works on the primitive mesh only; any other mode builds the regions on
            // the primitive mesh and maps them onto SmoothClay.
            if (this.visualizationMode == ClayKernel.VisualizationMode.Basic) {
                this.InitializePrimitive();
                return;
            }
            this.InitializeSmooth();
        }

        /// <summary>
        /// Turns a connected chain of edges into its vertex positions. Starting at startVertex,
        /// each edge contributes the endpoint that is not the current vertex, and that endpoint
        /// becomes current. The edges must be in walk order: edges (5-7) then (7-2), started from
        /// 5, give the points of vertices 5, 7 and 2. Three edges always give four points.
        /// </summary>
        private static System.Collections.Generic.List<Rhino.Geometry.Point3d> CollectChainPoints(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> edges, int startVertex) {
            System.Collections.Generic.List<Rhino.Geometry.Point3d> points = new System.Collections.Generic.List<Rhino.Geometry.Point3d>(){(Rhino.Geometry.Point3d)clay.Vertices[startVertex].Location};
            foreach (int edgeIndex in edges) {
                ClayKernel.Geometry.Edge edge = clay.Edges[edgeIndex];
                int nextVertex = (edge.I == startVertex) ? edge.J : edge.I;
                points.Add((Rhino.Geometry.Point3d)clay.Vertices[nextVertex].Location);
                startVertex = nextVertex;
            }
            return points;
        }

        /// <summary>
        /// Builds each region's strip on the primitive mesh first. It then maps the strip's faces
        /// to smooth faces by Parent and rebuilds the edges from the selected edge's smooth
        /// children.
        /// </summary>
        private void InitializeSmooth() {
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> stripEdges = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>>();
            foreach (int edgeIndex in this.selectedEdges) {
                ClayKernel.Geometry.Edge edge = this.clayObject.PrimitiveClay.Edges[edgeIndex];
                System.Collections.Generic.HashSet<int> strip;
                // The walk starts in the first face next to the selected edge. stripEdges keeps
                // the primitive strip of each region for the polyline and Marked-edge steps.
                System.Collections.Generic.HashSet<int> faces = this.CollectFaceStrip(this.clayObject.PrimitiveClay, edge.Faces[0], edgeIndex, out strip);
                stripEdges.Add(edgeIndex, strip);
                this.CollectSmoothFaces(edgeIndex, faces);
                // strip.First() is the selected edge itself, because CollectFaceStrip adds it
                // before anything else and the set is only ever added to; this also depends on
                // insertion-order enumeration.
                this.CollectSmoothEdges(edgeIndex, strip.First());
            }
            this.BuildEdgePolylines(stripEdges);
            this.BuildSplitPolylines(stripEdges);
        }

        /// <summary>
        /// Collects every smooth face whose Parent is one of the strip's primitive faces. The scan
        /// assumes that the children of one parent sit in a contiguous run of face indices, so each
        /// run is handled in one step. Example: parents [3,3,3,8,8] with strip {8}. The else branch
        /// skips indices 0 to 2, then AddChildFaces adds faces 3 and 4, and the scan resumes at 5.
        /// </summary>
        private void CollectSmoothFaces(int key, System.Collections.Generic.HashSet<int> parentFaces) {
            ClayKernel.Geometry.Clay smoothClay = this.clayObject.SmoothClay;
            System.Collections.Generic.HashSet<int> faces = new System.Collections.Generic.HashSet<int>();
            int faceIndex = 0;
            while (faceIndex < smoothClay.Faces.Length) {
                int parent = smoothClay.Faces[faceIndex].Parent;
                if (parentFaces.Contains(parent)) {
                    // AddChildFaces always succeeds here, since the Parent was just checked.
                    if (this.AddChildFaces(smoothClay, faceIndex, parent, ref faces)) {
                        // The last face AddChildFaces adds ends the run, so scanning resumes at
                        // the face after it. This depends on faces enumerating in insertion
                        // order.
                        faceIndex = faces.Last() + 1;
                    }
                }
                else {
                    // Skips the rest of the run belonging to the current non-matching parent.
                    faceIndex++;
                    while (faceIndex < smoothClay.Faces.Length) {
                        if (smoothClay.Faces[faceIndex].Parent != parent) {
                            break;
                        }
                        faceIndex++;
                    }
                }
            }
            this.regionFaces.Add(key, faces);
        }

        /// <summary>
        /// Adds startFace and then every following face up to the first face with a different
        /// Parent. Returns false without adding anything if startFace does not belong to parent.
        /// </summary>
        private bool AddChildFaces(ClayKernel.Geometry.Clay clay, int startFace, int parent, ref System.Collections.Generic.HashSet<int> faces) {
            if (clay.Faces[startFace].Parent != parent) {
                return false;
            }
            faces.Add(startFace);
            int faceIndex = startFace + 1;
            while (faceIndex < clay.Faces.Length && clay.Faces[faceIndex].Parent == parent) {
                faces.Add(faceIndex);
                faceIndex++;
            }
            return true;
        }

        /// <summary>
        /// Builds the region edges in smooth mode. Every smooth child edge of the selected
        /// primitive edge starts its own strip walk on the smooth mesh, and the union of those
        /// strips' edges is stored. The faces those walks return are discarded; regionFaces comes
        /// from CollectSmoothFaces instead.
        /// </summary>
        private void CollectSmoothEdges(int key, int primitiveEdge) {
            System.Collections.Generic.HashSet<int> childEdges = this.GetChildEdges(primitiveEdge);
            System.Collections.Generic.HashSet<int> edges = new System.Collections.Generic.HashSet<int>();
            foreach (int childEdge in childEdges) {
                ClayKernel.Geometry.Edge edge = this.clayObject.SmoothClay.Edges[childEdge];
                System.Collections.Generic.HashSet<int> strip;
                this.CollectFaceStrip(this.clayObject.SmoothClay, edge.Faces[0], childEdge, out strip);
                foreach (int stripEdge in strip) {
                    edges.Add(stripEdge);
                }
            }
            this.regionEdges.Add(key, edges);
        }

        private System.Collections.Generic.HashSet<int> GetChildEdges(int edgeIndex) {
            System.Collections.Generic.HashSet<int> childEdges = new System.Collections.Generic.HashSet<int>();
            this.GetChildEdges(edgeIndex, ref childEdges);
            return childEdges;
        }

        private void GetChildEdges(int edgeIndex, ref System.Collections.Generic.HashSet<int> childEdges) {
            if (childEdges == null) {
                return;
            }
            ClayKernel.Geometry.Edge parentEdge = this.clayObject.PrimitiveClay.Edges[edgeIndex];
            int vertex = parentEdge.I;
            int previousEdge = -1;
            while (vertex != parentEdge.J) {
                int nextEdge;
                if (!this.FindNextChildEdge(parentEdge, vertex, previousEdge, out nextEdge)) {
                    return;
                }
                childEdges.Add(nextEdge);
                previousEdge = nextEdge;
                ClayKernel.Geometry.Edge childEdge = this.clayObject.SmoothClay.Edges[nextEdge];
                // Steps to the far end of the child edge just taken.
                vertex = ((vertex == childEdge.I) ? childEdge.J : childEdge.I);
            }
        }

        /// <summary>
        /// A smooth edge continues the parent edge when four things hold: it leaves vertexIndex, it
        /// is not the edge just walked, it has as many adjacent faces as the parent, and the
        /// Parents of its faces match the parent edge's faces. For a boundary edge only the first
        /// face is compared. For an interior edge both faces must match in the same slot order, so
        /// a child edge whose faces are stored in swapped order is not found. The first match among
        /// the vertex's edge slots wins.
        /// </summary>
        private bool FindNextChildEdge(ClayKernel.Geometry.Edge parentEdge, int vertexIndex, int previousEdge, out int nextEdge) {
            nextEdge = -1;
            ClayKernel.Geometry.Vertex vertex = this.clayObject.SmoothClay.Vertices[vertexIndex];
            for (int slot = 0; slot < vertex.CurrentEdges; slot++) {
                int candidate = vertex.Edges[slot];
                if (candidate != previousEdge) {
                    ClayKernel.Geometry.Edge edge = this.clayObject.SmoothClay.Edges[candidate];
                    if (edge.FacesAdj == parentEdge.FacesAdj) {
                        int firstParent = this.clayObject.SmoothClay.Faces[edge.Faces[0]].Parent;
                        if (edge.FacesAdj == 1u && firstParent == parentEdge.Faces[0]) {
                            nextEdge = candidate;
                            return true;
                        }
                        int secondParent = this.clayObject.SmoothClay.Faces[edge.Faces[1]].Parent;
                        if (firstParent == parentEdge.Faces[0] && secondParent == parentEdge.Faces[1]) {
                            nextEdge = candidate;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the edge across a quad from edgeIndex by walking two edges around the face from
        /// edge.J. Example: a quad has edges e0(a-b), e1(b-c), e2(c-d) and e3(d-a), and edgeIndex
        /// is e0. The walk takes e1 to c, then e2 to d, and e2 is returned. A non-quad fails at
        /// once, and a face whose edges do not chain fails when fewer than two steps are made.
        /// </summary>
        private bool TryGetOppositeEdge(ClayKernel.Geometry.Clay clay, int faceIndex, int edgeIndex, out int oppositeEdge) {
            oppositeEdge = -1;
            ClayKernel.Geometry.Face face = clay.Faces[faceIndex];
            if (face.CurrentEdges != 4) {
                return false;
            }
            ClayKernel.Geometry.Edge edge = clay.Edges[edgeIndex];
            int stepsNeeded = face.CurrentEdges / 2;
            int vertex = edge.J;
            System.Collections.Generic.HashSet<int> visited = new System.Collections.Generic.HashSet<int>();
            visited.Add(edgeIndex);
            int steps = 0;
            for (int slot = 0; slot < face.CurrentEdges && steps < stepsNeeded; slot++) {
                int candidate = face.Edges[slot];
                if (!visited.Contains(candidate)) {
                    ClayKernel.Geometry.Edge candidateEdge = clay.Edges[candidate];
                    if (candidateEdge.I == vertex) {
                        vertex = candidateEdge.J;
                        oppositeEdge = candidate;
                        visited.Add(candidate);
                        steps++;
                        // Setting slot to -1 restarts the scan at the first slot after the loop
                        // increment, because the next connected edge may sit in any earlier slot.
                        slot = -1;
                    }
                    else if (candidateEdge.J == vertex) {
                        vertex = candidateEdge.I;
                        oppositeEdge = candidate;
                        visited.Add(candidate);
                        steps++;
                        slot = -1;
                    }
                }
            }
            return steps == stepsNeeded;
        }

        /// <summary>
        /// The dictionary is keyed by the primitive index even though the points come from
        /// SmoothClay.
        /// </summary>
        private void BuildSmoothPolylines(System.Collections.Generic.List<int> edges) {
            foreach (int edgeIndex in edges) {
                this.edgePolylines.Add(edgeIndex, this.GetSmoothPolyline(this.clayObject.SmoothClay, edgeIndex));
            }
        }

        private Rhino.Geometry.Polyline GetSmoothPolyline(ClayKernel.Geometry.Clay clay, int edgeIndex) {
            System.Collections.Generic.List<int> childEdges = this.GetChildEdges(edgeIndex).ToList();
            ClayKernel.Geometry.Edge edge = this.clayObject.PrimitiveClay.Edges[edgeIndex];
            return new Rhino.Geometry.Polyline(IsocurvePicker.CollectChainPoints(clay, childEdges, edge.I));
        }

        /// <summary>
        /// Works like the primitive variant, except that each Marked edge becomes the polyline of
        /// its smooth children.
        /// </summary>
        private void BuildSmoothSplitPolylines(int key) {
            if (!this.splitEdges.ContainsKey(key)) {
                return;
            }
            System.Collections.Generic.List<Rhino.Geometry.Polyline> polylines = new System.Collections.Generic.List<Rhino.Geometry.Polyline>();
            foreach (int edgeIndex in this.splitEdges[key]) {
                Rhino.Geometry.Polyline polyline = this.GetSmoothPolyline(this.clayObject.SmoothClay, edgeIndex);
                polylines.Add(polyline);
            }
            if (polylines.Count <= 0) {
                return;
            }
            this.splitPolylines.Add(key, polylines);
        }

        /// <summary>
        /// In Basic mode a region's faces and edges are exactly the primitive strip walked from the
        /// selected edge.
        /// </summary>
        private void InitializePrimitive() {
            foreach (int edgeIndex in this.selectedEdges) {
                int faceIndex = this.clayObject.PrimitiveClay.Edges[edgeIndex].Faces[0];
                System.Collections.Generic.HashSet<int> strip;
                System.Collections.Generic.HashSet<int> faces = this.CollectFaceStrip(this.clayObject.PrimitiveClay, faceIndex, edgeIndex, out strip);
                this.regionFaces.Add(edgeIndex, faces);
                this.regionEdges.Add(edgeIndex, strip);
            }
            this.BuildEdgePolylines(this.regionEdges);
            this.BuildSplitPolylines(this.regionEdges);
        }

        /// <summary>
        /// Collects the quad strip that crosses edgeIndex. WalkStrip first goes forward across
        /// edgeIndex into the neighbouring face. When the start face is a quad, a second walk goes
        /// backward from the start face's opposite edge. The method returns the strip's faces,
        /// ordered from the backward end through the start face to the forward end, and puts the
        /// strip's crossing edges into stripEdges with edgeIndex first.
        /// </summary>
        private System.Collections.Generic.HashSet<int> CollectFaceStrip(ClayKernel.Geometry.Clay clay, int faceIndex, int edgeIndex, out System.Collections.Generic.HashSet<int> stripEdges) {
            stripEdges = new System.Collections.Generic.HashSet<int>();
            stripEdges.Add(edgeIndex);
            System.Collections.Generic.HashSet<int> forwardFaces = new System.Collections.Generic.HashSet<int>();
            // The start face joins the strip only if it is a quad. Because it is already in the
            // set, it also stops the forward walk if the strip closes into a ring.
            if (clay.Faces[faceIndex].CurrentEdges == 4) {
                forwardFaces.Add(faceIndex);
            }
            System.Collections.Generic.HashSet<int> backwardFaces = new System.Collections.Generic.HashSet<int>();
            System.Collections.Generic.List<int> forwardEdges = new System.Collections.Generic.List<int>();
            System.Collections.Generic.List<int> backwardEdges = new System.Collections.Generic.List<int>();
            this.WalkStrip(clay, faceIndex, edgeIndex, ref forwardFaces, ref forwardEdges);
            int oppositeEdge;
            // Only a forward result is returned when the start face has no opposite edge, for
            // example because it is not a quad, or when the last forward face is the start face.
            // In that case the strip holds just the forward edges.
            if (forwardFaces.Count > 1 && forwardFaces.Last() == faceIndex || !this.TryGetOppositeEdge(clay, faceIndex, edgeIndex, out oppositeEdge)) {
                if (forwardEdges.Count > 0) {
                    // Adds every forward edge, the last one ahead of the rest; the set already
                    // starts with edgeIndex.
                    stripEdges.Add(forwardEdges.Last());
                }
                int index = 0;
                while (index < forwardEdges.Count - 1) {
                    stripEdges.Add(forwardEdges[index]);
                    index++;
                }
                return forwardFaces;
            }
            // The opposite edge is recorded first, so after reversal the backward edges run from
            // the far end up to it. The forward edges from the selected edge outward follow.
            backwardEdges.Add(oppositeEdge);
            this.WalkStrip(clay, faceIndex, oppositeEdge, ref backwardFaces, ref backwardEdges);
            for (int index = backwardEdges.Count - 1; index >= 0; index--) {
                stripEdges.Add(backwardEdges[index]);
            }
            foreach (int forwardEdge in forwardEdges) {
                stripEdges.Add(forwardEdge);
            }
            System.Collections.Generic.HashSet<int> stripFaces = new System.Collections.Generic.HashSet<int>();
            System.Collections.Generic.List<int> backwardList = backwardFaces.ToList();
            // Backward faces are reversed for the same reason, giving a face order from the far
            // backward end to the far forward end.
            for (int index = backwardList.Count - 1; index >= 0; index--) {
                stripFaces.Add(backwardList[index]);
            }
            foreach (int forwardFace in forwardFaces) {
                stripFaces.Add(forwardFace);
            }
            return stripFaces;
        }

        /// <summary>
        /// Walks a quad strip: it crosses the current edge into the face on its other side, takes
        /// that face's opposite edge and repeats. It stops at a boundary edge (one adjacent face),
        /// at a face already in faces (a closed ring), or at a face that is not a quad. Each face
        /// entered goes into faces and each opposite edge into edges, in walk order, after whatever
        /// the caller put there.
        /// </summary>
        private void WalkStrip(ClayKernel.Geometry.Clay clay, int faceIndex, int edgeIndex, ref System.Collections.Generic.HashSet<int> faces, ref System.Collections.Generic.List<int> edges) {
            int currentFace = faceIndex;
            ClayKernel.Geometry.Edge edge = clay.Edges[edgeIndex];
            while (edge.FacesAdj != 1u) {
                // On the first pass currentFace is the start face, so the walk moves to the face
                // on the other side of the starting edge.
                currentFace = ((edge.Faces[0] == currentFace) ? edge.Faces[1] : edge.Faces[0]);
                if (faces.Contains(currentFace)) {
                    break;
                }
                int oppositeEdge;
                if (!this.TryGetOppositeEdge(clay, currentFace, edgeIndex, out oppositeEdge)) {
                    break;
                }
                faces.Add(currentFace);
                edge = clay.Edges[oppositeEdge];
                edgeIndex = oppositeEdge;
                edges.Add(edgeIndex);
            }
        }

        /// <summary>
        /// Makes one two-point polyline per Marked primitive edge of the region.
        /// </summary>
        private void BuildPrimitiveSplitPolylines(int key) {
            if (!this.splitEdges.ContainsKey(key)) {
                return;
            }
            System.Collections.Generic.List<Rhino.Geometry.Polyline> polylines = new System.Collections.Generic.List<Rhino.Geometry.Polyline>();
            foreach (int edgeIndex in this.splitEdges[key]) {
                Rhino.Geometry.Polyline polyline = this.GetEdgePolyline(this.clayObject.PrimitiveClay, edgeIndex);
                polylines.Add(polyline);
            }
            if (polylines.Count <= 0) {
                return;
            }
            this.splitPolylines.Add(key, polylines);
        }

        private void BuildPrimitivePolylines(System.Collections.Generic.List<int> edges) {
            foreach (int edgeIndex in edges) {
                this.edgePolylines.Add(edgeIndex, this.GetEdgePolyline(this.clayObject.PrimitiveClay, edgeIndex));
            }
        }

        /// <summary>
        /// Makes a straight segment between an edge's two vertices, widened from float to double
        /// points.
        /// </summary>
        private Rhino.Geometry.Polyline GetEdgePolyline(ClayKernel.Geometry.Clay clay, int edgeIndex) {
            ClayKernel.Geometry.Edge edge = clay.Edges[edgeIndex];
            Rhino.Geometry.Point3f start = clay.Vertices[edge.I].Location;
            Rhino.Geometry.Point3f end = clay.Vertices[edge.J].Location;
            return new Rhino.Geometry.Polyline(new System.Collections.Generic.List<Rhino.Geometry.Point3d>(){(Rhino.Geometry.Point3d)start, (Rhino.Geometry.Point3d)end});
        }

        /// <summary>
        /// Stays null until PickIsocurve succeeds; each success replaces it.
        /// </summary>
        public Rhino.Geometry.Curve Isocurve {
            get {
                return this.isocurve;
            }
            private set {
                this.isocurve = value;
            }
        }

        /// <summary>
        /// Returns true and sets Isocurve when three things hold: the user clicks a point, the
        /// click's ray lands on an edge in a region that yields preview segments, and trimming
        /// succeeds. Any other Get result, such as a cancel, returns false.
        /// </summary>
        public bool PickIsocurve() {
            // The selection callback is turned off only while the point is being picked and is
            // restored right after.
            SelectionCallback.Instance.IsSelectionActive = false;
            Rhino.Input.GetResult result = this.PointPicker.Get();
            SelectionCallback.Instance.IsSelectionActive = true;
            if (result == Rhino.Input.GetResult.Point) {
                System.Drawing.Point screenPoint = this.PointPicker.Point2d();
                Rhino.Geometry.Line ray;
                Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumLine((double)screenPoint.X, (double)screenPoint.Y, out ray);
                // Both indices are reset so the check below sees -1 unless this ray update sets a
                // new edge.
                this.SurfaceIndex = this.EdgeIndex = -1;
                this.UpdateFromRay(ray);
                if (this.EdgeIndex < 0 || this.PreviewCurves == null || this.PreviewCurves.Count == 0) {
                    return false;
                }
                // Only the first curve from the join is used; if the preview segments do not form
                // one piece, the others are dropped.
                Rhino.Geometry.Curve joined = Rhino.Geometry.Curve.JoinCurves(this.PreviewCurves)[0];
                Rhino.Geometry.Curve trimmed;
                // The joined curve is trimmed between the bounding selected edges, then smoothed
                // in non-Basic modes.
                if (!this.TryTrimToRegion(joined.DuplicateCurve(), out trimmed)) {
                    return false;
                }
                this.Isocurve = this.SmoothIsocurve(trimmed);
                return true;
            }
            return false;
        }

        protected override void DrawPreview(Rhino.Display.DisplayPipeline display) {
            if (this.PreviewCurves == null) {
                return;
            }
            Rhino.Geometry.Curve[] joined = Rhino.Geometry.Curve.JoinCurves(this.PreviewCurves);
            // Nothing is drawn until a region is active, the picked edge belongs to it and it
            // holds a preview segment.
            if (joined.Length == 0 || this.activeRegion == -1 || !this.regionEdges[this.activeRegion].Contains(this.EdgeIndex)) {
                return;
            }
            Rhino.Geometry.Curve curve;
            this.TryTrimToRegion(joined[0].DuplicateCurve(), out curve);
            // A trim that fails between its bounds leaves no curve.
            if (curve != null) {
                display.DrawCurve(curve, System.Drawing.Color.Green, 4);
            }
        }

        /// <summary>
        /// Clips curve to the part between the two selected edges that bound the picked face's
        /// region. It fails when no bounding edge is found. With exactly one bound, the untouched
        /// copy is returned as a success. With two or more, only the first two are used.
        /// </summary>
        private bool TryTrimToRegion(Rhino.Geometry.Curve curve, out Rhino.Geometry.Curve trimmed) {
            trimmed = curve.DuplicateCurve();
            // The mesh follows the object's current ViewMode, while FindBoundingEdges maps edges
            // by the visualizationMode captured at construction.
            ClayKernel.Geometry.Clay clay = (this.clayObject.ViewMode == ClayKernel.VisualizationMode.Smooth) ? this.clayObject.SmoothClay : this.clayObject.PrimitiveClay;
            System.Collections.Generic.List<int> boundingEdges = this.FindBoundingEdges(clay, this.regionEdges[this.activeRegion], this.pickedFace);
            if (boundingEdges == null || boundingEdges.Count == 0) {
                return false;
            }
            if (boundingEdges.Count == 1) {
                return true;
            }
            Rhino.Geometry.Polyline first = new Rhino.Geometry.Polyline(this.edgePolylines[boundingEdges[0]]);
            Rhino.Geometry.Polyline second = new Rhino.Geometry.Polyline(this.edgePolylines[boundingEdges[1]]);
            if (!this.TrimBetween(trimmed.DuplicateCurve(), first, second, out trimmed)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Flood-fills faces from startFace, crossing only region edges that are not selected, so
        /// the fill stays inside the strip. Each selected edge met on the way counts as a bound. In
        /// smooth mode a bound is reported as the smooth edge's Parent, so it matches the keys of
        /// edgePolylines. A primitive bound can therefore be listed once for each of its child
        /// edges that is reached.
        /// </summary>
        private System.Collections.Generic.List<int> FindBoundingEdges(ClayKernel.Geometry.Clay clay, System.Collections.Generic.HashSet<int> edges, int startFace) {
            System.Collections.Generic.List<int> boundingEdges = new System.Collections.Generic.List<int>(2);
            System.Collections.Generic.Stack<int> pending = new System.Collections.Generic.Stack<int>();
            System.Collections.Generic.HashSet<int> visitedFaces = new System.Collections.Generic.HashSet<int>();
            System.Collections.Generic.HashSet<int> visitedEdges = new System.Collections.Generic.HashSet<int>();
            pending.Push(startFace);
            while (pending.Count > 0) {
                int faceIndex = pending.Pop();
                ClayKernel.Geometry.Face face = clay.Faces[faceIndex];
                for (int slot = 0; slot < face.CurrentEdges; slot++) {
                    int edgeIndex = face.Edges[slot];
                    if (!visitedEdges.Contains(edgeIndex)) {
                        if (edges.Contains(edgeIndex)) {
                            visitedEdges.Add(edgeIndex);
                            if (this.selectedEdgeSet.Contains(edgeIndex)) {
                                int boundingEdge = (this.visualizationMode == ClayKernel.VisualizationMode.Basic) ? edgeIndex : clay.Edges[edgeIndex].Parent;
                                boundingEdges.Add(boundingEdge);
                            }
                            else {
                                ClayKernel.Geometry.Edge edge = clay.Edges[edgeIndex];
                                for (int faceSlot = 0; faceSlot < edge.FacesAdj; faceSlot++) {
                                    if (edge.Faces[faceSlot] != faceIndex && !visitedFaces.Contains(edge.Faces[faceSlot])) {
                                        visitedFaces.Add(edge.Faces[faceSlot]);
                                        pending.Push(edge.Faces[faceSlot]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return boundingEdges;
        }

        /// <summary>
        /// In Basic mode the selected primitive indices are returned as they are. Otherwise each
        /// smooth edge whose Parent is selected is returned by its smooth index, and smooth edges
        /// with a negative Parent are skipped.
        /// </summary>
        private System.Collections.Generic.HashSet<int> MapSelectedEdges(Clay4Rhino.DocObjects.ClayObjectBase clayObject, System.Collections.Generic.List<int> edges) {
            System.Collections.Generic.HashSet<int> selected = new System.Collections.Generic.HashSet<int>();
            foreach (int edgeIndex in this.selectedEdges) {
                selected.Add(edgeIndex);
            }
            System.Collections.Generic.HashSet<int> mapped = new System.Collections.Generic.HashSet<int>();
            if (this.visualizationMode == ClayKernel.VisualizationMode.Basic) {
                return selected;
            }
            int index = 0;
            foreach (ClayKernel.Geometry.Edge edge in clayObject.SmoothClay.Edges) {
                if (edge.Parent >= 0) {
                    if (selected.Contains(edge.Parent)) {
                        mapped.Add(index);
                    }
                }
                index++;
            }
            return mapped;
        }

        /// <summary>
        /// In non-Basic modes, rebuilds the picked polyline as a cubic interpolated curve through a
        /// thinned set of its vertices. The curve is first split at the region's Marked edges, so
        /// each piece is interpolated on its own. If any piece is not a polyline, or the pieces do
        /// not join back into one curve, the input is returned unchanged.
        /// </summary>
        private Rhino.Geometry.Curve SmoothIsocurve(Rhino.Geometry.Curve curve) {
            if (this.visualizationMode == ClayKernel.VisualizationMode.Basic) {
                return curve;
            }
            System.Collections.Generic.List<Rhino.Geometry.Curve> pieces = this.SplitAtBreaks(curve.DuplicateCurve());
            System.Collections.Generic.List<Rhino.Geometry.Curve> smoothed = new System.Collections.Generic.List<Rhino.Geometry.Curve>();
            foreach (Rhino.Geometry.Curve piece in pieces) {
                Rhino.Geometry.Polyline polyline;
                if (!piece.DuplicateCurve().TryGetPolyline(out polyline)) {
                    return curve;
                }
                int level = this.clayObject.SmoothLevel - 1;
                // Keeps every step-th vertex, where step = 2^(SmoothLevel-2). SmoothLevel 3 gives
                // step 2, so a 9-vertex piece keeps indices 0, 2, 4, 6 and 8; SmoothLevel 2 gives
                // step 1 and keeps every vertex.
                int step = (int)System.Math.Pow(2.0, (double)(level - 1));
                System.Collections.Generic.List<Rhino.Geometry.Point3d> points = new System.Collections.Generic.List<Rhino.Geometry.Point3d>();
                int index = 0;
                while (index < polyline.Count) {
                    points.Add(polyline[index]);
                    index += step;
                }
                smoothed.Add(Rhino.Geometry.Curve.CreateInterpolatedCurve(points, 3));
            }
            Rhino.Geometry.Curve[] joined = Rhino.Geometry.Curve.JoinCurves(smoothed);
            if (joined.Length != 1) {
                return curve;
            }
            return joined[0];
        }

        /// <summary>
        /// Splits the curve at the region's Marked-edge polylines when the region has any;
        /// otherwise the curve is returned as a single piece.
        /// </summary>
        private System.Collections.Generic.List<Rhino.Geometry.Curve> SplitAtBreaks(Rhino.Geometry.Curve curve) {
            System.Collections.Generic.List<Rhino.Geometry.Curve> pieces;
            if (this.splitEdges.ContainsKey(this.activeRegion)) {
                System.Collections.Generic.List<Rhino.Geometry.Polyline> polylines = this.splitPolylines[this.activeRegion];
                this.SplitCurve(curve.DuplicateCurve(), polylines, out pieces);
            }
            else {
                pieces = new System.Collections.Generic.List<Rhino.Geometry.Curve>(){curve};
            }
            return pieces;
        }

        /// <summary>
        /// Cuts the pieces with each polyline in turn. Hits within 1e-6 of a piece's ends are
        /// ignored, so a piece already cut at a crossing is not cut there again and the loop can
        /// end. After any split the scan restarts at the first piece, and new pieces go to the end
        /// of the list, so the output is not in curve order.
        /// </summary>
        private void SplitCurve(Rhino.Geometry.Curve curve, System.Collections.Generic.List<Rhino.Geometry.Polyline> polylines, out System.Collections.Generic.List<Rhino.Geometry.Curve> pieces) {
            pieces = new System.Collections.Generic.List<Rhino.Geometry.Curve>(){curve};
            foreach (Rhino.Geometry.Polyline polyline in polylines) {
                int index = 0;
                while (index < pieces.Count) {
                    Rhino.Geometry.PolylineCurve cutter = new Rhino.Geometry.PolylineCurve(polyline);
                    Rhino.Geometry.Curve piece = pieces[index].DuplicateCurve();
                    Rhino.Geometry.Intersect.CurveIntersections intersections = Rhino.Geometry.Intersect.Intersection.CurveCurve(piece, cutter, 1E-06, 1E-06);
                    if (intersections.Count != 0) {
                        System.Collections.Generic.List<double> parameters = new System.Collections.Generic.List<double>();
                        foreach (Rhino.Geometry.Intersect.IntersectionEvent intersection in intersections) {
                            double parameter = intersection.ParameterA;
                            if (!(piece.Domain.Max - parameter < 1E-06)) {
                                if (!(parameter - piece.Domain.Min < 1E-06)) {
                                    parameters.Add(parameter);
                                }
                            }
                        }
                        if (parameters.Count != 0) {
                            pieces.RemoveAt(index);
                            pieces.AddRange(piece.Split(parameters));
                            // -1 becomes 0 after the increment below.
                            index = -1;
                        }
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Finds the first hit of curve with each bound and keeps the part nearest VertexPoint3D.
        /// The hit parameters are sorted first. For example, hits at 7 and 3 on a closed curve with
        /// domain [0,10] become 3 and 7, giving pieces [0,3], [3,7] and [7,10]. The method fails
        /// only when a bound is not hit.
        /// </summary>
        private bool TrimBetween(Rhino.Geometry.Curve curve, Rhino.Geometry.Polyline firstBound, Rhino.Geometry.Polyline secondBound, out Rhino.Geometry.Curve result) {
            result = null;
            Rhino.Geometry.Intersect.CurveIntersections firstHits = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, new Rhino.Geometry.PolylineCurve(firstBound), 1E-06, 1E-06);
            if (firstHits.Count == 0) {
                return false;
            }
            Rhino.Geometry.Intersect.CurveIntersections secondHits = Rhino.Geometry.Intersect.Intersection.CurveCurve(curve, new Rhino.Geometry.PolylineCurve(secondBound), 1E-06, 1E-06);
            if (secondHits.Count == 0) {
                return false;
            }
            double start = firstHits[0].ParameterA;
            double end = secondHits[0].ParameterA;
            if (end < start) {
                double swap = end;
                end = start;
                start = swap;
            }
            Rhino.Geometry.Curve[] pieces = curve.DuplicateCurve().Split(new double[]{start, end});
            // With three pieces the first and last are joined, since on a closed curve they form
            // one arc across the seam; the choice is then between that arc and the middle piece.
            if (pieces.Length == 3) {
                Rhino.Geometry.Curve[] outer = Rhino.Geometry.Curve.JoinCurves(new Rhino.Geometry.Curve[]{pieces[0], pieces[2]});
                if (outer.Length != 1) {
                    // When the end pieces do not join, the nearest of all three pieces is kept,
                    // comparing them two at a time.
                    result = this.ClosestCurve(pieces[0], pieces[2], this.VertexPoint3D);
                    result = this.ClosestCurve(result, pieces[1], this.VertexPoint3D);
                    return true;
                }
                Rhino.Geometry.Curve outerCurve = outer[0];
                Rhino.Geometry.Curve innerCurve = pieces[1];
                result = this.ClosestCurve(outerCurve, innerCurve, this.VertexPoint3D);
            }
            else {
                // With fewer than three pieces, a single piece is kept as it is, and of two pieces
                // the nearer one is kept.
                result = ((pieces.Length == 1) ? pieces[0] : this.ClosestCurve(pieces[0], pieces[1], this.VertexPoint3D));
            }
            return true;
        }

        /// <summary>
        /// Returns whichever curve passes closer to point; on a tie, second wins.
        /// </summary>
        private Rhino.Geometry.Curve ClosestCurve(Rhino.Geometry.Curve first, Rhino.Geometry.Curve second, Rhino.Geometry.Point3d point) {
            double firstParameter;
            first.ClosestPoint(point, out firstParameter);
            double secondParameter;
            second.ClosestPoint(point, out secondParameter);
            Rhino.Geometry.Point3d firstPoint = first.PointAt(firstParameter);
            Rhino.Geometry.Point3d secondPoint = second.PointAt(secondParameter);
            if (!((firstPoint - point).Length < (secondPoint - point).Length)) {
                return second;
            }
            return first;
        }

        /// <summary>
        /// Shoots the ray at every surface mesh and keeps the hit nearest the camera. It then finds
        /// the nearest edge curve and the face on the hit's side, and finally the region. If there
        /// is no hit, the state is left as it was. If no edge or region is found, EdgeIndex is set
        /// to -1.
        /// </summary>
        protected override void HitTestRay(Rhino.Geometry.Line ray) {
            Rhino.Geometry.Point3d camera = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation;
            double closestDistance = double.MaxValue;
            int surfaceIndex = -1;
            Rhino.Geometry.Point3d hitPoint = Rhino.Geometry.Point3d.Unset;
            for (int meshIndex = 0; meshIndex < this.SurfaceMeshes.Count; meshIndex++) {
                int[] faceIds;
                foreach (Rhino.Geometry.Point3d point in Rhino.Geometry.Intersect.Intersection.MeshLine(this.SurfaceMeshes[meshIndex], ray, out faceIds)) {
                    double distance = point.DistanceTo(camera);
                    if (distance < closestDistance) {
                        closestDistance = distance;
                        hitPoint = point;
                        surfaceIndex = meshIndex;
                    }
                }
            }
            if (hitPoint == Rhino.Geometry.Point3d.Unset) {
                return;
            }
            int faceIndex;
            if (!this.FindClosestEdge(surfaceIndex, hitPoint, out faceIndex)) {
                this.EdgeIndex = -1;
                return;
            }
            // pickedFace is stored even if region selection then fails.
            this.pickedFace = faceIndex;
            if (!this.TrySelectRegion(surfaceIndex, faceIndex, hitPoint)) {
                this.EdgeIndex = -1;
                return;
            }
            // Replaces the nearest-edge point that FindClosestEdge stored with the ray hit itself.
            this.VertexPoint3D = hitPoint;
        }

        /// <summary>
        /// Builds the preview. The picked point's position along the picked edge curve becomes a
        /// fraction. Each region face that holds exactly two listed edges then gets a segment
        /// between the break points at that fraction on both of its edges.
        /// </summary>
        protected override void UpdateEdgeBreaks() {
            int curveIndex;
            if (this.CurveToEdgeMap != null) {
                // Looks up the curve index for the edge index; if no curve matches, FirstOrDefault
                // yields 0.
                curveIndex = this.CurveToEdgeMap.Where(pair => pair.Value == this.EdgeIndex).Select(pair => pair.Key).FirstOrDefault();
            }
            else {
                curveIndex = this.EdgeIndex;
            }
            double parameter;
            this.SurfaceCurves[this.SurfaceIndex][curveIndex].ClosestPoint(this.VertexPoint3D, out parameter);
            // Divides by Domain.Max only, which gives a fraction for domains that start at 0:
            // domain [0,4] with closest parameter 1 gives 0.25.
            parameter /= this.SurfaceCurves[this.SurfaceIndex][curveIndex].Domain.Max;
            // The face map and vertex paths are rebuilt only when the picked edge changes; moving
            // along the same edge reuses them.
            if (this.CachedEdgeIndex != this.EdgeIndex) {
                this.FaceEdges = this.BuildFaceEdgeMap();
                this.VertexPaths = this.BuildVertexPaths(parameter);
                this.CachedEdgeIndex = this.EdgeIndex;
            }
            this.PreviewCurves = new System.Collections.Generic.List<Rhino.Geometry.PolylineCurve>();
            System.Collections.Generic.Dictionary<int, Rhino.Geometry.Point3d> breakPoints = new System.Collections.Generic.Dictionary<int, Rhino.Geometry.Point3d>();
            System.Collections.Generic.HashSet<int> faces = this.regionFaces[this.activeRegion];
            foreach (System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<int>> faceEdges in this.FaceEdges) {
                if (faces.Contains(faceEdges.Key)) {
                    if (faceEdges.Value.Count == 2) {
                        foreach (int edgeIndex in faceEdges.Value) {
                            // Each edge gets one break point, shared by both faces beside it, so
                            // neighbouring segments meet exactly and can be joined.
                            if (!breakPoints.ContainsKey(edgeIndex)) {
                                breakPoints.Add(edgeIndex, this.GetBreakPoint(edgeIndex, parameter));
                            }
                        }
                        this.PreviewCurves.Add(new Rhino.Geometry.PolylineCurve(new Rhino.Geometry.Point3d[]{breakPoints[faceEdges.Value[0]], breakPoints[faceEdges.Value[1]]}));
                    }
                }
            }
        }

        /// <summary>
        /// Maps each active-region face to the listed edges that touch it, in edge-list order. The
        /// edge list comes from CurveToEdgeMap when present, otherwise from ExtractEdgeRegion
        /// seeded with the picked edge.
        /// </summary>
        protected override System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> BuildFaceEdgeMap() {
            ClayKernel.Geometry.Clay surface = this.Surfaces[this.SurfaceIndex];
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> faceEdges = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
            System.Collections.Generic.List<int> edges = (this.CurveToEdgeMap != null) ? this.CurveToEdgeMap.Values.ToList() : null;
            if (edges == null) {
                ClayMeshing.SelectionState selection = ClayMeshing.BitArrayHelpers.ExtractEdgeRegion(surface, new System.Collections.Generic.List<int>(){this.EdgeIndex});
                edges = selection.Indices;
            }
            System.Collections.Generic.HashSet<int> faces = this.regionFaces[this.activeRegion];
            foreach (int edgeIndex in edges) {
                int faceSlot = 0;
                while (faceSlot < surface.Edges[edgeIndex].FacesAdj) {
                    int faceIndex = surface.Edges[edgeIndex].Faces[faceSlot];
                    if (faces.Contains(faceIndex)) {
                        if (!faceEdges.ContainsKey(faceIndex)) {
                            faceEdges.Add(faceIndex, new System.Collections.Generic.List<int>(){edgeIndex});
                        }
                        else {
                            faceEdges[faceIndex].Add(edgeIndex);
                        }
                    }
                    faceSlot++;
                }
            }
            return faceEdges;
        }

        /// <summary>
        /// Needs an entry in stripEdges for every selected edge.
        /// </summary>
        private void BuildSplitPolylines(System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> stripEdges) {
            foreach (int edgeIndex in this.selectedEdges) {
                this.CollectSplitEdges(edgeIndex, stripEdges[edgeIndex]);
                if (this.visualizationMode == ClayKernel.VisualizationMode.Basic) {
                    this.BuildPrimitiveSplitPolylines(edgeIndex);
                }
                else {
                    this.BuildSmoothSplitPolylines(edgeIndex);
                }
            }
        }

        /// <summary>
        /// Marked is read from PrimitiveClay, so edges must be primitive indices in both modes.
        /// </summary>
        private void CollectSplitEdges(int key, System.Collections.Generic.HashSet<int> edges) {
            System.Collections.Generic.HashSet<int> split = new System.Collections.Generic.HashSet<int>();
            if (edges.Count > 0) {
                foreach (int edgeIndex in edges) {
                    if (this.clayObject.PrimitiveClay.Edges[edgeIndex].Marked) {
                        split.Add(edgeIndex);
                    }
                }
            }
            if (split.Count <= 0) {
                return;
            }
            this.splitEdges.Add(key, split);
        }

        /// <summary>
        /// Builds polylines for the selected edges themselves, not for their strips.
        /// </summary>
        private void BuildEdgePolylines(System.Collections.Generic.Dictionary<int, System.Collections.Generic.HashSet<int>> stripEdges) {
            System.Collections.Generic.List<int> edges = new System.Collections.Generic.List<int>();
            int index = 0;
            while (index < this.selectedEdges.Count) {
                int edgeIndex = this.selectedEdges[index];
                edges.Add(edgeIndex);
                index++;
            }
            if (this.visualizationMode == ClayKernel.VisualizationMode.Basic) {
                this.BuildPrimitivePolylines(edges);
                return;
            }
            this.BuildSmoothPolylines(edges);
        }

        private bool FindClosestEdge(int surfaceIndex, Rhino.Geometry.Point3d point, out int faceIndex) {
            faceIndex = -1;
            double closestDistance = double.MaxValue;
            System.Collections.Generic.List<Rhino.Geometry.PolylineCurve> curves = this.SurfaceCurves[surfaceIndex];
            for (int curveIndex = 0; curveIndex < curves.Count; curveIndex++) {
                Rhino.Geometry.PolylineCurve curve = curves[curveIndex];
                double parameter;
                if (curve.ClosestPoint(point, out parameter)) {
                    Rhino.Geometry.Point3d closest = curve.PointAt(parameter);
                    double distance = closest.DistanceTo(point);
                    if (distance < closestDistance) {
                        closestDistance = distance;
                        this.SurfaceIndex = surfaceIndex;
                        // When CurveToEdgeMap is present it turns a curve index into an edge
                        // index; otherwise the two indices are equal.
                        this.EdgeIndex = ((this.CurveToEdgeMap != null) ? this.CurveToEdgeMap[curveIndex] : curveIndex);
                        this.VertexPoint3D = closest;
                    }
                }
            }
            if (this.EdgeIndex < -1) {
                return false;
            }
            ClayKernel.Geometry.Clay surface = this.Surfaces[surfaceIndex];
            ClayKernel.Geometry.Edge edge = surface.Edges[this.EdgeIndex];
            if (edge.FacesAdj == 1u) {
                faceIndex = edge.Faces[0];
                return true;
            }
            ClayKernel.Geometry.Face firstFace = surface.Faces[edge.Faces[0]];
            ClayKernel.Geometry.Face secondFace = surface.Faces[edge.Faces[1]];
            ClayKernel.Geometry.Edge firstAdjacent;
            if (!this.TryGetAdjacentEdge(surface, edge, firstFace, out firstAdjacent)) {
                return false;
            }
            ClayKernel.Geometry.Edge secondAdjacent;
            if (!this.TryGetAdjacentEdge(surface, edge, secondFace, out secondAdjacent)) {
                return false;
            }
            Rhino.Geometry.Line firstLine = new Rhino.Geometry.Line((Rhino.Geometry.Point3d)surface.Vertices[firstAdjacent.I].Location, (Rhino.Geometry.Point3d)surface.Vertices[firstAdjacent.J].Location);
            Rhino.Geometry.Line secondLine = new Rhino.Geometry.Line((Rhino.Geometry.Point3d)surface.Vertices[secondAdjacent.I].Location, (Rhino.Geometry.Point3d)surface.Vertices[secondAdjacent.J].Location);
            Rhino.Geometry.Point3d firstClosest = firstLine.ClosestPoint(point, true);
            Rhino.Geometry.Point3d secondClosest = secondLine.ClosestPoint(point, true);
            faceIndex = ((firstClosest - point).Length < (secondClosest - point).Length) ? edge.Faces[0] : edge.Faces[1];
            return true;
        }

        private bool TryGetAdjacentEdge(ClayKernel.Geometry.Clay clay, ClayKernel.Geometry.Edge edge, ClayKernel.Geometry.Face face, out ClayKernel.Geometry.Edge adjacentEdge) {
            adjacentEdge = null;
            for (int slot = 0; slot < face.CurrentEdges; slot++) {
                int candidate = face.Edges[slot];
                if (candidate != this.EdgeIndex) {
                    ClayKernel.Geometry.Edge candidateEdge = clay.Edges[candidate];
                    if (candidateEdge.I == edge.I || candidateEdge.J == edge.I) {
                        adjacentEdge = candidateEdge;
                        break;
                    }
                }
            }
            return (object)adjacentEdge != null;
        }

        /// <summary>
        /// Tries regions in selectedEdges order and activates the first one whose faces contain
        /// faceIndex and whose edges contain either the picked edge or its nearest neighbour in
        /// that face. If only the neighbour is a region edge, EdgeIndex moves to it, so the preview
        /// and trim work from a region edge.
        /// </summary>
        private bool TrySelectRegion(int surfaceIndex, int faceIndex, Rhino.Geometry.Point3d point) {
            foreach (int region in this.selectedEdges) {
                if (this.regionFaces[region].Contains(faceIndex)) {
                    System.Collections.Generic.HashSet<int> edges = this.regionEdges[region];
                    ClayKernel.Geometry.Clay surface = this.Surfaces[surfaceIndex];
                    ClayKernel.Geometry.Edge edge = surface.Edges[this.EdgeIndex];
                    ClayKernel.Geometry.Face face = surface.Faces[faceIndex];
                    int adjacentEdge;
                    if (this.TryGetAdjacentEdge(surface, edge, face, point, out adjacentEdge)) {
                        bool containsEdge = edges.Contains(this.EdgeIndex);
                        bool containsAdjacent = edges.Contains(adjacentEdge);
                        if (containsEdge || containsAdjacent) {
                            if (!containsAdjacent) {
                                this.activeRegion = region;
                                return true;
                            }
                            this.EdgeIndex = adjacentEdge;
                            this.activeRegion = region;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Collects the face's edges, other than EdgeIndex, that share either endpoint with edge; a
        /// quad has two. With one candidate that edge is returned. With two, the one whose segment
        /// is nearer is chosen. Any other count fails.
        /// </summary>
        private bool TryGetAdjacentEdge(ClayKernel.Geometry.Clay clay, ClayKernel.Geometry.Edge edge, ClayKernel.Geometry.Face face, Rhino.Geometry.Point3d point, out int adjacentEdge) {
            adjacentEdge = -1;
            System.Collections.Generic.List<int> candidates = new System.Collections.Generic.List<int>();
            for (int slot = 0; slot < face.CurrentEdges; slot++) {
                int candidate = face.Edges[slot];
                if (candidate != this.EdgeIndex) {
                    ClayKernel.Geometry.Edge candidateEdge = clay.Edges[candidate];
                    if (candidateEdge.I == edge.I || candidateEdge.J == edge.I || candidateEdge.I == edge.J || candidateEdge.J == edge.J) {
                        candidates.Add(candidate);
                    }
                }
            }
            if (candidates.Count != 2) {
                if (candidates.Count != 1) {
                    return false;
                }
                adjacentEdge = candidates[0];
                return true;
            }
            else {
                ClayKernel.Geometry.Edge firstEdge = clay.Edges[candidates[0]];
                ClayKernel.Geometry.Edge secondEdge = clay.Edges[candidates[1]];
                Rhino.Geometry.Line firstLine = new Rhino.Geometry.Line((Rhino.Geometry.Point3d)clay.Vertices[firstEdge.I].Location, (Rhino.Geometry.Point3d)clay.Vertices[firstEdge.J].Location);
                Rhino.Geometry.Line secondLine = new Rhino.Geometry.Line((Rhino.Geometry.Point3d)clay.Vertices[secondEdge.I].Location, (Rhino.Geometry.Point3d)clay.Vertices[secondEdge.J].Location);
                // Projects VertexPoint3D onto each segment, then compares the distances from those
                // projections to point.
                Rhino.Geometry.Point3d firstClosest = firstLine.ClosestPoint(this.VertexPoint3D, true);
                Rhino.Geometry.Point3d secondClosest = secondLine.ClosestPoint(this.VertexPoint3D, true);
                adjacentEdge = ((firstClosest - point).Length < (secondClosest - point).Length) ? candidates[0] : candidates[1];
                return true;
            }
        }
    }
}
