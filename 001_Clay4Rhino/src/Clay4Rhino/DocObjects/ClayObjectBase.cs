/*
 * Wraps a Clay control cage (`_primitive`) and its subdivided version (`_smooth`) as a Rhino
 * custom mesh object. It keeps Rhino meshes built from both, along with `ClayObjectMappings` that
 * translate between Rhino mesh component indices and clay vertex, edge and face indices. While
 * `SelectionCallback.Instance` is active, drawing and picking are replaced: frustum hits become
 * sub-object `ObjRef`s, partial groups are completed, and in Cage mode indices are mapped between
 * the cage and smooth meshes. Every selection change made here goes through `SelectComponent` or
 * `SelectObject`, which detach the callback's document handlers around the base call.
 * `SetPickResult` stores the hovered components that the draw code reads back, and `RebuildMeshes`
 * regenerates meshes and mappings after transforms, morphs or smooth-level changes.
 */
using Clay4Rhino.App;
using static Clay4Rhino.App.Settings;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using Gumballs;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.DocObjects.Custom;
using Rhino.Geometry;
using Rhino.Input.Custom;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml;
using System.Runtime.Serialization;
using System.Windows.Forms;
using SelectionMode = ClayKernel.SelectionMode;

namespace Clay4Rhino.DocObjects
{
    /// <summary>
    /// Derived classes supply `GetClay` and `TransformComponents`; this base owns the cage and
    /// smooth clays, their meshes and mappings, and all sub-object selection logic.
    /// </summary>
    public abstract class ClayObjectBase : CustomMeshObject
    {
        internal const string ClayObjectName = "Clay Object";
        internal const string ClayObjectsName = "Clay Objects";

        #region  Members
        /// <summary>
        /// Brightness limit for `ReduceColor`: only colors whose brightest channel exceeds 70 are
        /// darkened, and each channel loses at most 70.
        /// </summary>
        private const int Threshold = 70;
        private const float MaxRgbValue = 255.0f;
        /// <summary>
        /// Cached array 0..n-1 of face indices for `DrawUniformMesh`, rebuilt only when the target
        /// face count changes.
        /// </summary>
        private int[] _faceDrawingIndicesArray;
        /// <summary>
        /// Unwelded copy of the cage mesh used for shaded drawing in Basic view mode; created by
        /// `CreateBasicVisualizationMesh`.
        /// </summary>
        private Mesh _visualizationMeshBasic;
        /// <summary>
        /// Components currently under the cursor, set by `SetPickResult` and read by
        /// `GetPickedComponents` for hover overlays; null means nothing is hovered.
        /// </summary>
        private ComponentIndex[] _renamedCI;
        /// <summary>
        /// Pick style of the last `OnPick` while editing; `HoldingInfoExists` and
        /// `RenderHoldingInfoExists` only return true after a point pick.
        /// </summary>
        private PickStyle _selectionStyle;

        protected EdgesDrawer _basicEdgesDrawer;
        protected bool _fastPreview;
        /// <summary>
        /// Mappings between the cage-derived Rhino mesh and the cage clay (`SourceIndices`,
        /// `EdgeFaceLinks`, `TopologyEdgeToEdges`, `EdgeTopologyEdges`, vertex maps).
        /// </summary>
        protected ClayObjectMappings _mappingsBasic;
        /// <summary>
        /// Same kinds of mappings for the mesh generated from `_smooth`; built partially by
        /// `UpdateSmoothMesh`.
        /// </summary>
        protected ClayObjectMappings _mappingsSmooth;
        protected Clay _primitive;
        protected Clay _smooth;
        protected SmoothEdgesDrawer _smoothEdgesDrawer;
        /// <summary>
        /// Number of subdivision levels `UpdateSmoothMesh` asks `SubdivideLevels` to reach.
        /// </summary>
        protected int _smoothLevel;
        protected VisualizationMode _viewMode;
        #endregion

        #region Object control
        /// <summary>
        /// When true, `OnPick` applies the picked components to the sub-object selection at once
        /// through `HandleObjrefsExtended`.
        /// </summary>
        internal bool SelectOnPick;
        internal Guid ClayGuid;
        /// <summary>
        /// Rhino mesh generated from the cage by `UpdateBasicMesh`; in Cage mode it is
        /// `ActiveMesh`, used for picking and overlays while the object's own geometry is the
        /// smooth mesh.
        /// </summary>
        internal Mesh BasicMesh;
        internal Guid SmoothId;
        internal bool IsIdAssigned;
        #endregion

        internal abstract Clay GetClay();

        internal abstract void TransformComponents(Transform transform, List<int> indices, bool isPreview = false);

        #region Basic interface
        protected ClayObjectBase()
            : base()
        {
        }

        protected ClayObjectBase(Mesh mesh)
            : base(mesh)
        {
        }

        protected ClayObjectBase(Mesh mesh, int smoothLevel, VisualizationMode viewMode)
            : base(mesh)
        {
            _smoothLevel = smoothLevel;
            _viewMode = viewMode;
        }

        /// <summary>
        /// Full constructor: prepares only what the given view mode needs. Smooth creates the
        /// smooth edges drawer from `smoothedClay`. Cage regenerates `BasicMesh` and its basic
        /// index arrays without replacing the object's mesh. Any other mode creates the cage edges
        /// drawer and the unwelded shading copy of `mesh`.
        /// </summary>
        protected ClayObjectBase(Clay primitive, Mesh mesh, ClayObjectMappings mappingsBasic, ClayObjectMappings mappingsSmooth, int smoothLevel, Clay smoothedClay, VisualizationMode viewMode) : this(mesh, smoothLevel, viewMode)
        {
            _primitive = primitive;
            _smooth = smoothedClay;

            _mappingsBasic = mappingsBasic;
            _mappingsSmooth = mappingsSmooth;

            if (_viewMode == VisualizationMode.Smooth)
                _smoothEdgesDrawer = new SmoothEdgesDrawer(_smooth, _primitive, _smoothLevel);
            else if (_viewMode == VisualizationMode.Cage)
                UpdateBasicMesh(false, false);
            else
            {
                _basicEdgesDrawer = new EdgesDrawer(_primitive);

                CreateBasicVisualizationMesh(mesh);
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Mappings for the mesh that picking runs on: basic mappings in Basic and Cage modes,
        /// matching `ActiveMesh`; smooth mappings only in Smooth mode.
        /// </summary>
        internal ClayObjectMappings ViewMappings
        {
            get { return _viewMode != VisualizationMode.Smooth ? _mappingsBasic : _mappingsSmooth; }
        }

        internal ClayObjectMappings PrimitiveMappings
        {
            // Returns the smooth mappings in Smooth and Cage modes and the basic mappings only in
            // Basic mode; `SmoothedMappings` and `PrimaryMappings` follow the same rule.
            get { return _viewMode != VisualizationMode.Basic ? _mappingsSmooth : _mappingsBasic; }
        }

        internal ClayObjectMappings SmoothedMappings
        {
            get { return _viewMode != VisualizationMode.Basic ? _mappingsSmooth : _mappingsBasic; }
        }

        internal ClayObjectMappings DisplayMappings
        {
            // Used by the edge hover overlay to decide which topology edges of `ActiveMesh` get
            // drawn.
            get { return _viewMode != VisualizationMode.Smooth ? _mappingsBasic : _mappingsSmooth; }
        }

        internal ClayObjectMappings PrimaryMappings
        {
            get { return _viewMode != VisualizationMode.Basic ? _mappingsSmooth : _mappingsBasic; }
        }

        internal bool FastPreview
        {
            set { _fastPreview = value; }
        }

        internal bool HasClayId
        {
            // True once the flag has been set or a non-empty `ClayGuid` has been assigned;
            // `OnDuplicate` copies both.
            get { return IsIdAssigned || ClayGuid != Guid.Empty; }
        }

        internal Clay PrimitiveClay
        {
            get { return _primitive; }
        }

        internal Clay SmoothClay
        {
            get { return _smooth; }
        }

        internal int SmoothLevel
        {
            get { return _smoothLevel; }
        }

        internal VisualizationMode ViewMode
        {
            get { return _viewMode; }
        }

        /// <summary>
        /// The layer and material of the object's attributes.
        /// </summary>
        internal int LayerIndex => Attributes.LayerIndex;

        internal int Material => Attributes.MaterialIndex;

        internal Mesh ActiveMesh
        {
            // The object's own geometry in Basic and Smooth modes; in Cage mode, the separately
            // kept cage mesh `BasicMesh`.
            get { return _viewMode != VisualizationMode.Cage ? MeshGeometry : BasicMesh; }
        }

        internal PickStyle SelectionStyle
        {
            get { return _selectionStyle; }
            private set { _selectionStyle = value; }
        }

        private Clay DisplayClay
        {
            // Clay whose vertex locations `DrawModeSelectionPoint` draws: the cage clay unless in
            // Smooth mode.
            get { return _viewMode != VisualizationMode.Smooth ? PrimitiveClay : SmoothClay; }
        }

        private RhinoDoc Doc
        {
            // Falls back to the active document when the object is not yet attached to one, so
            // layer lock checks still have a document.
            get { return Document ?? RhinoDoc.ActiveDoc; }
        }
        #endregion

        #region Drawing and selection
        internal void DrawPreview(DrawEventArgs e)
        {
            // Entry point for display conduits: the `conduit` flag lets `DrawInEdit` draw the
            // shaded mesh even in the display mode that `OnDraw` leaves to Rhino.
            ReallyOnDraw(e, true);
        }

        private void ReallyOnDraw(DrawEventArgs e, bool conduit)
        {
            // The custom edit drawing only replaces the default mesh drawing while the selection
            // callback is active.
            if (SelectionCallback.Instance.IsActive)
                DrawInEdit(e, conduit);
            else
                base.OnDraw(e);
        }

        internal void DrawEdges(DisplayPipeline display, Color overlappingPointsColor)
        {
            // Needs the drawer for the current mode to exist. The constructors,
            // `UpdateSmoothMesh`, `UpdateBasicMesh` and `CopyBase` are where the drawers are
            // created.
            if (_viewMode == VisualizationMode.Smooth)
                _smoothEdgesDrawer.DrawEdges(display, overlappingPointsColor, ClaySettings.ColorCrease, ClaySettings.ColorBoundary, ClaySettings.ColorSelected, ClaySettings.EdgeSize);
            else
                _basicEdgesDrawer.DrawEdges(display, overlappingPointsColor, ClaySettings.ColorCrease, ClaySettings.ColorBoundary, ClaySettings.ColorSelected, ClaySettings.EdgeSize);

        }
        #endregion

        /// <summary>
        /// Override this function to perform custom drawing when an object is being edited.
        /// Here you can draw the symmetry plane etc.
        /// </summary>
        /// <param name="e">DrawEventArgs.</param>
        protected virtual void DrawInEdit(DrawEventArgs e, bool conduit)
        {
            // The layer- or object-resolved draw color; used for wires and point overlays.
            var color = this.Attributes.DrawColor(e.RhinoDoc);

            // Saved so the end of the method can restore them after drawing with neutral depth and
            // camera-facing bias.
            var originalDepthMode = e.Display.DepthMode;
            var originalBiasMode = e.Display.ZBiasMode;

            // Compared against the pipeline's English name so the check works whatever the UI
            // language; in that mode depth testing is turned off for everything drawn here.
            var isArchiveDisplayMode = e.Display.DisplayPipelineAttributes.EnglishName == StringTable.GetString(8570);

            // Pushes here are matched by the pops after all drawing, so the pipeline's depth state
            // is unchanged for whatever is drawn next.
            e.Display.PushDepthTesting(!isArchiveDisplayMode);
            e.Display.PushDepthWriting(true);
            e.Display.DepthMode = DepthMode.Neutral;
            // Biases geometry toward the camera so wires, highlighted faces and points drawn over
            // the shaded mesh are not hidden by it.
            e.Display.ZBiasMode = ZBiasMode.TowardsCamera;

            // In this mode the shaded mesh is only drawn for conduit calls. Face overlays depend
            // on the selection mode (front side for Face, whole-mesh tint for None), wires on the
            // mode's wire setting, and points on Point mode.
            var isToonDisplayMode = e.Display.DisplayPipelineAttributes.EnglishName == StringTable.GetString(8553);


            // draw shaded mesh
            if (e.Display.DisplayPipelineAttributes.ShadingEnabled)
                if (!isToonDisplayMode || conduit)
                    DrawModeShaded(e, conduit);                 

            // draw shaded faces
            if (SelectionCallback.Instance.SelectionMode == SelectionMode.Face)
                DrawModeSelectionFaceOnFrontSide(e);
            else if (SelectionCallback.Instance.SelectionMode == SelectionMode.None)
                DrawModeSelectionFaceOnBackSide(e);

            // draw edges
            if (e.Display.DisplayPipelineAttributes.MeshSpecificAttributes.ShowMeshWires)
                DrawWireframe(e, color);

            // draw overlapping points
            if (SelectionCallback.Instance.SelectionMode == SelectionMode.Point)
                DrawModeSelectionPoint(e, color);

            // Pops must mirror the pushes above; a missing pop would leave depth testing or
            // writing changed for later objects.
            e.Display.PopDepthTesting();
            e.Display.PopDepthWriting();

            e.Display.ZBiasMode = originalBiasMode;
            e.Display.DepthMode = originalDepthMode;
        }

        protected virtual void DrawSymmetryEdges(DrawEventArgs e)
        {
        }

        /// <summary>
        /// In the display mode matched by string table entry 8553, the object is always drawn by
        /// Rhino's default code; edit overlays then only come through `DrawPreview`.
        /// </summary>
        protected override void OnDraw(DrawEventArgs e)
        {
            if (e.Display.DisplayPipelineAttributes.EnglishName == StringTable.GetString(8553))
            {
                base.OnDraw(e);

                return;
            }

            ReallyOnDraw(e, false);
        }

        /// <summary>
        /// Darkens bright colors in proportion to each channel. Example (200,100,50): max 200 &gt;
        /// 70, so decrements are round(70·200/255)=55, round(70·100/255)=27 and
        /// round(70·50/255)=14, giving (145,73,36). A color with every channel at most 70 is
        /// returned unchanged.
        /// </summary>
        private Color ReduceColor(Color incomingColor)
        {
            if (Math.Max(Math.Max(incomingColor.R, incomingColor.G), incomingColor.B) > Threshold)
            {
                float rRatio = incomingColor.R / MaxRgbValue;
                float gRatio = incomingColor.G / MaxRgbValue;
                float bRatio = incomingColor.B / MaxRgbValue;

                int decrementR = Convert.ToInt32(Threshold * rRatio);
                int decrementG = Convert.ToInt32(Threshold * gRatio);
                int decrementB = Convert.ToInt32(Threshold * bRatio);

                return Color.FromArgb(Math.Max(0, incomingColor.R - decrementR), Math.Max(0, incomingColor.G - decrementG), Math.Max(0, incomingColor.B - decrementB));
            }

            return incomingColor;
        }

        #region Custom drawing
        /// <summary>
        /// Edges are always drawn; the selected and hovered overlays are skipped when the object or
        /// its layer is locked, so locked objects show no selection feedback.
        /// </summary>
        private void DrawNiceEdges(DrawEventArgs dea, Color overlappingPointsColor)
        {
            DrawEdges(dea.Display, overlappingPointsColor);

            if (IsLocked || Doc.Layers[this.Attributes.LayerIndex].IsLocked)
                return;

            DrawSelectedOverlay(dea);
            DrawSelectedSubOverlay(dea);
        }

        private void DrawWireframe(DrawEventArgs dea, Color color)
        {
            DrawNiceEdges(dea, color);
            DrawSymmetryEdges(dea);
        }

        /// <summary>
        /// Draws the hovered edges stored in `_renamedCI` with the hover color and size; only in
        /// Edge mode.
        /// </summary>
        private void DrawSelectedSubOverlay(DrawEventArgs dea)
        {
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edge)
                return;

            ComponentIndex[] picked = GetPickedComponents();

            DrawOneHolderEditSelectedSubOverlay(dea,
                picked,
                ClaySettings.ColorOver,
                ClaySettings.EdgeOverSize);
        }

        /// <summary>
        /// Draws currently selected edges. In Cage mode the stored selection refers to the smooth
        /// mesh, so it is mapped back to cage topology edges before drawing on `ActiveMesh`.
        /// </summary>
        private void DrawSelectedOverlay(DrawEventArgs dea)
        {
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Edge)
                return;

            ComponentIndex[] selected = base.GetSelectedSubObjects();

            DrawOneHolderEditSelectedSubOverlay(dea,
                MapToBasicEdges(selected),
                ClaySettings.ColorSelected,
                ClaySettings.EdgeSelectedSize);
        }

