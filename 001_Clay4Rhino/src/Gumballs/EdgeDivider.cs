/*
 * Lets the user pick a point on an edge of one of several Clay surfaces and turns it into break
 * points across the faces that edge's region crosses. Each surface gets a mesh and one two-point
 * curve per edge or per selected edge. A cursor ray, from mouse moves in interactive mode or from
 * the picked point in scripted mode, goes through UpdateFromRay, which finds the hovered edge, may
 * snap to a midpoint and calls UpdateEdgeBreaks. PickDivisionParameters then packages the break
 * points of each face crossed by two region edges.
 */
using System.Linq;

namespace Gumballs {
    internal class EdgeDivider {
        /// <summary>
        /// Segments joining the two break points of each face crossed by two region edges, rebuilt
        /// by UpdateEdgeBreaks and drawn in green by DrawPreview.
        /// </summary>
        protected System.Collections.Generic.List<Rhino.Geometry.PolylineCurve> PreviewCurves;
        public int ModeIndex;
        /// <summary>
        /// Input surfaces; their indices match SurfaceCurves, and SurfaceIndex selects from both.
        /// </summary>
        protected System.Collections.Generic.List<ClayKernel.Geometry.Clay> Surfaces;
        protected System.Collections.Generic.List<System.Collections.Generic.List<Rhino.Geometry.PolylineCurve>> SurfaceCurves;
        protected Rhino.Input.Custom.GetPoint PointPicker;
        /// <summary>
        /// Curve index to edge index, created only when selected edges are given; while it is null,
        /// curve i was built from edge i, so edge and curve indices coincide.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, int> CurveToEdgeMap;
        protected System.Collections.Generic.List<Rhino.Geometry.Mesh> SurfaceMeshes;
        /// <summary>
        /// World-space radius for the midpoint snap, set by OnDynamicDraw; it stays zero until that
        /// handler runs, so no midpoint snap can happen before then.
        /// </summary>
        private double snapDistance;
        /// <summary>
        /// Break point per edge index, shared by the two faces on either side of an edge so each
        /// edge is divided once.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, Rhino.Geometry.Point3d> BreakPoints;
        /// <summary>
        /// Face index to the region edges bounding that face; a face with two entries is crossed by
        /// the division, a face with one sits at an end of the region.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> FaceEdges;
        /// <summary>
        /// Vertex to the side edges walked from it; its keys mark which end of each region edge the
        /// fraction is measured from in GetBreakPoint.
        /// </summary>
        protected System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> VertexPaths;
        protected const int SnapPixels = 15;
        /// <summary>
        /// Edge and surface for which FaceEdges and VertexPaths were last built; -1 forces a
        /// rebuild on the first hit.
        /// </summary>
        protected int CachedEdgeIndex;
        private int cachedSurfaceIndex = -1;
        protected Rhino.Commands.RunMode CommandMode;
        private int edgeIndex;
        private int surfaceIndex;
        private Rhino.Geometry.Point3d vertexPoint3D;
        private System.Collections.Generic.List<EdgeDivisionParameters> divisionParameters;
        /// <summary>
        /// selectedEdges, when given, must hold one list per surface, indexed like surfaces; in
        /// face selection mode those lists hold face indices instead.
        /// </summary>
        internal EdgeDivider(System.Collections.Generic.List<ClayKernel.Geometry.Clay> surfaces, Rhino.Commands.RunMode mode, System.Collections.Generic.List<System.Collections.Generic.List<int>> selectedEdges = null) {
            Surfaces=surfaces;
            CommandMode=mode;
            Initialize(mode, selectedEdges);
        }
        public int EdgeIndex {
            get { return edgeIndex; }
            set { edgeIndex=value; }
        }
        public int SurfaceIndex {
            get { return surfaceIndex; }
            set { surfaceIndex=value; }
        }
        public Rhino.Geometry.Point3d VertexPoint3D {
            get { return vertexPoint3D; }
            set { vertexPoint3D=value; }
        }
        public System.Collections.Generic.List<EdgeDivisionParameters> DivisionParameters {
            get { return divisionParameters; }
            set { divisionParameters=value; }
        }
        /// <summary>
        /// Returns true only when a point was picked and a division exists; a cancelled pick, or
        /// one made while no edge is hovered, returns false.
        /// </summary>
        public bool PickDivisionParameters() {
            // Selection handling is switched off during the pick and turned back on afterwards.
            SelectionCallback.Instance.IsSelectionActive=false;
            Rhino.Input.GetResult result = PointPicker.Get();
            SelectionCallback.Instance.IsSelectionActive=true;
            if(result == Rhino.Input.GetResult.Point) {
                // Scripted runs have no mouse-move events, so the hovered edge and break points
                // are computed here from the picked screen point.
                if(CommandMode == Rhino.Commands.RunMode.Scripted) {
                    System.Drawing.Point screenPoint = PointPicker.Point2d();
                    Rhino.Geometry.Line ray;
                    bool hasLine = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.GetFrustumLine(screenPoint.X, screenPoint.Y, out ray);
                    SurfaceIndex=EdgeIndex=-1;
                    UpdateFromRay(ray);
                }
                DivisionParameters=new System.Collections.Generic.List<EdgeDivisionParameters>();
                if(FaceEdges == null || FaceEdges.Count == 0 || BreakPoints == null || BreakPoints.Count == 0) { return false; }
                // Only faces crossed by two region edges give a parameter set; end faces with one
                // edge are skipped.
                foreach(System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<int>> entry in FaceEdges) {
                    if(entry.Value.Count==2) {
                        EdgeDivisionParameters parameter = new EdgeDivisionParameters();
                        parameter.EdgeIndex1 = entry.Value[0];
                        if(BreakPoints != null) {
                            parameter.PBreak1 = BreakPoints[parameter.EdgeIndex1];
                            parameter.EdgeIndex2 = entry.Value[1];
                            parameter.PBreak2 = BreakPoints[parameter.EdgeIndex2];
                        }
                        DivisionParameters.Add(parameter);
                    }
                }
                return true;
            }
            return false;
        }
        /// <summary>
        /// Picks how the viewport is drawn: two display modes are matched by name, then shading
        /// with or without X-ray, then curves versus hidden.
        /// </summary>
        private static DrawMode GetDrawMode(Rhino.Display.DisplayPipelineAttributes attributes){
            if(attributes.EnglishName == StringTable.GetString(8553)) { return DrawMode.Wireframe; }
            if(attributes.EnglishName == StringTable.GetString(8570)) { return DrawMode.Ghosted; }
            if(attributes.ShadingEnabled) { return (attributes.XrayAllObjects ) ? DrawMode.XRay : DrawMode.Shaded; }
            return attributes.ShowCurves ? DrawMode.Curves : DrawMode.Hidden;
        }
        protected static DrawMode GetCurrentDrawMode() {
            return GetDrawMode(Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.DisplayMode.DisplayAttributes);
        }
        /// <summary>
        /// Builds the per-surface meshes and edge curves, then sets up the point picker; mouse
        /// tracking and preview drawing are hooked up only in interactive mode.
        /// </summary>
        private void Initialize(Rhino.Commands.RunMode mode, System.Collections.Generic.List<System.Collections.Generic.List<int>> selectedEdges = null){
            CachedEdgeIndex=-1;
            SurfaceMeshes=new System.Collections.Generic.List<Rhino.Geometry.Mesh>();
            SurfaceCurves=new System.Collections.Generic.List<System.Collections.Generic.List<Rhino.Geometry.PolylineCurve>>();
            for(int i = 0; i < Surfaces.Count; i++) {
                // Only the mesh is used; a surface whose mesh is null adds nothing to
                // SurfaceMeshes.
                int[] faceMap; System.Collections.Generic.Dictionary<int,System.Collections.Generic.List<int>> vertexFaces; Rhino.Geometry.Mesh mesh = Surfaces[i].ToRhinoMesh(out faceMap,out vertexFaces);
                if(mesh!=null) {
                    SurfaceMeshes.Add(mesh);
                }
                if(selectedEdges == null) {
                    // Curve i is built from edge i, so no index map is needed.
                    SurfaceCurves.Add(BuildAllEdgeCurves(Surfaces[i]));
                } else {
                    SurfaceCurves.Add(BuildSelectedEdgeCurves(Surfaces[i], selectedEdges[i]));
                }
            }
            PointPicker=new Rhino.Input.Custom.GetPoint();
            PointPicker.SetCommandPrompt(LocalizationGlobal.Localization.Localize.sPick_a_point_to_divide);
            PointPicker.ConstrainToTargetPlane();
            PointPicker.PermitOrthoSnap(false);
            PointPicker.PermitObjectSnap(false);
            if(mode==Rhino.Commands.RunMode.Interactive) {
                PointPicker.MouseMove+=OnMouseMove;
                PointPicker.DynamicDraw+=OnDynamicDraw;
            }
        }
        private System.Collections.Generic.List<Rhino.Geometry.PolylineCurve> BuildAllEdgeCurves(ClayKernel.Geometry.Clay clay) {
            System.Collections.Generic.List<Rhino.Geometry.PolylineCurve> curves=new System.Collections.Generic.List<Rhino.Geometry.PolylineCurve>();
            foreach(ClayKernel.Geometry.Edge edge in clay.Edges) {
                Rhino.Geometry.Polyline polyline =new Rhino.Geometry.Polyline();
                polyline.Add(clay.Vertices[edge.I].Location);
                polyline.Add(clay.Vertices[edge.J].Location);
                curves.Add(new Rhino.Geometry.PolylineCurve(polyline));
            }
            return curves;
        }
        /// <summary>
        /// Resets CurveToEdgeMap on each call, so after Initialize it holds the mapping of the last
        /// surface processed.
        /// </summary>
        private System.Collections.Generic.List<Rhino.Geometry.PolylineCurve> BuildSelectedEdgeCurves(ClayKernel.Geometry.Clay clay, System.Collections.Generic.List<int> edgeIndices) {
            CurveToEdgeMap=new System.Collections.Generic.Dictionary<int, int>();
            System.Collections.Generic.List<Rhino.Geometry.PolylineCurve> curves = new System.Collections.Generic.List<Rhino.Geometry.PolylineCurve>();
            // In face selection mode the given indices are faces, so they are resolved and
            // expanded to their edges before curves are built.
            if(SelectionCallback.Instance.SelectionMode==ClayKernel.SelectionMode.Face) {
                System.Collections.Generic.List<int> converted=ClayMeshing.BitArrayHelpers.ResolveSelection(clay, ClayKernel.SelectionMode.Face, edgeIndices).Indices;
                edgeIndices=ClayMeshing.BitArrayHelpers.ExpandToMode(clay, ClayKernel.SelectionMode.Edge, converted, false).Indices;
            }
            foreach(int index in edgeIndices) {
                Rhino.Geometry.Polyline polyline=new Rhino.Geometry.Polyline();
                polyline.Add(clay.Vertices[clay.Edges[index].I].Location);
                polyline.Add(clay.Vertices[clay.Edges[index].J].Location);
                // Records the edge behind the curve about to be appended, keyed by that curve's
                // index.
                CurveToEdgeMap.Add(curves.Count,index);
                curves.Add(new Rhino.Geometry.PolylineCurve(polyline));
            }
            return curves;
        }
        private void OnMouseMove(object sender, Rhino.Input.Custom.GetPointMouseEventArgs args) {
            // Clears the previous hit so HitTestRay and the fallback in UpdateFromRay can tell
            // whether anything was found.
            SurfaceIndex=EdgeIndex=-1;
            System.Drawing.Point windowPoint=args.WindowPoint;
            Rhino.Geometry.Line ray; bool hasLine = args.Viewport.GetFrustumLine(windowPoint.X, windowPoint.Y, out ray);
            UpdateFromRay(ray);
        }
        /// <summary>
        /// Finds the hovered edge and point for a cursor ray, may snap the point to an edge
        /// midpoint, and refreshes the break points; callers set SurfaceIndex and EdgeIndex to -1
        /// first.
        /// </summary>
        protected void UpdateFromRay(Rhino.Geometry.Line ray) {
            HitTestRay(ray);
            if(SurfaceIndex>-1) {
                if(EdgeIndex>-1) {
                    // The midpoint snap follows the Midpoint object snap setting even though the
                    // picker's own object snapping is off.
                    if((Rhino.ApplicationSettings.ModelAidSettings.OsnapModes & Rhino.ApplicationSettings.OsnapModes.Midpoint)== Rhino.ApplicationSettings.OsnapModes.Midpoint) {
                        Rhino.Geometry.Point3d midpoint=Rhino.Geometry.Point3d.Unset;
                        if(CurveToEdgeMap==null) {
                            // Without a map the edge index is also the curve index, so the hovered
                            // edge's own curve gives the midpoint.
                            Rhino.Geometry.PolylineCurve curve=SurfaceCurves[SurfaceIndex][EdgeIndex];
                            midpoint=(curve.PointAtEnd+curve.PointAtStart) / 2.0;
                        } else {
                            double bestDistance=System.Double.MaxValue;
                            // With selected edges the nearest midpoint among the first surface's
                            // curves is used instead of the hovered edge's.
                            foreach(Rhino.Geometry.PolylineCurve candidate in SurfaceCurves[0]) {
                                Rhino.Geometry.Point3d center=(candidate.PointAtStart+candidate.PointAtEnd) / 2.0;
                                double distance=center.DistanceTo(VertexPoint3D);
                                if(distance<bestDistance) {
                                    bestDistance=distance;
                                    midpoint=center;
                                }
                            }
                        }
                        if(midpoint!=Rhino.Geometry.Point3d.Unset) {
                            // Snaps only inside the screen-derived radius; e.g. 15 pixels at 3
                            // pixels per unit allows 5 world units.
                            if(VertexPoint3D.DistanceTo(midpoint)<snapDistance) {
                                VertexPoint3D=midpoint;
                            }
                        }
                    }
                }
            }
            // When the mesh hit found no edge, the edge curve nearest the ray is taken instead and
            // the break points are left as they were.
            if(EdgeIndex<0) {
                double nearest=System.Double.MaxValue; int i=0;
                for(; i<SurfaceMeshes.Count; i++) {
                    Rhino.Geometry.Point3d pointOnRay, pointOnCurve; int curveIndex;
                    if(ray.ToNurbsCurve().ClosestPoints(SurfaceCurves[i], out pointOnRay, out pointOnCurve, out curveIndex)) {
                        double distance=pointOnCurve.DistanceTo(pointOnRay);
                        if(distance<nearest) {
                            nearest=distance;
                            SurfaceIndex=i;
                            EdgeIndex=(CurveToEdgeMap==null) ? curveIndex : CurveToEdgeMap[curveIndex];
                            VertexPoint3D=pointOnCurve;
                        }
                    }
                }
            } else {
                UpdateEdgeBreaks();
            }
        }
        /// <summary>
        /// Sets SurfaceIndex, EdgeIndex and VertexPoint3D from a ray. In curve display mode it
        /// picks the edge curve nearest the ray; otherwise it takes the ray-mesh hit nearest the
        /// camera, so a front surface wins over one behind it, and hands that point to
        /// RefineEdgeHit.
        /// </summary>
        protected virtual void HitTestRay(Rhino.Geometry.Line ray) {
            Rhino.Geometry.Point3d cameraLocation = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.CameraLocation;
            double bestDistance=System.Double.MaxValue; int i; Rhino.Geometry.Point3d pointOnRay, pointOnCurve; int curveIndex; double distance;
            if(GetCurrentDrawMode() == DrawMode.Curves) {
                for(i=0; i<SurfaceMeshes.Count; i++) {
                    if(ray.ToNurbsCurve().ClosestPoints(SurfaceCurves[i], out pointOnRay, out pointOnCurve, out curveIndex)) {
                        distance=pointOnRay.DistanceTo(pointOnCurve);
                        if(distance<bestDistance) {
                            bestDistance=distance;
                            SurfaceIndex=i;
                            EdgeIndex=(CurveToEdgeMap==null) ? curveIndex : CurveToEdgeMap[curveIndex];
                            VertexPoint3D=pointOnCurve;
                        }
                    }
                }
            } else {
                Rhino.Geometry.Point3d hitPoint=Rhino.Geometry.Point3d.Unset;
                double nearest=System.Double.MaxValue; int meshIndex=-1;
                // Mesh j is treated as surface j when looking up SurfaceCurves.
                for(int j=0; j < SurfaceMeshes.Count; j++) {
                    int[] faceIds;
                    foreach(Rhino.Geometry.Point3d point in Rhino.Geometry.Intersect.Intersection.MeshLine(SurfaceMeshes[j], ray, out faceIds)) {
                        double cameraDistance = point.DistanceTo(cameraLocation);
                        if(cameraDistance<nearest) {
                            nearest=cameraDistance;
                            hitPoint=point;
                            meshIndex=j;
                        }
                    }
                }
                if(hitPoint!=Rhino.Geometry.Point3d.Unset){ RefineEdgeHit(meshIndex, hitPoint, out nearest); } 
            }
        }
        /// <summary>
        /// Picks the surface's edge curve nearest the given point and stores its edge index and the
        /// closest point on it; distance returns that gap, or MaxValue if no closest point is
        /// found.
        /// </summary>
        protected virtual void RefineEdgeHit(int surface, Rhino.Geometry.Point3d point, out double distance) {
            distance=System.Double.MaxValue;
            System.Collections.Generic.List<Rhino.Geometry.PolylineCurve> curves=SurfaceCurves[surface];
            for(int i=0; i<curves.Count; i++) {
                Rhino.Geometry.PolylineCurve curve=curves[i]; double parameter;
                if(curve.ClosestPoint(point, out parameter)) {
                    Rhino.Geometry.Point3d closest = curve.PointAt(parameter);
                    double current=closest.DistanceTo(point);
                    if(current<distance) {
                        distance=current;
                        SurfaceIndex=surface;
                        EdgeIndex=(CurveToEdgeMap==null) ? i : CurveToEdgeMap[i];
                        VertexPoint3D=closest;
                    }
                }
            }
        }
        /// <summary>
        /// Recomputes the division from the hovered point. The point's parameter on its edge curve,
        /// divided by the domain end, gives the fraction used on every region edge; e.g. a
        /// parameter of 0.3 on a domain ending at 1 gives 0.3.
        /// </summary>
        protected virtual void UpdateEdgeBreaks() {
            int curveIndex; if(CurveToEdgeMap != null) {
                // The curve index is the first map key whose value equals EdgeIndex.
                System.Collections.Generic.IEnumerator<int> keys = CurveToEdgeMap.Where(IsCurrentEdge).Select(pair=>pair.Key).GetEnumerator(); bool found = keys.MoveNext(); curveIndex = keys.Current;
            } else { curveIndex=EdgeIndex; }
            double parameter; bool hasParameter = SurfaceCurves[SurfaceIndex][curveIndex].ClosestPoint(VertexPoint3D, out parameter);
            parameter/= SurfaceCurves[SurfaceIndex][curveIndex].Domain.Max;
            // Ring and side walk are rebuilt only when the hovered edge or surface changes, while the
            // fraction is updated on every call. FaceEdges must be built first because
            // BuildVertexPaths reads it.
            if(CachedEdgeIndex!=EdgeIndex || cachedSurfaceIndex!=SurfaceIndex) {
                FaceEdges=BuildFaceEdgeMap();
                VertexPaths=BuildVertexPaths(parameter);
                CachedEdgeIndex=EdgeIndex;
                cachedSurfaceIndex=SurfaceIndex;
            }
            PreviewCurves=new System.Collections.Generic.List<Rhino.Geometry.PolylineCurve>();
            BreakPoints=new System.Collections.Generic.Dictionary<int, Rhino.Geometry.Point3d>();
            // Each face crossed by two region edges gets its two break points and a preview
            // segment joining them across the face.
            foreach(System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<int>> faceEntry in FaceEdges) {
                if(faceEntry.Value.Count==2) {
                    foreach(int edge in faceEntry.Value) {
                        if(!BreakPoints.ContainsKey(edge)) {
                            BreakPoints.Add(edge, GetBreakPoint(edge, parameter));
                        }
                    }
                    PreviewCurves.Add(new Rhino.Geometry.PolylineCurve(new Rhino.Geometry.Point3d[] { BreakPoints[faceEntry.Value[0]], BreakPoints[faceEntry.Value[1]] }));
                }
            }
        }
        protected System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> BuildVertexPaths(double parameter) {
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> paths = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
            ClayKernel.Geometry.Clay clay = Surfaces[SurfaceIndex]; int vertex, startVertex, maxIterations, iteration, closed;
            if(VertexPoint3D.DistanceTo(clay.Vertices[clay.Edges[EdgeIndex].I].Location)<VertexPoint3D.DistanceTo(clay.Vertices[clay.Edges[EdgeIndex].J].Location)) {
                vertex=(parameter<0.5) ? clay.Edges[EdgeIndex].I : clay.Edges[EdgeIndex].J;
            } else {
                vertex=(parameter>0.5) ? clay.Edges[EdgeIndex].I : clay.Edges[EdgeIndex].J;
            }
            startVertex=vertex;
            // The iteration limit of twice the face count bounds the walk when the loop condition
            // is never met.
            maxIterations=2*FaceEdges.Count;
            iteration=0;
            closed=0;
            // Stops once the collected vertices number the faces (plus one after a step through a
            // single face), when no four-sided crossed face touches the vertex, or after the
            // iteration limit.
            while(paths.Count!=FaceEdges.Count + closed) {
                System.Collections.Generic.HashSet<int> faces = new System.Collections.Generic.HashSet<int>();
                foreach(System.Collections.Generic.KeyValuePair<int, System.Collections.Generic.List<int>> faceEntry in FaceEdges) {
                    if(faceEntry.Value.Count>=2) {
                        if(clay.Faces[faceEntry.Key].CurrentEdges==4) {
                            for(int k=0; k < clay.Faces[faceEntry.Key].Vertices.Length; k++) {
                                if(clay.Faces[faceEntry.Key].Vertices[k]==vertex) { bool added = faces.Add(faceEntry.Key);
                                    break;
                                }
                            }
                        }
                    }
                }
                if(faces.Count==0 || iteration>maxIterations) { break; }
                // Candidates are the edges of those faces that are not region edges, i.e. the
                // sides joining consecutive region edges.
                System.Collections.Generic.List<int> candidateEdges = new System.Collections.Generic.List<int>();
                foreach(int face in faces) {
                    for(int k=0; k<clay.Faces[face].CurrentEdges; k++) {
                        if(!FaceEdges[face].Contains(clay.Faces[face].Edges[k])) {
                            candidateEdges.Add(clay.Faces[face].Edges[k]);
                        }
                    }
                }
                int visitedCount=0;
                foreach(int edge in candidateEdges) {
                    // Only the first candidate touching the current vertex is followed; the walk
                    // moves to its other end and records the edge under the vertex it left.
                    if(clay.Edges[edge].I==vertex || clay.Edges[edge].J==vertex) {
                        if(clay.Edges[edge].I==vertex) {
                            if(paths.ContainsKey(clay.Edges[edge].J)) { visitedCount++;
                                // A step back to an already collected vertex is taken only when
                                // one face is in play, recording the edge and restarting from the
                                // start vertex; otherwise the next candidate is tried.
                                if(faces.Count!=1) { continue; }
                                if(!paths.ContainsKey(vertex)) { paths.Add(vertex, new System.Collections.Generic.List<int>()); }
                                paths[vertex].Add(edge);
                                vertex=startVertex;
                            } else {
                                if(!paths.ContainsKey(vertex)) { paths.Add(vertex, new System.Collections.Generic.List<int>()); }
                                paths[vertex].Add(edge);
                                vertex=clay.Edges[edge].J;
                            }
                        } else {
                            if(paths.ContainsKey(clay.Edges[edge].I)) { visitedCount++;
                                if(faces.Count!=1) { continue; }
                                if(!paths.ContainsKey(vertex)) { paths.Add(vertex, new System.Collections.Generic.List<int>()); }
                                paths[vertex].Add(edge);
                                vertex=startVertex;
                            } else {
                                if(!paths.ContainsKey(vertex)) { paths.Add(vertex, new System.Collections.Generic.List<int>()); }
                                paths[vertex].Add(edge);
                                vertex=clay.Edges[edge].I;
                            }
                        }
                        break;
                    }
                }
                if(faces.Count==1) { closed=1; }
                iteration++;
                // Whenever the limit is passed or two candidates led back to collected vertices,
                // the current vertex is still recorded, even with no edges.
                if(iteration>maxIterations || visitedCount==2) {
                    if(!paths.ContainsKey(vertex)) { paths.Add(vertex, new System.Collections.Generic.List<int>()); }
            }   }
            return paths;
        }
        /// <summary>
        /// Maps each face touching the region edges to the region edges on its border. The region
        /// is taken from the hovered edge when no edges were selected, or is the selected edges of
        /// the last surface built.
        /// </summary>
        protected virtual System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> BuildFaceEdgeMap() {
            ClayKernel.Geometry.Clay clay = Surfaces[SurfaceIndex];
            System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>> faceEdges = new System.Collections.Generic.Dictionary<int, System.Collections.Generic.List<int>>();
            System.Collections.Generic.List<int> edges;
            if(CurveToEdgeMap == null) {
                ClayMeshing.SelectionState ring=ClayMeshing.BitArrayHelpers.ExtractEdgeRegion(clay,new System.Collections.Generic.List<int>() { EdgeIndex });
                edges = ring.Indices;
            } else { edges = CurveToEdgeMap.Values.ToList(); }
            foreach(int item in edges) {
                int edge = item;
                for(int k = 0; k < clay.Edges[edge].FacesAdj; k++) {
                    if(!faceEdges.ContainsKey(clay.Edges[edge].Faces[k])) {
                        faceEdges.Add(clay.Edges[edge].Faces[k], new System.Collections.Generic.List<int>() { edge });
                    } else {
                        faceEdges[clay.Edges[edge].Faces[k]].Add(edge);
                    }
                }
            }
            return faceEdges;
        }
        /// <summary>
        /// Converts SnapPixels into world units at the hovered point before drawing; the scale
        /// guard avoids dividing by a near-zero scale.
        /// </summary>
        private void OnDynamicDraw(object sender, Rhino.Input.Custom.GetPointDrawEventArgs args) {
            double scale; if(args.Viewport.GetWorldToScreenScale(VertexPoint3D, out scale)) {
                if(scale>Rhino.RhinoMath.SqrtEpsilon) {
                    snapDistance=SnapPixels/scale;
                }
            }
            DrawPreview(args.Display);
        }
        protected virtual void DrawPreview(Rhino.Display.DisplayPipeline display) {
            if(PreviewCurves==null) { return; }
            foreach(Rhino.Geometry.PolylineCurve curve in PreviewCurves) {
                 display.DrawCurve(curve, System.Drawing.Color.Green,4);
            }
        }
        protected Rhino.Geometry.Point3d GetBreakPoint(int edgeIndex, double parameter) {
            ClayKernel.Geometry.Clay clay = Surfaces[SurfaceIndex];
            ClayKernel.Geometry.Edge edge = clay.Edges[edgeIndex];
            Rhino.Geometry.PolylineCurve curve=new Rhino.Geometry.PolylineCurve(new Rhino.Geometry.Point3d[] {clay.Vertices[edge.I].Location,clay.Vertices[edge.J].Location});
            if(!VertexPaths.ContainsKey(edge.I)) {
                parameter=1.0-parameter;
            }
            return curve.PointAt(parameter);
        }
        /// <summary>
        /// Predicate for finding the CurveToEdgeMap entry of the hovered edge.
        /// </summary>
        private bool IsCurrentEdge(System.Collections.Generic.KeyValuePair<int, int> pair) { return pair.Value==EdgeIndex; }
        /// <summary>
        /// Display styles told apart by GetDrawMode; only Curves changes behaviour, switching
        /// HitTestRay to ray-to-curve picking.
        /// </summary>
        protected enum DrawMode {
            Hidden,
            Wireframe,
            Shaded,
            Ghosted,
            XRay,
            Curves,
        }
    }
}