        /// <summary>
        /// Reduces `ComponentIndex` values to plain face indices for `DrawMeshShaded`; the
        /// component type is not checked. Null or empty input draws nothing.
        /// </summary>
        private void DrawOneHolderFaces(DrawEventArgs dea, Mesh target, ComponentIndex[] indices, DisplayMaterial material)
        {
            if (indices == null || indices.Length == 0)
                return;

            var convertedIndices = new int[indices.Length];

            for (int i = 0; i < indices.Length; i++)
                convertedIndices[i] = indices[i].Index;

            dea.Display.DrawMeshShaded(target, material, convertedIndices);
        }

        /// <summary>
        /// Draws faces of `ActiveMesh`: the selected set with the UnSelected material first, then
        /// the hovered set with the Selected material on top.
        /// </summary>
        private void DrawModeSelectionFaceOnFrontSide(DrawEventArgs dea)
        {
            if (IsLocked || Doc.Layers[this.Attributes.LayerIndex].IsLocked)
                return;

            DrawSelectedFaces(dea, ActiveMesh);
            DrawPickedFaces(dea, ActiveMesh);
        }

        private void DrawPickedFaces(DrawEventArgs dea, Mesh target)
        {
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
                return;

            ComponentIndex[] picked = GetPickedComponents();

            DrawOneHolderFaces(dea, target, picked, ClaySettings.Materials.Selected);
        }

        private void DrawSelectedFaces(DrawEventArgs dea, Mesh target)
        {
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.Face)
                return;

            ComponentIndex[] selected = base.GetSelectedSubObjects();

            // In Cage mode the selection is held as smooth-mesh faces, so it is mapped to the cage
            // mesh faces of the same clay faces before drawing.
            DrawOneHolderFaces(dea, target, MapToBasicFaces(selected), ClaySettings.Materials.UnSelected);
        }

        private void DrawOneHolderEditSelectedSubOverlay(DrawEventArgs dea, ComponentIndex[] indices, Color color, int thickness)
        {
            // A null array or any mode other than Edge draws nothing; an empty array draws an
            // empty line set.
            if (indices == null || SelectionCallback.Instance.SelectionMode != SelectionMode.Edge)
                return;

            List<Line> lines = new List<Line>(indices.Length);

            // Only indices that are keys of `DisplayMappings.TopologyEdgeToEdges` are drawn; the
            // line itself is taken from `ActiveMesh` topology edges.
            foreach (ComponentIndex index in indices)
                if (DisplayMappings.TopologyEdgeToEdges.ContainsKey(index.Index))
                    lines.Add(ActiveMesh.TopologyEdges.EdgeLine(index.Index));

            dea.Display.DrawLines(lines, color, thickness);
        }

        private void DrawModeShaded(DrawEventArgs dea, bool conduit = false)
        {
            Color color = this.Attributes.DrawColor(dea.RhinoDoc);

            // Black is swapped for a fixed light gray, because `ReduceColor` would leave black
            // unchanged and the mesh would render as a flat black shape.
            if (color.Equals(Color.Black))
                color = Color.FromArgb(186, 186, 186);
            else
                color = ReduceColor(color);

            var material = new DisplayMaterial(color) {Shine = 0.5};

            // In the display mode matched by entry 8570 (the same one that disables depth testing
            // above), the shaded mesh is drawn 60 percent transparent.
            if (dea.Display.DisplayPipelineAttributes.EnglishName == StringTable.GetString(8570))
                material.Transparency = 0.6;

            // Basic mode shades the unwelded copy; Smooth and Cage shade the object's own
            // geometry, which is the smooth mesh in those modes.
            Mesh mesh = _viewMode == VisualizationMode.Basic ? _visualizationMeshBasic : MeshGeometry;          

            if (conduit)
                DrawUniformMesh(dea, mesh, material);
            else
                DrawUniformMesh(dea, mesh, material);
        }

        /// <summary>
        /// Special method used for drawing subdivided meshes with uniform color, e.g. Figure colored in white color.
        /// All faces will forcedly have the same color.
        /// To accomplish that, just build the faces indices array on the first call and reuse it for every new frame (one refresh).
        /// </summary>
        private void DrawUniformMesh(DrawEventArgs dea, Mesh targetMesh, DisplayMaterial material)
        {
            //build the faces indices array if it wasnt built allready
            if (_faceDrawingIndicesArray == null || _faceDrawingIndicesArray.Length != targetMesh.Faces.Count)
            {
                // A rebuild only happens on a face-count change. Another mesh with the same count
                // can reuse the array because it always holds 0..n-1.
                _faceDrawingIndicesArray = new int[targetMesh.Faces.Count];

                for (int i = 0; i < targetMesh.Faces.Count; i++)
                    _faceDrawingIndicesArray[i] = i;
            }

            dea.Display.DrawMeshShaded(targetMesh, material, _faceDrawingIndicesArray);
        }

        /// <summary>
        /// Used in None mode: draws the whole active mesh with the Selected material if any
        /// component is hovered, then again with UnSelected when the object itself is selected.
        /// </summary>
        private void DrawModeSelectionFaceOnBackSide(DrawEventArgs dea)
        {
            if (IsLocked || Doc.Layers[this.Attributes.LayerIndex].IsLocked)
                return;

            ComponentIndex[] indices = GetPickedComponents();

            if (indices != null && indices.Length > 0)
                DrawUniformMesh(dea, ActiveMesh, ClaySettings.Materials.Selected);

            bool moreThanOneSelected = this.IsSelected(false) > 0;

            if (moreThanOneSelected)
                DrawUniformMesh(dea, ActiveMesh, ClaySettings.Materials.UnSelected);
        }

        /// <summary>
        /// Loops over the cage vertex count but reads locations from `DisplayClay`, so in Smooth
        /// mode the first N smooth vertices are drawn, where N is the cage count. Selected and
        /// unselected points are drawn in two batches with different size and color.
        /// </summary>
        private void DrawModeSelectionPoint(DrawEventArgs dea, Color overlappingPointsColor)
        {
            var verticesLocations = new List<Point3d>(PrimitiveClay.Vertices.Length);
            var pointsSelected = new List<Point3d>(PrimitiveClay.Vertices.Length);

            // When the object or layer is locked, every point is drawn as unselected and the hover
            // overlay is skipped.
            bool isInLayoutLocked = IsLocked || Doc.Layers[this.Attributes.LayerIndex].IsLocked;

            for (int i = 0; i < PrimitiveClay.Vertices.Length; i++)
            {
                Point3d vertexLocation = DisplayClay.Vertices[i].Location;

                // Selection is tested on the Rhino topology vertex that
                // `PrimaryMappings.VertexTopologyIndex` assigns to clay vertex i.
                if (!isInLayoutLocked && IsSubObjectSelected(new ComponentIndex(ComponentIndexType.MeshTopologyVertex, PrimaryMappings.VertexTopologyIndex[i])))
                    pointsSelected.Add(vertexLocation);
                else
                    verticesLocations.Add(vertexLocation);
            }

            dea.Display.DrawPoints(verticesLocations, ClaySettings.VertexStyle, ClaySettings.VertexSize, ClaySettings.ColorDefault);

            dea.Display.DrawPoints(pointsSelected, ClaySettings.VertexStyle, ClaySettings.VertexSelectedSize, ClaySettings.ColorSelected);

            if (isInLayoutLocked) return;

            DrawSelectedPointOverlay(dea);
        }

        /// <summary>
        /// Draws hovered vertices that are keys of `PrimaryMappings.VertexIdentityMap`, at their
        /// `ActiveMesh` positions, with the hover size and color.
        /// </summary>
        private void DrawSelectedPointOverlay(DrawEventArgs dea)
        {
            ComponentIndex[] picked = GetPickedComponents();

            if (picked == null || SelectionCallback.Instance.SelectionMode != SelectionMode.Point)
                return;

            var overlapPoints = new List<Point3d>();

            foreach (ComponentIndex index in picked)
            {
                if (PrimaryMappings.VertexIdentityMap.ContainsKey(index.Index))
                    overlapPoints.Add(ActiveMesh.Vertices[index.Index]);
            }

            dea.Display.DrawPoints(overlapPoints, ClaySettings.VertexStyle, ClaySettings.VertexOverSize, ClaySettings.ColorOver);
        }
        #endregion

        private ComponentIndex[] GetPickedComponents()
        {
            // Returns the stored array itself, not a copy; callers read it only.
            return _renamedCI;
        }

        #region Picking
        /// <summary>
        /// Rejects the object by its bounding box before any per-component test. If rejected,
        /// returns false with both depths NaN and no component. None mode picks faces like Face
        /// mode.
        /// </summary>
        internal bool PickFrustum(PickContext picker, SelectionMode picked, out double nearRes, out double farRes, out PickedComponent retVal)
        {
            nearRes = farRes = double.NaN;
            retVal = null;

            bool tt;
            bool check = picker.PickFrustumTest(ActiveMesh.GetBoundingBox(false), out tt);

            if (!check)
                return false;

            switch (picked)
            {
                case SelectionMode.Face:
                    return PickOnFace(picker, out nearRes, out farRes, out retVal);
                case SelectionMode.Edge:
                    return PickOnEdge(picker, out nearRes, out farRes, out retVal);
                case SelectionMode.Point:
                    return PickOnVertex(picker, out nearRes, out farRes, out retVal);
                case SelectionMode.None:
                    return PickOnFace(picker, out nearRes, out farRes, out retVal);
            }

            return false;
        }

        #region Picking helpers
        /// <summary>
        /// Tests every topology edge of `ActiveMesh` that is a key of
        /// `ViewMappings.TopologyEdgeToEdges` and keeps the hit with the largest depth. `nearRes`
        /// starts at `double.MinValue` so the first hit always wins; `farRes` is left at
        /// `double.MaxValue`.
        /// </summary>
        private bool PickOnEdge(PickContext picker, out double nearRes, out double farRes, out PickedComponent retVal)
        {
            retVal = null;
            nearRes = double.MinValue;
            farRes = double.MaxValue;

            foreach (KeyValuePair<int, List<int>> row in ViewMappings.TopologyEdgeToEdges)
            {
                var edge = ActiveMesh.TopologyEdges.EdgeLine(row.Key);

                double lineParameter;
                double depth;
                double distance;

                if (picker.PickFrustumTest(edge, out lineParameter, out depth, out distance))
                {
                    if (depth > nearRes)
                    {
                        var index = new ComponentIndex(ComponentIndexType.MeshTopologyEdge, row.Key);
                        // The selected flag is checked on the index as the selection stores it; in
                        // Cage mode that is the first smooth topology edge mapped from this cage
                        // edge.
                        retVal = new PickedComponent(index, picker, this.IsSubObjectSelected(MapToSmoothFaces(new[] { index })[0]));
                        nearRes = depth;
                    }
                }
            }

            return retVal != null;
        }

        /// <summary>
        /// One mesh pick in shaded style. Only hits whose flag says a face was hit count; hits on a
        /// vertex or edge return false. The returned index is taken as the face index.
        /// </summary>
        private bool PickOnFace(PickContext picker, out double nearRes, out double farRes, out PickedComponent retVal)
        {
            retVal = null;
            nearRes = farRes = double.NaN;

            Point3d pointAt;
            int pointIndex;
            PickContext.MeshHitFlag flags;

            var check = picker.PickFrustumTest(ActiveMesh, PickContext.MeshPickStyle.ShadedModePicking, out pointAt, out nearRes, out farRes, out flags, out pointIndex);

            if (check && flags == PickContext.MeshHitFlag.Face)
            {
                var componentIndex = new ComponentIndex(ComponentIndexType.MeshFace, pointIndex);
                // In Cage mode the selected flag is checked on the first smooth-mesh face mapped
                // from this cage face, matching how face selections are stored.
                retVal = new PickedComponent(componentIndex, picker, this.IsSubObjectSelected(MapToSmoothVertices(new[] { componentIndex })[0]));

                return true;
            }

            return false;
        }

        /// <summary>
        /// Only vertices that are keys of `ViewMappings.VertexIdentityMap` can be picked. They are
        /// packed into a dense array for one frustum test, and `indicies` maps array slots back to
        /// mesh vertex indices. Example: keys 4, 9, 12 fill slots 0, 1, 2; a hit on slot 1 returns
        /// vertex 9.
        /// </summary>
        private bool PickOnVertex(PickContext picker, out double nearRes, out double farRes, out PickedComponent retVal)
        {
            retVal = null;
            nearRes = double.MinValue;
            farRes = double.MaxValue;

            var positions = new Point3d[ViewMappings.VertexIdentityMap.Count];
            int counter = 0;
            var indicies = new Dictionary<int, int>(ViewMappings.VertexIdentityMap.Count);

            foreach (KeyValuePair<int, int> row in ViewMappings.VertexIdentityMap)
            {
                indicies.Add(counter, row.Key);
                positions[counter++] = ActiveMesh.Vertices[row.Key];
            }

            int index;

            if (picker.PickFrustumTest(positions, out index, out nearRes, out farRes))
            {
                var componentIndex = new ComponentIndex(ComponentIndexType.MeshVertex, indicies[index]);
                retVal = new PickedComponent(componentIndex, picker, this.IsSubObjectSelected(componentIndex));
                return true;
            }

            return false;
        }
        #endregion

        #endregion

        #region Model object Pick
        /// <summary>
        /// Outside editing, falls back to Rhino's picking. Point picks reuse the pending pick from
        /// the selection callback; window and crossing picks run `PickObjects`. When that changed
        /// the selection, listeners are notified and editing is refreshed.
        /// </summary>
        protected override IEnumerable<ObjRef> OnPick(PickContext context)
        {
            if (!SelectionCallback.Instance.IsActive)
                return base.OnPick(context);

            // Stored before picking so `RefreshSelection` can tell a point pick from a window
            // pick.
            SelectionStyle = context.PickStyle;

            IEnumerable<ObjRef> result;

            if (context.PickStyle == PickStyle.PointPick)
                result = OnPickByPoint(context);
            else
            {
                bool pickedSomething;
                result = PickObjects(context, out pickedSomething);

                if (pickedSomething)
                {
                    ClayEvents.RaiseClayooObjectsSelected(DocumentTools.GetSelectedObjects<ClayObjectBase>(), SelectionCallback.Instance.SelectionMode);

                    SelectionCallback.Instance.RefreshEditing();
                }
            }

            // A null result (the point pick was rejected) is skipped, as is an empty one.
            if (result != null)
                if (result.Any() && SelectOnPick)
                    HandleObjrefsExtended(result);

            return result;
        }

        /// <summary>
        /// When the selection callback holds a pending pick for this object, the base class gets
        /// that pick's context rather than the current one, so the selection matches what was
        /// hovered.
        /// </summary>
        protected override void OnPicked(PickContext context, IEnumerable<ObjRef> pickedItems)
        {
            if (!SelectionCallback.Instance.IsActive)
            {
                base.OnPicked(context, pickedItems);
                return;
            }

            PickedComponent pendingPick;
            bool inControl = SelectionCallback.Instance.TryGetPendingPick(this.Id, out pendingPick);

            if (inControl)
                base.OnPicked(pendingPick.Picker, pickedItems);
            else
                base.OnPicked(context, pickedItems);
        }

        /// <summary>
        /// Faces are always valid; edges and points only when the index is a key of the view
        /// mappings, so mesh components with no clay counterpart cannot be picked.
        /// </summary>
        private bool AreObjectsPickedInsideComponent(SelectionMode clayMode, ComponentIndex index)
        {
            switch (clayMode)
            {
                case SelectionMode.Face:
                    return true;

                case SelectionMode.Edge:
                    return ViewMappings.TopologyEdgeToEdges.ContainsKey(index.Index);

                case SelectionMode.Point:
                    return ViewMappings.VertexIdentityMap.ContainsKey(index.Index);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Ctrl on an already selected component deselects it; in every other case the component is
        /// selected. `RefreshSelection` then completes partial groups.
        /// </summary>
        private void HandleObjrefsExtended(IEnumerable<ObjRef> pickedObjrefs)
        {
            foreach (ObjRef target in pickedObjrefs)
            {
                if (this.IsSubObjectSelected(target.GeometryComponentIndex) && Control.ModifierKeys == Keys.Control)
                {
                    SelectComponent(target.GeometryComponentIndex, false, true, true);
                    continue;
                }

                SelectComponent(target.GeometryComponentIndex, true, true, true);
            }

            RefreshSelection();
        }
        #endregion

        #region Selection events
        /// <summary>
        /// Detaches the callback's document selection handlers; callers must call it with false
        /// before a base selection call and with true right after, or the handlers stay detached or
        /// run for changes made here.
        /// </summary>
        private void ToggleSelectionEvents(bool enable)
        {
            if (enable)
            {
                RhinoDoc.DeselectObjects += SelectionCallback.Instance.OnObjectsDeselected;
                RhinoDoc.DeselectAllObjects += SelectionCallback.Instance.OnAllObjectsDeselected;
                RhinoDoc.SelectObjects += SelectionCallback.Instance.OnObjectsSelected;
                return;
            }

            RhinoDoc.DeselectObjects -= SelectionCallback.Instance.OnObjectsDeselected;
            RhinoDoc.DeselectAllObjects -= SelectionCallback.Instance.OnAllObjectsDeselected;
            RhinoDoc.SelectObjects -= SelectionCallback.Instance.OnObjectsSelected;
        }

        /// <summary>
        /// Wraps the base sub-object selection so the change does not trigger the callback's select
        /// or deselect handlers.
        /// </summary>
        private void SelectComponent(ComponentIndex index, bool select, bool syncHighlight, bool persistentSelect = true)
        {
            ToggleSelectionEvents(false);
            base.SelectSubObject(index, select, syncHighlight, persistentSelect);
            ToggleSelectionEvents(true);
        }

        private void SelectObject(bool on, bool syncHighlight, bool persistentSelect = true, bool ignoreGripsState = false, bool ignoreLayerLocking = false, bool ignoreLayerVisibility = false)
        {
            ToggleSelectionEvents(false);
            base.Select(on, syncHighlight, persistentSelect, ignoreGripsState, ignoreLayerLocking, ignoreLayerVisibility);
            ToggleSelectionEvents(true);
        }
        #endregion

        #region Picking helpers
        /// <summary>
        /// Only changes indices in Cage mode; otherwise the same array is returned. Each cage
        /// topology edge goes to its clay edges through the basic `TopologyEdgeToEdges`, then to
        /// smooth topology edges through the smooth `EdgeTopologyEdges`. Example: cage edge 3 →
        /// clay edge 7 → smooth edges 20 and 21, so one index becomes two.
        /// </summary>
        internal ComponentIndex[] MapToSmoothFaces(ComponentIndex[] indices)
        {
            if (_viewMode != VisualizationMode.Cage || indices == null)
                return indices;

            var retrievedIndices = new HashSet<int>();
            var focusedIndices = new List<ComponentIndex>(indices.Length);

            foreach (ComponentIndex index in indices)
                foreach (var mainIndex in _mappingsBasic.TopologyEdgeToEdges[index.Index])
                    if (!retrievedIndices.Contains(mainIndex))
                        foreach (var toBeSelectedIndex in _mappingsSmooth.EdgeTopologyEdges[mainIndex])
                            focusedIndices.Add(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, toBeSelectedIndex));

            return focusedIndices.ToArray();
        }

        /// <summary>
        /// Only changes indices in Cage mode. A cage mesh face goes to its clay face through basic
        /// `SourceIndices`, then to every smooth mesh face listed for it in smooth `EdgeFaceLinks`;
        /// output entries are `MeshFace` indices.
        /// </summary>
        internal ComponentIndex[] MapToSmoothVertices(ComponentIndex[] indices)
        {
            if (_viewMode != VisualizationMode.Cage || indices == null)
                return indices;

            var retrievedIndices = new HashSet<int>();
            var focusedIndices = new List<ComponentIndex>(indices.Length);

            foreach (ComponentIndex index in indices)
            {
                var mainIndex = _mappingsBasic.SourceIndices[index.Index];

                if (retrievedIndices.Contains(mainIndex))
                    continue;

                foreach (var toBeSelectedIndex in _mappingsSmooth.EdgeFaceLinks[mainIndex])
                    focusedIndices.Add(new ComponentIndex(ComponentIndexType.MeshFace, toBeSelectedIndex));
            }

            return focusedIndices.ToArray();
        }

        /// <summary>
        /// Reverse of `MapToSmoothFaces`, used in Cage mode: smooth topology edges become the cage
        /// topology edges of the same clay edges. Other modes return the input array.
        /// </summary>
        private ComponentIndex[] MapToBasicEdges(ComponentIndex[] indices)
        {
            if (_viewMode != VisualizationMode.Cage || indices == null)
                return indices;

            var retrievedIndices = new HashSet<int>();
            var focusedIndices = new List<ComponentIndex>(indices.Length);

            foreach (ComponentIndex index in indices)
                foreach (var mainIndex in _mappingsSmooth.TopologyEdgeToEdges[index.Index])
                    if (!retrievedIndices.Contains(mainIndex))
                        foreach (var toBeSelectedIndex in _mappingsBasic.EdgeTopologyEdges[mainIndex])
                            focusedIndices.Add(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, toBeSelectedIndex));

            return focusedIndices.ToArray();
        }

        /// <summary>
        /// Reverse of `MapToSmoothVertices` in Cage mode: a smooth mesh face goes to its smooth
        /// clay face, then to that face's `Parent`, then to every cage mesh face listed for that
        /// parent in basic `EdgeFaceLinks`.
        /// </summary>
        private ComponentIndex[] MapToBasicFaces(ComponentIndex[] indices)
        {
            if (_viewMode != VisualizationMode.Cage || indices == null)
                return indices;

            var retrievedIndices = new HashSet<int>();
            var focusedIndices = new List<ComponentIndex>(indices.Length);

            foreach (ComponentIndex index in indices)
            {
                var mainIndex = SmoothClay.Faces[_mappingsSmooth.SourceIndices[index.Index]].Parent;

                if (retrievedIndices.Contains(mainIndex))
                    continue;

                foreach (var toBeSelectedIndex in _mappingsBasic.EdgeFaceLinks[mainIndex])
                    focusedIndices.Add(new ComponentIndex(ComponentIndexType.MeshFace, toBeSelectedIndex));
            }

            return focusedIndices.ToArray();
        }

        /// <summary>
        /// Converts the current sub-object selection into clay indices plus a bit array sized to
        /// the clay's count for the current mode.
        /// </summary>
        internal Tuple<List<int>, BitArray> GetSelectionData()
        {
            ComponentIndex[] indices = base.GetSelectedSubObjects();

            return GetSelectionData(indices);
        }

        /// <summary>
        /// Virtual so derived classes can return a different selection snapshot; the base returns
        /// the live selection.
        /// </summary>
        internal virtual Tuple<List<int>, BitArray> GetSelectionSnapshot()
        {
            return GetSelectionData();
        }

        internal Tuple<List<int>, BitArray> GetSelectionDataFor(ComponentIndex[] indices)
        {
            return GetSelectionData(indices);
        }

        /// <summary>
        /// Gives a center and normal for the current selection. In None mode every clay face is
        /// used with a Z-axis normal. Otherwise the center and normal come from the selected clay
        /// indices; with nothing selected the center stays unset.
        /// </summary>
        internal void GetSelectionFrame(out Point3d center, out Vector3d normal)
        {
            center = Point3d.Unset;
            normal = Vector3d.Unset;

            List<int> indices = null;
            SelectionMode mode = SelectionCallback.Instance.SelectionMode;
            Clay clay = PrimitiveClay;

            if (SelectionCallback.Instance.SelectionMode == SelectionMode.None)
            {
                mode = SelectionMode.Face;
                indices = new List<int>(clay.Faces.Length);

                for (int i = 0; i < clay.Faces.Length; i++)
                    indices.Add(i);

                normal = Vector3d.ZAxis;
            }
            else
            {
                indices = GetSelectionData().Item1;

                if (indices.Count > 0)
                    normal = ClayMeshing.PointExtensions.GetSelectionNormal(clay, indices, mode);
            }

            if (indices != null && indices.Count > 0)
                center = ClayMeshing.PointExtensions.GetSelectionCentroid(clay, indices, mode);

            // A normal shorter than the model tolerance, including the unset or zero case, is
            // replaced by the Z axis so callers always get a usable direction.
            if (normal.Length < RhinoDoc.ActiveDoc.ModelAbsoluteTolerance)
                normal = Vector3d.ZAxis;
        }

        /// <summary>
        /// Collects clay edge indices behind the given mesh topology edges. Unmapped edges and
        /// negative clay indices are skipped, and the hash set removes duplicates when several mesh
        /// edges share one clay edge.
        /// </summary>
        private HashSet<int> GetSelectedEdgeIndices(ComponentIndex[] indices)
        {
            var holder = new HashSet<int>();

            if (indices == null || indices.Length == 0)
                return holder;

            foreach (ComponentIndex index in indices)
            {
                if (!SmoothedMappings.TopologyEdgeToEdges.ContainsKey(index.Index))
                    continue;

                foreach (var originalIndex in SmoothedMappings.TopologyEdgeToEdges[index.Index])
                    if (originalIndex >= 0)
                        holder.Add(originalIndex);
            }

            return holder;
        }

        /// <summary>
        /// In Basic mode a mesh face maps straight to its clay face. Otherwise the smooth mesh
        /// face's clay face `Parent` is stored, so the result always uses cage face indices.
        /// </summary>
        private HashSet<int> GetSelectedFaceIndices(ComponentIndex[] indices)
        {
            var holder = new HashSet<int>();

            if (indices == null || indices.Length == 0)
                return holder;

            foreach (ComponentIndex index in indices)
            {
                if (_viewMode == VisualizationMode.Basic)
                    holder.Add(_mappingsBasic.SourceIndices[index.Index]);
                else
                    holder.Add(SmoothClay.Faces[_mappingsSmooth.SourceIndices[index.Index]].Parent);
            }

            return holder;
        }

        /// <summary>
        /// Only mesh vertices that are keys of the identity map contribute; the stored value is the
        /// clay vertex index.
        /// </summary>
        private HashSet<int> GetSelectedVertexIndices(ComponentIndex[] indices)
        {
            var holder = new HashSet<int>();

            if (indices == null || indices.Length == 0)
                return holder;

            foreach (ComponentIndex index in indices)
            {
                if (SmoothedMappings.VertexIdentityMap.ContainsKey(index.Index))
                    holder.Add(SmoothedMappings.VertexIdentityMap[index.Index]);
            }

            return holder;
        }

        /// <summary>
        /// In Point, Edge and Face modes, returns the matching clay indices and a bit array sized
        /// to the cage's vertex, edge or face count. Any other mode returns one marker entry when
        /// the object is selected, else an empty list with a single false bit.
        /// </summary>
        private Tuple<List<int>, BitArray> GetSelectionData(ComponentIndex[] indices)
        {
            switch (SelectionCallback.Instance.SelectionMode)
            {
                case SelectionMode.Point:
                    return GetListAndArray(GetSelectedVertexIndices(indices), PrimitiveClay.Vertices.Length);

                case SelectionMode.Edge:
                    return GetListAndArray(GetSelectedEdgeIndices(indices), PrimitiveClay.Edges.Length);

                case SelectionMode.Face:
                    return GetListAndArray(GetSelectedFaceIndices(indices), PrimitiveClay.Faces.Length);

                default:
                    if (IsSelected(false) > 0)
                        return new Tuple<List<int>, BitArray>(new List<int>(1) { 1 }, new BitArray(1, true));

                    return new Tuple<List<int>, BitArray>(new List<int>(), new BitArray(1, false));
            }
        }

        /// <summary>
        /// Finds clay edges touched by the selected smooth topology edges. For each one that has at
        /// least one unselected smooth edge, all of its smooth edges are returned, so
        /// `RefreshSelection` can complete it. Example: clay edge 5 → smooth edges 30 and 31, only
        /// 30 selected → returns 30 and 31.
        /// </summary>
        private List<int> GetUnSelectedEdgesRenderMesh(ComponentIndex[] indices)
        {
            var retVal = new HashSet<int>();

            foreach (ComponentIndex index in indices)
                if (_mappingsSmooth.TopologyEdgeToEdges.ContainsKey(index.Index))
                    foreach (var edgeIndex in _mappingsSmooth.TopologyEdgeToEdges[index.Index])
                        retVal.Add(edgeIndex);

            var restored = new List<int>();

            foreach (var mainIndex in retVal)
            {
                // move by 1 edge and store all neighbour indices
                var rad = _mappingsSmooth.EdgeTopologyEdges[mainIndex];

                foreach (var mi in rad)
                {
                    if (!IsSubObjectSelected(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, mi)))
                    {
                        restored.AddRange(rad);
                        break;
                    }
                }
            }

            return restored;
        }

        /// <summary>
        /// Face version of the edge completion: each selected smooth mesh face leads to its parent
        /// cage face, and that face's smooth mesh faces are returned whenever any of them is
        /// unselected.
        /// </summary>
        private List<int> GetUnSelectedFacesRenderMesh(ComponentIndex[] indices)
        {
            var retVal = new HashSet<int>();

            foreach (ComponentIndex index in indices)
            {
                var faceIndex = _mappingsSmooth.SourceIndices[index.Index];
                retVal.Add(SmoothClay.Faces[faceIndex].Parent);
            }

            var restored = new List<int>();

            foreach (var face in retVal)
            {
                var rad = _mappingsSmooth.EdgeFaceLinks[face];

                foreach (var mi in rad)
                {
                    if (!IsSubObjectSelected(new ComponentIndex(ComponentIndexType.MeshFace, mi)))
                    {
                        restored.AddRange(rad);
                        break;
                    }
                }
            }

            return restored;
        }

        /// <summary>
        /// Expands cage mesh faces to every cage mesh face built from the same clay face, so a clay
        /// face always selects or highlights as a whole.
        /// </summary>
        private HashSet<int> GetBasicFaceGroup(ComponentIndex[] indices)
        {
            var retVal = new HashSet<int>();

            foreach (ComponentIndex index in indices)
            {
                var sourceIndex = _mappingsBasic.SourceIndices[index.Index];

                foreach (var face in _mappingsBasic.EdgeFaceLinks[sourceIndex])
                    retVal.Add(face);
            }

            return retVal;
        }

        /// <summary>
        /// List order follows hash set enumeration, so it is not sorted. The bit array has `count`
        /// entries with the listed indices set.
        /// </summary>
        private Tuple<List<int>, BitArray> GetListAndArray(HashSet<int> androids, int count)
        {
            List<int> holder = androids.ToList();
            var result = ClayMeshing.BitArrayHelpers.ToBitArray(holder, count);

            return new Tuple<List<int>, BitArray>(holder, result);
        }

        /// <summary>
        /// Returns the smooth-mesh components sharing a clay component with `index`. Point: the
        /// vertex itself if it is mapped. Edge: every smooth topology edge of its clay edges. Face:
        /// every smooth mesh face with the same parent cage face. Other modes: empty.
        /// </summary>
        private HashSet<int> GetSelectedSubObjectsRenderMesh(SelectionMode mode, ComponentIndex index)
        {
            switch (mode)
            {
                case SelectionMode.Point:
                    {
                        var result = new HashSet<int>();

                        if (_mappingsSmooth.VertexIdentityMap.ContainsKey(index.Index))
                            result.Add(index.Index);

                        return result;
                    }

                case SelectionMode.Edge:
                    {
                        if (!_mappingsSmooth.TopologyEdgeToEdges.ContainsKey(index.Index))
                            return new HashSet<int>();

                        var relevantEdges = _mappingsSmooth.TopologyEdgeToEdges[index.Index];
                        var result = new HashSet<int>();

                        foreach (var mi in relevantEdges)
                            foreach (var vai in _mappingsSmooth.EdgeTopologyEdges[mi])
                                result.Add(vai);

                        return result;
                    }

                case SelectionMode.Face:
                    {
                        var faceIndex = _mappingsSmooth.SourceIndices[index.Index];

                        return new HashSet<int>(_mappingsSmooth.EdgeFaceLinks[SmoothClay.Faces[faceIndex].Parent]);
                    }

                default:
                    return new HashSet<int>();
            }
        }

        /// <summary>
        /// Builds a bitmask over `MeshGeometry` topology vertices that marks the corners of the
        /// source selection. In None mode a selected object marks every vertex; empty input marks
        /// none. In Point mode each index is read as a mesh vertex and converted to its topology
        /// vertex.
        /// </summary>
        private BitArray GetIsolatedMeshVertices(SelectionMode selectionMode, ComponentIndex[] indices, bool moreThanOneSelected)
        {
            if (selectionMode == SelectionMode.None && moreThanOneSelected)
                return new BitArray(MeshGeometry.TopologyVertices.Count, true);

            if (indices == null || indices.Length == 0)
                return new BitArray(MeshGeometry.TopologyVertices.Count, false);

            var result = new BitArray(MeshGeometry.TopologyVertices.Count);

            switch (selectionMode)
            {
                case SelectionMode.Point:
                    foreach (ComponentIndex index in indices)
                        result[MeshGeometry.TopologyVertices.TopologyVertexIndex(index.Index)] = true;
                    break;

                case SelectionMode.Edge:
                    foreach (ComponentIndex index in indices)
                    {
                        var verticesIndices = MeshGeometry.TopologyEdges.GetTopologyVertices(index.Index);

                        result[verticesIndices.I] = true;
                        result[verticesIndices.J] = true;

                    }
                    break;

                case SelectionMode.Face:
                    foreach (ComponentIndex index in indices)
                    {
                        var verticesIndices = MeshGeometry.TopologyVertices.IndicesFromFace(index.Index);

                        foreach (var vi in verticesIndices)
                            result[vi] = true;
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Same idea as `GetIsolatedMeshVertices`, but returns mesh vertex indices filtered to keys
        /// of the smooth identity map. The exception is None mode with the object selected, which
        /// returns every mesh vertex unfiltered.
        /// </summary>
        private HashSet<int> GetVertexIndicesFromMeshComponentIndices(SelectionMode selectionMode, ComponentIndex[] indices, bool moreThanOneSelected)
        {
            if (selectionMode == SelectionMode.None && moreThanOneSelected)
            {
                var all = new HashSet<int>();

                for (int i = 0; i < MeshGeometry.Vertices.Count; i++)
                    all.Add(i);

                return all;
            }

            if (indices == null || indices.Length == 0)
                return new HashSet<int>();

            var result = new HashSet<int>();

            switch (selectionMode)
            {
                case SelectionMode.Point:
                    foreach (ComponentIndex index in indices)
                        if (_mappingsSmooth.VertexIdentityMap.ContainsKey(index.Index))
                            result.Add(index.Index);
                    break;

                case SelectionMode.Edge:
                    foreach (ComponentIndex index in indices)
                    {
                        var verticesIndices = MeshGeometry.TopologyEdges.GetTopologyVertices(index.Index);
                        int[] firstVertices = MeshGeometry.TopologyVertices.MeshVertexIndices(verticesIndices.I);
                        int[] secondVertices = MeshGeometry.TopologyVertices.MeshVertexIndices(verticesIndices.J);

                        foreach (var vi in firstVertices)
                            if (_mappingsSmooth.VertexIdentityMap.ContainsKey(vi))
                                result.Add(vi);

                        foreach (var vi in secondVertices)
                            if (_mappingsSmooth.VertexIdentityMap.ContainsKey(vi))
                                result.Add(vi);
                    }
                    break;

                case SelectionMode.Face:
                    foreach (ComponentIndex index in indices)
                    {
                        var face = MeshGeometry.Faces[index.Index];

                        if (_mappingsSmooth.VertexIdentityMap.ContainsKey(face.A))
                            result.Add(face.A);
                        if (_mappingsSmooth.VertexIdentityMap.ContainsKey(face.B))
                            result.Add(face.B);
                        if (_mappingsSmooth.VertexIdentityMap.ContainsKey(face.C))
                            result.Add(face.C);

                        if (face.IsQuad)
                            if (_mappingsSmooth.VertexIdentityMap.ContainsKey(face.D))
                                result.Add(face.D);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// True only for a point pick, while sub-objects are selected (`IsSelected(true)` returns
        /// 3), in Basic view and Face mode; `RefreshSelection` then completes clay-face groups on
        /// the cage mesh.
        /// </summary>
        private bool HoldingInfoExists()
        {
            if (SelectionStyle != PickStyle.PointPick
                || this.IsSelected(true) != 3
                || _viewMode != VisualizationMode.Basic)
                return false;

            return SelectionCallback.Instance.SelectionMode == SelectionMode.Face;
        }

        /// <summary>
        /// True only for a point pick with sub-objects selected, outside Basic view, in Edge or
        /// Face mode; `RefreshSelection` then completes edge or face groups on the smooth mesh.
        /// </summary>
        private bool RenderHoldingInfoExists()
        {
            if (SelectionStyle != PickStyle.PointPick
                || this.IsSelected(true) != 3
                || _viewMode == VisualizationMode.Basic
                || SelectionCallback.Instance.SelectionMode == SelectionMode.None
                || SelectionCallback.Instance.SelectionMode == SelectionMode.Point)
                return false;

            return true;
        }

        /// <summary>
        /// Builds the point-pick result from the callback's pending pick. If there is none, the
        /// component is already selected, Ctrl is held or the component is invalid for the mode, it
        /// returns null. In Cage mode faces and edges are mapped to smooth, keeping only the first
        /// mapped index.
        /// </summary>
        private IEnumerable<ObjRef> OnPickByPoint(PickContext context)
        {
            SelectionMode pickedComponent = SelectionCallback.Instance.SelectionMode;
            List<ObjRef> list;

            switch (pickedComponent)
            {
                case SelectionMode.Face:
                case SelectionMode.Point:
                case SelectionMode.Edge:
                    PickedComponent candidateResult;
                    var found = SelectionCallback.Instance.TryGetPendingPick(this.Id, out candidateResult);

                    if (found)
                    {
                        if (candidateResult.IsSelected && Control.ModifierKeys == Keys.Control)
                            return null;
                        if (candidateResult.IsSelected)
                            return null;
                        if (!candidateResult.IsSelected && Control.ModifierKeys == Keys.Control)
                            return null;
                        if (!AreObjectsPickedInsideComponent(SelectionCallback.Instance.SelectionMode, candidateResult.ComponentIndex))
                            return null;

                        var componentIndex = candidateResult.ComponentIndex;
                        if (SelectionCallback.Instance.SelectionMode == SelectionMode.Face)
                            componentIndex = MapToSmoothVertices(new ComponentIndex[] { candidateResult.ComponentIndex })[0];
                        if (SelectionCallback.Instance.SelectionMode == SelectionMode.Edge)
                            componentIndex = MapToSmoothFaces(new ComponentIndex[] { candidateResult.ComponentIndex })[0];

                        list = new List<ObjRef>();
                        ObjRef item = new ObjRef(this, candidateResult.Picker);
                        item.SetSelectionComponent(componentIndex);
                        list.Add(item);

                        return list;
                    }

                    return null;
            }

            return base.OnPick(context);
        }

        /// <summary>
        /// Dispatches window and crossing picks by selection mode; None mode uses Rhino's own
        /// object picking, which leaves `changedSelection` false.
        /// </summary>
        internal IEnumerable<ObjRef> PickObjects(PickContext context, out bool changedSelection)
        {
            changedSelection = false;
            switch (SelectionCallback.Instance.SelectionMode)
            {
                case SelectionMode.Face:
                    return PickFaceObjects(context, out changedSelection);

                case SelectionMode.Edge:
                    return PickEdgeObjects(context, out changedSelection);

                case SelectionMode.Point:
                    return PickVertexObjects(context, out changedSelection);
            }

            return base.OnPick(context);
        }

        /// <summary>
        /// Frustum-tests the topology vertex of each mapped clay vertex. A hit while Ctrl is held
        /// deselects an already selected vertex at once and sets `changedSelection`. Without Ctrl
        /// the hit becomes an `ObjRef`, and with Ctrl on an unselected vertex nothing happens.
        /// </summary>
        private IEnumerable<ObjRef> PickVertexObjects(PickContext context, out bool changedSelection)
        {
            changedSelection = false;

            double tN;
            double tF;

            var targets = new List<ObjRef>();

            foreach (KeyValuePair<int, int> row in ViewMappings.VertexTopologyIndex)
            {
                var topologicalPoint = ActiveMesh.TopologyVertices[row.Value];
                if (context.PickFrustumTest((Point3d)topologicalPoint, out tN, out tF))
                {
                    // The test position comes from `ViewMappings`, but the selected component uses
                    // the topology vertex `PrimitiveMappings` gives for the same clay vertex key.
                    var componentIndex = new ComponentIndex(ComponentIndexType.MeshTopologyVertex, PrimitiveMappings.VertexTopologyIndex[row.Key]);
                    if (this.IsSubObjectSelected(componentIndex) && Control.ModifierKeys == Keys.Control)
                    {
                        SelectComponent(componentIndex, false, true, true);
                        changedSelection = true;
                    }
                    else if (Control.ModifierKeys != Keys.Control)
                    {
                        var picker = new ObjRef(Id);
                        picker.SetSelectionComponent(componentIndex);
                        targets.Add(picker);
                    }
                }
            }

            return targets;
        }

        /// <summary>
        /// Groups mesh topology edges by clay edge (the keys of `EdgeTopologyEdges`). Each topology
        /// vertex is frustum-tested once: `renderVerticesTests` marks tested vertices and
        /// `renderVerticesResults` caches the outcome. A window pick needs every endpoint of the
        /// group inside; a crossing pick needs any.
        /// </summary>
        internal IEnumerable<ObjRef> PickEdgeObjects(PickContext context, out bool changedSelection)
        {
            changedSelection = false;

            double tN;
            double tF;

            var targets = new List<ObjRef>(ActiveMesh.TopologyEdges.Count);
            var renderVerticesTests = new BitArray(ActiveMesh.TopologyVertices.Count, false);
            var renderVerticesResults = new BitArray(ActiveMesh.TopologyVertices.Count, false);

            foreach (KeyValuePair<int, List<int>> row in ViewMappings.EdgeTopologyEdges)
            {
                bool testAnd = true;
                bool testOr = false;

                foreach (int index in row.Value)
                {
                    // Negative entries carry no mesh edge and are skipped both when testing and
                    // when collecting results.
                    if (index < 0)
                        continue;

                    var data = ActiveMesh.TopologyEdges.GetTopologyVertices(index);

                    if (!renderVerticesTests[data.I])
                    {
                        renderVerticesTests[data.I] = true;
                        renderVerticesResults[data.I] = context.PickFrustumTest((Point3d)ActiveMesh.TopologyVertices[data.I], out tN, out tF);
                    }

                    if (!renderVerticesTests[data.J])
                    {
                        renderVerticesTests[data.J] = true;
                        renderVerticesResults[data.J] = context.PickFrustumTest((Point3d)ActiveMesh.TopologyVertices[data.J], out tN, out tF);
                    }

                    testOr = testOr || renderVerticesResults[data.I] || renderVerticesResults[data.J];
                    testAnd = testAnd && renderVerticesResults[data.I] && renderVerticesResults[data.J];
                }

                // A pick style other than window or crossing makes every clay edge fail here, so
                // no edges are picked.
                if (!(context.PickStyle == PickStyle.WindowPick && testAnd) && !(context.PickStyle == PickStyle.CrossingPick && testOr))
                    continue;

                foreach (int index in row.Value)
                {
                    if (index < 0)
                        continue;

                    // Whole clay edges are picked; in Cage mode each cage edge expands to its
                    // smooth edges, and the Ctrl rules match `PickVertexObjects`.
                    foreach (var mi in MapToSmoothFaces(new[] { new ComponentIndex(ComponentIndexType.MeshTopologyEdge, index) }))
                    {
                        if (this.IsSubObjectSelected(mi) && Control.ModifierKeys == Keys.Control)
                        {
                            SelectComponent(mi, false, true, true);
                            changedSelection = true;
                        }
                        else if (Control.ModifierKeys != Keys.Control)
                        {
                            var picker = new ObjRef(Id);
                            picker.SetSelectionComponent(mi);
                            targets.Add(picker);
                        }
                    }
                }
            }

            return targets;
        }

        /// <summary>
        /// Same scheme as `PickEdgeObjects` for clay faces: the mesh faces of each clay face come
        /// from `EdgeFaceLinks`, and each mesh vertex is tested once. The fourth corner only counts
        /// for quads, so a triangle's unused D slot is never tested.
        /// </summary>
        internal IEnumerable<ObjRef> PickFaceObjects(PickContext context, out bool changedSelection)
        {
            changedSelection = false;

            double tN;
            double tF;

            var targets = new List<ObjRef>();
            var renderVerticesTests = new BitArray(ActiveMesh.Vertices.Count, false);
            var renderVerticesResults = new BitArray(ActiveMesh.Vertices.Count, false);

            foreach (KeyValuePair<int, List<int>> row in ViewMappings.EdgeFaceLinks)
            {
                var indices = row.Value;

                bool testAnd = true;
                bool testOr = false;

                foreach (int index in indices)
                {
                    MeshFace face = ActiveMesh.Faces[index];

                    if (!renderVerticesTests[face.A])
                    {
                        renderVerticesTests[face.A] = true;
                        renderVerticesResults[face.A] = context.PickFrustumTest((Point3d)ActiveMesh.Vertices[face.A], out tN, out tF);
                    }

                    if (!renderVerticesTests[face.B])
                    {
                        renderVerticesTests[face.B] = true;
                        renderVerticesResults[face.B] = context.PickFrustumTest((Point3d)ActiveMesh.Vertices[face.B], out tN, out tF);
                    }

                    if (!renderVerticesTests[face.C])
                    {
                        renderVerticesTests[face.C] = true;
                        renderVerticesResults[face.C] = context.PickFrustumTest((Point3d)ActiveMesh.Vertices[face.C], out tN, out tF);
                    }

                    if (face.IsQuad && !renderVerticesTests[face.D])
                    {
                        renderVerticesTests[face.D] = true;
                        renderVerticesResults[face.D] = context.PickFrustumTest((Point3d)ActiveMesh.Vertices[face.D], out tN, out tF);
                    }

                    testOr = testOr || renderVerticesResults[face.A] || renderVerticesResults[face.B] || renderVerticesResults[face.C] || (face.IsQuad && renderVerticesResults[face.D]);
                    testAnd = testAnd && renderVerticesResults[face.A] && renderVerticesResults[face.B] && renderVerticesResults[face.C] && (!face.IsQuad || renderVerticesResults[face.D]);
                }

                if (!(context.PickStyle == PickStyle.WindowPick && testAnd) && !(context.PickStyle == PickStyle.CrossingPick && testOr))
                    continue;

                foreach (int index in indices)
                {
                    // In Cage mode each cage face expands to the smooth mesh faces of the same
                    // clay face before the Ctrl rules are applied.
                    foreach (var mi in MapToSmoothVertices(new[] { new ComponentIndex(ComponentIndexType.MeshFace, index) }))
                    {
                        if (this.IsSubObjectSelected(mi) && Control.ModifierKeys == Keys.Control)
                        {
                            SelectComponent(mi, false, true, true);
                            changedSelection = true;
                        }
                        else if (Control.ModifierKeys != Keys.Control)
                        {
                            var picker = new ObjRef(Id);
                            picker.SetSelectionComponent(mi);
                            targets.Add(picker);
                        }
                    }
                }
            }

            return targets;
        }

        /// <summary>
        /// Selects every `MeshGeometry` component of the current mode's type, one `SelectComponent`
        /// call each; None mode selects nothing.
        /// </summary>
        private void SelectAllComponents()
        {
            SelectionMode clayMode = SelectionCallback.Instance.SelectionMode;

            if (clayMode == SelectionMode.Point)
            {
                for (int i = 0; i < MeshGeometry.TopologyVertices.Count; i++)
                    SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyVertex, i), true, true, true);
            }
            else if (clayMode == SelectionMode.Face)
            {
                for (int i = 0; i < MeshGeometry.Faces.Count; i++)
                    SelectComponent(new ComponentIndex(ComponentIndexType.MeshFace, i), true, true, true);
            }
            else if (clayMode == SelectionMode.Edge)
            {
                for (int i = 0; i < MeshGeometry.TopologyEdges.Count; i++)
                    SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, i), true, true, true);
            }
        }

        /// <summary>
        /// Selects each `MeshGeometry` topology edge whose two end vertices are both marked, if it
        /// is a key of the basic `TopologyEdgeToEdges`.
        /// </summary>
        private void CheckSelectFacesByEdgeState(BitArray bitArray)
        {
            for (int i = 0; i < MeshGeometry.TopologyEdges.Count; i++)
            {
                var indexPair = MeshGeometry.TopologyEdges.GetTopologyVertices(i);
                if (bitArray[indexPair.I] && bitArray[indexPair.J])
                    if (_mappingsBasic.TopologyEdgeToEdges.ContainsKey(i))
                        SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, i), true, true, true);
            }
        }

        /// <summary>
        /// For each mapped mesh vertex, counts how many of its smooth clay edges have each cage
        /// edge as `Parent`. Cage edges whose count is exactly 2 get all their smooth topology
        /// edges set to `state`.
        /// </summary>
        private void CheckSelectEdgesByFaceState(HashSet<int> androids, bool state)
        {
            var valence = new int[PrimitiveClay.Edges.Length];

            foreach (var target in androids)
            {
                if (!_mappingsSmooth.VertexIdentityMap.ContainsKey(target))
                    continue;

                var vertexIndex = _mappingsSmooth.VertexIdentityMap[target];
                var vertex = SmoothClay.Vertices[vertexIndex];

                for (int i = 0; i < vertex.CurrentEdges; i++)
                {
                    var parent = SmoothClay.Edges[vertex.Edges[i]].Parent;
                    valence[parent] += 1;
                }
            }

            for (int i = 0; i < PrimitiveClay.Edges.Length; i++)
            {
                if (valence[i] == 2)
                    foreach (var index in _mappingsSmooth.EdgeTopologyEdges[i])
                        SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, index), state, true, true);
            }
        }

        /// <summary>
        /// Selects each `MeshGeometry` face whose corners all map to marked topology vertices; the
        /// fourth corner is checked only on quads.
        /// </summary>
        private void CheckSelectFacesByVertexState(BitArray bitArray)
        {
            for (int i = 0; i < MeshGeometry.Faces.Count; i++)
            {
                var face = MeshGeometry.Faces[i];

                var indicator = bitArray[MeshGeometry.TopologyVertices.TopologyVertexIndex(face.A)];
                indicator = indicator && bitArray[MeshGeometry.TopologyVertices.TopologyVertexIndex(face.B)];
                indicator = indicator && bitArray[MeshGeometry.TopologyVertices.TopologyVertexIndex(face.C)];

                if (face.IsQuad)
                    indicator = indicator && bitArray[MeshGeometry.TopologyVertices.TopologyVertexIndex(face.D)];

                if (indicator)
                    SelectComponent(new ComponentIndex(ComponentIndexType.MeshFace, i), true, true, true);
            }
        }

        /// <summary>
        /// For each mapped mesh vertex, walks its connected smooth mesh faces and counts hits per
        /// parent cage face. A cage face whose count equals its vertex count gets all its smooth
        /// mesh faces set to `state`.
        /// </summary>
        private void CheckSelectVerticesByFaceState(HashSet<int> androids, bool state)
        {
            var valence = new int[PrimitiveClay.Faces.Length];

            foreach (var target in androids)
            {
                if (!_mappingsSmooth.VertexIdentityMap.ContainsKey(target))
                    continue;

                foreach (var face in MeshGeometry.TopologyVertices.ConnectedFaces(MeshGeometry.TopologyVertices.TopologyVertexIndex(target)))
                {
                    var foundIndex = _mappingsSmooth.SourceIndices[face];
                    var parent = SmoothClay.Faces[foundIndex].Parent;
                    valence[parent] += 1;
                }
            }

            for (int i = 0; i < PrimitiveClay.Faces.Length; i++)
            {
                if (PrimitiveClay.Faces[i].Vertices.Length == valence[i])
                    foreach (var index in _mappingsSmooth.EdgeFaceLinks[i])
                        SelectComponent(new ComponentIndex(ComponentIndexType.MeshFace, index), state, true, true);
            }
        }

        /// <summary>
        /// Selects the whole object only if every topology vertex is marked, returning at the first
        /// unmarked one; with no topology vertices the object is selected.
        /// </summary>
        private void CheckSelectObjectByVertexState(BitArray bitArray)
        {
            for (int i = 0; i < MeshGeometry.TopologyVertices.Count; i++)
            {
                if (!bitArray[i])
                    return;
            }

            SelectObject(true, true, true, false, false, false);
        }

        /// <summary>
        /// Selects the whole object when the collected vertex set is as large as the cage vertex
        /// count.
        /// </summary>
        private void CheckSelectObjectByVertexCount(HashSet<int> androids)
        {
            if (androids.Count == PrimitiveClay.Vertices.Length)
                SelectObject(true, true, true, false, false, false);
        }

        private void CheckSelectVerticesByState(BitArray bitArray)
        {
            for (int i = 0; i < MeshGeometry.TopologyVertices.Count; i++)
            {
                if (bitArray[i])
                    SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyVertex, i), true, true, true);
            }
        }

        /// <summary>
        /// Vertices are set as `MeshVertex` components, skipping any not in the smooth identity
        /// map.
        /// </summary>
        private void CheckSelectVertices(HashSet<int> androids, bool state)
        {
            foreach (var target in androids)
            {
                if (!_mappingsSmooth.VertexIdentityMap.ContainsKey(target))
                    continue;

                SelectComponent(new ComponentIndex(ComponentIndexType.MeshVertex, target), state, true, true);
            }
        }
        #endregion
        
        /// <summary>
        /// Normalizes the selection after a pick. If the whole object is persistently selected
        /// (count 2) while a component mode is on, the object is deselected and every component
        /// selected instead. Otherwise, after a point pick, partly selected clay groups are
        /// completed for the current view. The highlight is then cleared.
        /// </summary>
        internal void RefreshSelection()
        {
            int count = this.IsSelected(false);

            if (count == 2 && SelectionCallback.Instance.SelectionMode != SelectionMode.None)
            {
                SelectObject(false, true, true, false, false, false);

                SelectAllComponents();
            }
            else if (RenderHoldingInfoExists())
            {
                ComponentIndex[] indices = base.GetSelectedSubObjects();

                switch (SelectionCallback.Instance.SelectionMode)
                {
                    case SelectionMode.Edge:
                        foreach (var target in GetUnSelectedEdgesRenderMesh(indices))
                        {
                            var index = new ComponentIndex(ComponentIndexType.MeshTopologyEdge, target);

                            if (!this.IsSubObjectSelected(index))
                                SelectComponent(index, true, true, true);
                        }
                        break;

                    case SelectionMode.Face:
                        foreach (var target in GetUnSelectedFacesRenderMesh(indices))
                        {
                            var index = new ComponentIndex(ComponentIndexType.MeshFace, target);

                            if (!this.IsSubObjectSelected(index))
                                SelectComponent(index, true, true, true);
                        }
                        break;
                }
            }
            else if (HoldingInfoExists())
            {
                ComponentIndex[] indices = base.GetSelectedSubObjects();

                foreach (var target in GetBasicFaceGroup(indices))
                {
                    var index = new ComponentIndex(ComponentIndexType.MeshFace, target);

                    if (!this.IsSubObjectSelected(index))
                        SelectComponent(index, true, true, true);
                }
            }

            this.Highlight(false);
        }

        /// <summary>
        /// Takes clay indices for the current mode and selects the matching mesh components through
        /// `SmoothedMappings`, which are the smooth mappings outside Basic mode. Does nothing when
        /// the object or layer is locked. Null or empty input clears all sub-objects and deselects
        /// the object.
        /// </summary>
        internal virtual void SetSelectedIndices(List<int> indices, bool clearSelection = true)
        {
            if (IsLocked || Doc.Layers[this.Attributes.LayerIndex].IsLocked)
                return;

            if (indices == null || indices.Count == 0)
            {
                UnselectAllSubObjects();
                SelectObject(false, true, true, false, false, false);
            }
            else
            {
                if (clearSelection)
                    UnselectAllSubObjects();

                SelectionMode mode = SelectionCallback.Instance.SelectionMode;

                if (mode == SelectionMode.Point)
                {
                    foreach (var index in indices)
                        SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyVertex, SmoothedMappings.VertexTopologyIndex[index]), true, true, true);
                }
                else if (mode == SelectionMode.Edge)
                {
                    foreach (var index in indices)
                        foreach (var edgeIndex in SmoothedMappings.EdgeTopologyEdges[index])
                            SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, edgeIndex), true, true, true);
                }
                else if (mode == SelectionMode.Face)
                {
                    foreach (var index in indices)
                        foreach (var faceIndex in SmoothedMappings.EdgeFaceLinks[index])
                            SelectComponent(new ComponentIndex(ComponentIndexType.MeshFace, faceIndex), true, true, true);
                }
                else if (mode == SelectionMode.None)
                    SelectObject(true, false, true, false, false, false);
            }

            this.Highlight(false);
        }

        /// <summary>
        /// Passes the component, or its group, to `SelectComponent` with false, so it ends up
        /// unselected. Invalid indices are ignored. In Cage mode edges and faces are first mapped
        /// to their first smooth counterpart.
        /// </summary>
        internal void HighlightComponent(ComponentIndex cI)
        {
            if (cI.ComponentIndexType == ComponentIndexType.InvalidType)
                return;

            if (_viewMode == VisualizationMode.Basic)
                HighlightComponentBasic(cI);

            else if (_viewMode == VisualizationMode.Smooth)
                HighlightComponentSmooth(cI);

            else if (_viewMode == VisualizationMode.Cage)
            {
                if (SelectionCallback.Instance.SelectionMode == SelectionMode.Edge)
                    HighlightComponentSmooth(MapToSmoothFaces(new[] { cI })[0]);

                else if (SelectionCallback.Instance.SelectionMode == SelectionMode.Face)
                    HighlightComponentSmooth(MapToSmoothVertices(new[] { cI })[0]);

                else
                    HighlightComponentSmooth(cI);
            }

            this.Highlight(false);
        }

        /// <summary>
        /// The selection and whole-object state must be read before clearing, because `ReSelect`
        /// and `ReSelectSmooth` rebuild the target-mode selection only from these captured values.
        /// </summary>
        internal void ChangeSelectionMode(SelectionMode modeSource, SelectionMode modeTarget)
        {
            ComponentIndex[] indices = base.GetSelectedSubObjects();
            bool moreThanOneSelected = this.IsSelected(false) > 0;

            UnselectAllSubObjects();
            SelectObject(false, true, true, false, false, false);

            if (_viewMode == VisualizationMode.Basic)
                ReSelect(modeSource, modeTarget, indices, moreThanOneSelected);
            else
                ReSelectSmooth(modeSource, modeTarget, indices, moreThanOneSelected);

            this.Highlight(false);
        }

        /// <summary>
        /// Basic view: turns the source selection into a topology-vertex bitmask, then selects the
        /// target-mode components covered by it.
        /// </summary>
        private void ReSelect(SelectionMode modeSource, SelectionMode modeTarget, ComponentIndex[] indices, bool moreThanOneSelected)
        {
            var bitArray = GetIsolatedMeshVertices(modeSource, indices, moreThanOneSelected);

            if (bitArray == null)
                return;

            switch (modeTarget)
            {
                case SelectionMode.Edge:
                    CheckSelectFacesByEdgeState(bitArray);
                    break;

                case SelectionMode.Face:
                    CheckSelectFacesByVertexState(bitArray);
                    break;

                case SelectionMode.Point:
                    CheckSelectVerticesByState(bitArray);
                    break;

                case SelectionMode.None:
                    CheckSelectObjectByVertexState(bitArray);
                    break;
            }
        }

        /// <summary>
        /// Non-Basic views: turns the source selection into mapped mesh vertices, then selects
        /// whole clay faces, clay edges, vertices, or the object, depending on the target mode.
        /// </summary>
        private void ReSelectSmooth(SelectionMode modeSource, SelectionMode modeTarget, ComponentIndex[] indices, bool moreThanOneSelected)
        {
            var androids = GetVertexIndicesFromMeshComponentIndices(modeSource, indices, moreThanOneSelected);

            if (modeTarget == SelectionMode.Face)
                CheckSelectVerticesByFaceState(androids, true);
            else if (modeTarget == SelectionMode.Edge)
                CheckSelectEdgesByFaceState(androids, true);
            else if (modeTarget == SelectionMode.Point)
                CheckSelectVertices(androids, true);
            else if (modeTarget == SelectionMode.None)
                CheckSelectObjectByVertexCount(androids);
        }

        private void HighlightComponentBasic(ComponentIndex index)
        {
            // In Face mode the whole clay-face group is unselected; in other modes only the given
            // component is.
            if (SelectionCallback.Instance.SelectionMode == SelectionMode.Face)
                HighlightComponentRenderFace(index);
            else
                SelectComponent(index, false, true, true);
        }

        private void HighlightComponentRenderFace(ComponentIndex index)
        {
            foreach (var target in GetBasicFaceGroup(new[] { index }))
                SelectComponent(new ComponentIndex(ComponentIndexType.MeshFace, target), false, true, true);
        }

        /// <summary>
        /// Unselects every smooth-mesh component sharing a clay component with `cI`, using the
        /// element type that matches the current mode.
        /// </summary>
        private void HighlightComponentSmooth(ComponentIndex cI)
        {
            var mI = GetSelectedSubObjectsRenderMesh(SelectionCallback.Instance.SelectionMode, cI);

            switch (SelectionCallback.Instance.SelectionMode)
            {
                case SelectionMode.Point:
                    foreach (var target in mI)
                        SelectComponent(new ComponentIndex(ComponentIndexType.MeshVertex, target), false, true, true);
                    break;

                case SelectionMode.Edge:
                    foreach (var target in mI)
                        SelectComponent(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, target), false, true, true);
                    break;

                case SelectionMode.Face:
                    foreach (var target in mI)
                        SelectComponent(new ComponentIndex(ComponentIndexType.MeshFace, target), false, true, true);
                    break;
            }
        }

        /// <summary>
        /// Null clears the hover set. Smooth view expands through the smooth mappings; Basic and
        /// Cage views use the cage mesh, where only faces need group expansion.
        /// </summary>
        internal void SetPickResult(PickedComponent source)
        {
            if (source == null)
            {
                _renamedCI = null;
                return;
            }

            if (_viewMode == VisualizationMode.Smooth)
                UpdateMeshComponentIndex(source);
            else
                UpdateBasicComponentIndex(source);
        }

        private void UpdateBasicComponentIndex(PickedComponent source)
        {
            if (SelectionCallback.Instance.SelectionMode == SelectionMode.Face)
            {
                BasicFaceComponentExpansion(source);
                return;
            }

            // Edges and points on the cage mesh are hovered as the single picked index.
            _renamedCI = new[] { source.ComponentIndex };
        }

        /// <summary>
        /// Stores every cage mesh face of the picked face's clay face, so the whole clay face is
        /// drawn as hovered.
        /// </summary>
        private void BasicFaceComponentExpansion(PickedComponent source)
        {
            var expandedIndices = GetBasicFaceGroup(new[] { source.ComponentIndex });

            _renamedCI = new ComponentIndex[expandedIndices.Count];

            int i = 0;

            foreach (var target in expandedIndices)
            {
                _renamedCI[i] = new ComponentIndex(ComponentIndexType.MeshFace, target);
                i++;
            }
        }

        /// <summary>
        /// In None mode the picked face is stored unchanged; the other modes expand it into its
        /// clay group.
        /// </summary>
        private void UpdateMeshComponentIndex(PickedComponent source)
        {
            switch (SelectionCallback.Instance.SelectionMode)
            {
                case SelectionMode.Face:
                    FaceComponentExpansion(source);
                    break;

                case SelectionMode.Edge:
                    EdgeComponentExpansion(source);
                    break;

                case SelectionMode.Point:
                    VertexComponentExpansion(source);
                    break;

                case SelectionMode.None:
                    _renamedCI = new[] { source.ComponentIndex };
                    break;
            }
        }

        /// <summary>
        /// Expands a smooth topology edge to its clay edges. Those whose `Parent` is negative are
        /// skipped; each remaining edge contributes all of its smooth topology edges.
        /// </summary>
        private void EdgeComponentExpansion(PickedComponent source)
        {
            var edgeMappings = _mappingsSmooth.TopologyEdgeToEdges;

            var sourceIndex = source.ComponentIndex;
            
            var indices = edgeMappings[sourceIndex.Index];
            var expandedIndices = new List<int>();

            foreach (var target in indices)
            {
                var foundIndex = SmoothClay.Edges[target].Parent;

                if (foundIndex < 0)
                    continue;

                expandedIndices.AddRange(_mappingsSmooth.EdgeTopologyEdges[target]);
            }

            _renamedCI = new ComponentIndex[expandedIndices.Count];

            for (int i = 0; i < expandedIndices.Count; i++)
                _renamedCI[i] = new ComponentIndex(ComponentIndexType.MeshTopologyEdge, expandedIndices[i]);
        }

        /// <summary>
        /// Expands a smooth mesh face through its smooth clay face to the parent cage face, then
        /// stores every smooth mesh face listed for that parent.
        /// </summary>
        private void FaceComponentExpansion(PickedComponent source)
        {
            var sourceIndices = _mappingsSmooth.SourceIndices;
            var from = source.ComponentIndex;

            var foundIndex = sourceIndices[from.Index];
            var parent = SmoothClay.Faces[foundIndex].Parent;
            var expandedIndices = _mappingsSmooth.EdgeFaceLinks[parent];

            _renamedCI = new ComponentIndex[expandedIndices.Count];

            for (int i = 0; i < expandedIndices.Count; i++)
                _renamedCI[i] = new ComponentIndex(ComponentIndexType.MeshFace, expandedIndices[i]);
        }

        private void VertexComponentExpansion(PickedComponent source)
        {
            // Unmapped vertices, which have no clay counterpart, leave no hover.
            _renamedCI = null;

            if (_mappingsSmooth.VertexIdentityMap.ContainsKey(source.ComponentIndex.Index))
                _renamedCI = new[] { source.ComponentIndex };
        }

        #region Meshes and data
        /// <summary>
        /// Unwelding with the document's angle tolerance gives creases sharper than that tolerance
        /// their own vertex normals, so shading shows hard edges.
        /// </summary>
        private void CreateBasicVisualizationMesh(Mesh mesh)
        {
            _visualizationMeshBasic = mesh.DuplicateMesh();
            _visualizationMeshBasic.Unweld(RhinoDoc.ActiveDoc.ModelAngleToleranceRadians, true);
        }

        internal virtual SymmetryInfoV2 GetSymmetryInfo()
        {
            // The base class has no symmetry; derived classes override this.
            return SymmetryInfoV2.Empty;
        }

        /// <summary>
        /// Stores the serialized cage clay, a marker string, the smooth level and the view mode on
        /// the mesh's user data. Keys come from the string table, so the reading code must use the
        /// same entries.
        /// </summary>
        internal virtual void WriteUserData()
        {
            SetUserDataObject(StringTable.GetString(8737), _primitive);
            MeshGeometry.SetUserString(StringTable.GetString(8772), StringTable.GetString(8787));
            MeshGeometry.UserDictionary.Set(StringTable.GetString(8794), SmoothLevel);
            MeshGeometry.UserDictionary.Set(StringTable.GetString(8823), (int)ViewMode);
        }

        /// <summary>
        /// Serializes with a `DataContractSerializer` for the value's runtime type into binary XML,
        /// then stores the bytes under `key`; `value` must be non-null because its type picks the
        /// serializer.
        /// </summary>
        internal void SetUserDataObject(string key, object value)
        {
            using (var stream = new MemoryStream())
            {
                XmlDictionaryWriter writer = XmlDictionaryWriter.CreateBinaryWriter(stream);
                new DataContractSerializer(value.GetType()).WriteObject(writer, value);
                writer.Flush();

                byte[] data = stream.ToArray();
                MeshGeometry.UserDictionary.Set(key, (IEnumerable<byte>)data);
            }
        }

        /// <summary>
        /// The previous level is 0 when no smooth clay exists, so subdivision starts from the cage.
        /// `SetSmoothLevel` runs first because `UpdateSmoothMesh` reads `_smoothLevel` as the
        /// target.
        /// </summary>
        internal void RebuildSmooth(int smoothLevel, bool buildMappings = true)
        {
            int previousLevel = _smooth == null ? 0 : SmoothLevel;

            SetSmoothLevel(smoothLevel);
            UpdateSmoothMesh(previousLevel, buildMappings);
        }

        /// <summary>
        /// Basic view rebuilds the cage mesh and sets it as geometry. Smooth view rebuilds the
        /// smooth mesh from scratch; clearing `_smooth` forces subdivision from level 0. Cage view
        /// rebuilds `BasicMesh` without applying it, then the smooth mesh becomes the geometry.
        /// </summary>
        internal virtual void RebuildMeshes(bool buildMappings = true)
        {
            if (_viewMode == VisualizationMode.Basic)
            {
                UpdateBasicMesh(true, buildMappings);
                return;
            }

            if (_viewMode == VisualizationMode.Smooth)
            {
                _smooth = null;
                RebuildSmooth(SmoothLevel, buildMappings);
                return;
            }

            UpdateBasicMesh(false, buildMappings);
            _smooth = null;
            RebuildSmooth(SmoothLevel, buildMappings);
        }

        internal virtual void SetSmoothLevel(int smoothLevel)
        {
            _smoothLevel = smoothLevel;
        }

        internal void SetViewMode(VisualizationMode viewMode)
        {
            _viewMode = viewMode;
        }

        /// <summary>
        /// Copies clay state from another object, duplicating clays, mappings and `BasicMesh`. Edge
        /// drawers are created anew for the copied clays rather than shared.
        /// </summary>
        protected void CopyBase(ClayObjectBase other)
        {
            _smoothLevel = other._smoothLevel;
            _primitive = new Clay(other._primitive);

            if (other._smooth != null)
                _smooth = new Clay(other._smooth);

            if (other._smoothEdgesDrawer != null)
                _smoothEdgesDrawer = new SmoothEdgesDrawer(_smooth, _primitive, _smoothLevel);

            if (other._basicEdgesDrawer != null)
                _basicEdgesDrawer = new EdgesDrawer(_primitive);

            if (other._mappingsBasic != null)
                _mappingsBasic = new ClayObjectMappings(other._mappingsBasic);

            if (other._mappingsSmooth != null)
                _mappingsSmooth = new ClayObjectMappings(other._mappingsSmooth);

            BasicMesh = other.BasicMesh?.DuplicateMesh();
            _visualizationMeshBasic = other._visualizationMeshBasic;
            _viewMode = other._viewMode;
        }

        /// <summary>
        /// Copies the clay state and clay ID before the base duplication runs.
        /// </summary>
        protected override void OnDuplicate(RhinoObject source)
        {
            var other = source as ClayObjectBase;

            if (other != null)
            {
                CopyBase(other);
                IsIdAssigned = other.IsIdAssigned;
                ClayGuid = other.ClayGuid;
            }

            base.OnDuplicate(source);
        }

        /// <summary>
        /// Regenerates meshes and mappings from the current clays before the base morph handling.
        /// </summary>
        protected override void OnSpaceMorph(SpaceMorph morph)
        {
            RebuildMeshes(true);
            base.OnSpaceMorph(morph);
        }

        /// <summary>
        /// Moves cage vertices first, and for orientation-reversing transforms such as mirrors
        /// flips every face so face winding follows the new orientation. Meshes are then
        /// regenerated from the cage before the base transform runs.
        /// </summary>
        protected override void OnTransform(Transform transform)
        {
            _primitive.TransformVertices(transform);

            if (transform.SimilarityType == TransformSimilarityType.OrientationReversing)
                _primitive = ClayMeshing.ClayCutter.FlipAllFaces(_primitive).Clays[0];

            RebuildMeshes(true);
            base.OnTransform(transform);
        }

        /// <summary>
        /// `ToRhinoMesh` fills `SourceIndices` (mesh face → clay face) and `EdgeFaceLinks` (clay
        /// face → mesh faces). The edge and vertex maps are only rebuilt when `buildMappings` is
        /// true. `applyMesh` makes the cage mesh the object's geometry and refreshes the unwelded
        /// shading copy.
        /// </summary>
        private void UpdateBasicMesh(bool applyMesh = true, bool buildMappings = true)
        {
            if (_mappingsBasic == null)
                _mappingsBasic = new ClayObjectMappings();

            BasicMesh = _primitive.ToRhinoMesh(out _mappingsBasic.SourceIndices, out _mappingsBasic.EdgeFaceLinks);

            if (buildMappings)
                _mappingsBasic.BuildMappings(BasicMesh, _primitive);

            _basicEdgesDrawer = new EdgesDrawer(_primitive);

            if (applyMesh)
            {
                CreateBasicVisualizationMesh(BasicMesh);
                SetMesh(BasicMesh);
            }
        }

        /// <summary>
        /// Subdivides from level 0, then rebuilds the cage mesh without applying it, so the
        /// object's geometry ends up as the smooth mesh.
        /// </summary>
        private void UpdateAllMeshes(bool buildMappings = true)
        {
            UpdateSmoothMesh(0, buildMappings);
            UpdateBasicMesh(false, buildMappings);
        }

        /// <summary>
        /// Subdivides from `previousLevel` to `_smoothLevel`, reusing the existing smooth clay. It
        /// then rebuilds the smooth index arrays, builds partial mappings limited to the cage
        /// vertex count, recreates the smooth edge drawer and sets the smooth mesh as the object's
        /// geometry.
        /// </summary>
        private void UpdateSmoothMesh(int previousLevel, bool buildMappings = true)
        {
            if (_mappingsSmooth == null)
                _mappingsSmooth = new ClayObjectMappings();

            _smooth = ClayMeshing.Subdivider.SubdivideLevels(_primitive, _smooth, previousLevel, _smoothLevel);

            Mesh smoothMesh = _smooth.ToRhinoMesh(out _mappingsSmooth.SourceIndices, out _mappingsSmooth.EdgeFaceLinks);

            if (buildMappings)
                _mappingsSmooth.BuildPartialMappings(smoothMesh, _smooth, _primitive.Vertices.Length);

            _smoothEdgesDrawer = new SmoothEdgesDrawer(_smooth, PrimitiveClay, _smoothLevel);

            SetMesh(smoothMesh);
        }
        #endregion
    }
}
