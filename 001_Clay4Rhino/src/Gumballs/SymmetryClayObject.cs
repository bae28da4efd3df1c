using System.Collections.Generic;
using System.Linq;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Symmetry;
using ClayKernel.Symmetry.Selection;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Gumballs
{
    /// <summary>
    /// A working copy of a selected clay object that the gumballs move, with the object's selection
    /// split into one group per gumball. Symmetric objects keep their mirrors in step through
    /// TransformComponents.
    /// </summary>
    internal sealed class SymmetryClayObject : PreviewObjectBase
    {
        /// <summary>
        /// The copy the drags edit. It replaces the document object when the drag ends.
        /// </summary>
        internal ClayObjectBase clayObject;

        /// <summary>
        /// The state Initialize goes back to: the document object, or the result of an extrusion.
        /// </summary>
        private ClayObjectBase _baseObject;

        private List<int> _selection;
        private List<List<int>> _groups;

        /// <summary>
        /// The whole transform applied so far to each group (key -1 for the whole selection) while
        /// transforms come in since the beginning of the drag.
        /// </summary>
        private readonly Dictionary<int, Transform> _applied;

        private ClayObjectBase _pendingObject;
        private List<int> _pendingSelection;

        internal SymmetryClayObject(ClayObjectBase source, bool copyFlag) : base(copyFlag)
        {
            _applied = new Dictionary<int, Transform>();
            OnClayChanged(source);
        }

        internal ClayObjectBase SourceObject { get; private set; }

        internal System.Guid ObjectId
        {
            get { return SourceObject.Id; }
        }

        protected override RhinoObject DocumentObject
        {
            get { return SourceObject; }
        }

        /// <summary>
        /// Starts over from the given document object: a new working copy, its selection and the
        /// gumball groups of that selection.
        /// </summary>
        internal void OnClayChanged(ClayObjectBase source)
        {
            SourceObject = source;
            _baseObject = source;
            _selection = source.GetSelectionData().Item1;
            _groups = GumballSynchronizer.SplitSelection(source.PrimitiveClay, _selection);
            _applied.Clear();
            _pendingObject = null;
            _pendingSelection = null;
            clayObject = ClayMeshBuilder.DuplicateClayObject(source);
        }

        internal List<int> GetCurrentSelection()
        {
            return _selection;
        }

        internal override void Initialize()
        {
            clayObject = ClayMeshBuilder.DuplicateClayObject(_baseObject);
            _applied.Clear();
        }

        internal override void ApplyTransform(Transform transform, OptionKind mode)
        {
            if (mode == OptionKind.OptionB)
                transform = GetStep(transform, -1);

            clayObject.TransformComponents(transform, GetVertexIndices(_selection), true);
        }

        internal void TransformSelectionGroup(Transform transform, int group)
        {
            if (copyFlag)
                transform = GetStep(transform, group);

            TransformGroup(transform, group);
        }

        internal void TransformGroup(Transform transform, int group)
        {
            clayObject.TransformComponents(transform, GetVertexIndices(_groups[group]), true);
        }

        /// <summary>
        /// Alt on the first move of a drag in Face mode: the faces of every group are extruded in
        /// one operation, with no height yet; the following moves lift the new faces.
        /// </summary>
        internal void MergeSelectionGroups()
        {
            // With no height the direction moves nothing, but the extrusion needs a unit one.
            if (TryExtrude(Vector3d.ZAxis, 0.0))
                OnAdded();
        }

        /// <summary>
        /// Reserves the extrusion of the selected faces by the vector the gumball moved; OnAdded
        /// takes it on.
        /// </summary>
        internal bool TryApplySymmetry(Vector3d vector)
        {
            Vector3d direction = vector;
            if (!direction.Unitize())
                return false;

            return TryExtrude(direction, vector.Length);
        }

        /// <summary>
        /// Points cannot be extruded: the reserved change is the selection as the document holds
        /// it now, and there is none to take on when it is empty.
        /// </summary>
        internal bool TryUpdateSelection()
        {
            _pendingObject = null;
            _pendingSelection = SourceObject.GetSelectionData().Item1;
            return _pendingSelection.Count > 0;
        }

        internal override void OnAdded()
        {
            if (_pendingSelection == null)
                return;

            if (_pendingObject != null)
            {
                _baseObject = _pendingObject;
                clayObject = ClayMeshBuilder.DuplicateClayObject(_pendingObject);
            }

            _selection = _pendingSelection;
            _groups = GumballSynchronizer.SplitSelection(clayObject.PrimitiveClay, _selection);
            _applied.Clear();
            _pendingObject = null;
            _pendingSelection = null;
        }

        internal override void OnDisposed()
        {
            _pendingObject = null;
            _pendingSelection = null;
            base.OnDisposed();
        }

        /// <summary>
        /// The copy that replaces the document object takes the selection on, so the document
        /// object gives up its own.
        /// </summary>
        internal void OnDeselect()
        {
            SourceObject.UnselectAllSubObjects();
        }

        internal override void Commit()
        {
            RhinoDoc doc = SourceObject.Document ?? RhinoDoc.ActiveDoc;
            clayObject.FastPreview = false;
            clayObject.RebuildMeshes(true);
            doc.Objects.Replace(new ObjRef(SourceObject.Id), clayObject);
            clayObject.SetSelectedIndices(_selection, true);
            OnClayChanged(clayObject);
        }

        internal override void Draw(DrawEventArgs e)
        {
            clayObject.DrawPreview(e);
        }

        internal override BoundingBox GetBoundingBox2(bool accurate)
        {
            return clayObject.MeshGeometry.GetBoundingBox(accurate);
        }

        /// <summary>
        /// Turns a whole transform since the drag began into the step from the one applied last.
        /// </summary>
        private Transform GetStep(Transform whole, int key)
        {
            Transform applied;
            Transform undo;
            if (!_applied.TryGetValue(key, out applied) || !applied.TryGetInverse(out undo))
                undo = Transform.Identity;

            _applied[key] = whole;
            return whole * undo;
        }

        /// <summary>
        /// The primitive vertices of selected components; an object selection covers them all.
        /// </summary>
        private List<int> GetVertexIndices(List<int> indices)
        {
            ClayKernel.Geometry.Clay clay = clayObject.PrimitiveClay;
            SelectionMode mode = SelectionCallback.Instance.SelectionMode;
            if (mode == SelectionMode.Object)
                return Enumerable.Range(0, clay.Vertices.Length).ToList();

            ClayMeshing.SelectionState vertices = ClayMeshing.BitArrayHelpers.ConvertSelection(clay, mode, SelectionMode.Vertex, indices, false);
            return vertices.HasError ? new List<int>() : vertices.Indices;
        }

        /// <summary>
        /// Extrudes the selected faces of the copy the way the extrude command does: a symmetric
        /// object is extruded on its stored half, with the direction taken into the frame of the
        /// first selected mirror, and the new faces are selected again on every selected mirror.
        /// </summary>
        private bool TryExtrude(Vector3d direction, double distance)
        {
            ClayKernel.Geometry.Clay clay = clayObject.GetClay();
            SymmetryInfoV2 symmetry = clayObject.GetSymmetryInfo();
            List<int> faces = _selection;
            List<int> parts = null;
            List<int> border = null;

            if (symmetry.HasSymmetry)
            {
                faces = ClayMeshing.SymmetrySelector.ComputeSymmetricSelection(clay, symmetry, _selection, SelectionMode.Face).Item1;
                SymmetryGroupMap map = ClayMeshing.SymmetrySelector.BuildSymmetryMap(_selection, SelectionMode.Face, symmetry, clay);
                SymmetrySelectionType selectionType = map == null ? SymmetrySelectionType.MultipleSet : map.GetSelectionType();
                if (selectionType != SymmetrySelectionType.MultipleSet)
                {
                    parts = map.GetKeyList();
                    direction.Transform(symmetry.GetMirrorTransforms(false)[parts[0]]);
                    if (selectionType == SymmetrySelectionType.MultipleSetSymmetrycSelection)
                        border = ClayMeshing.SymmetrySelector.GetEdgeSymmetricIndices(clay, clayObject.PrimitiveClay, _selection, symmetry);
                }
            }

            ExtrudeRequest operation = new ExtrudeRequest(clay, faces, false, false, border);
            if (operation.Output.HasError)
                return false;

            if (!operation.ExecuteWith(false, 1, distance, null, 0.0, false, direction) || !operation.Execute())
                return false;

            ClayObjectBase extruded = ClayMeshBuilder.CreateClayObject(operation.Output.Clays[0], clayObject.ViewMode, clayObject.SmoothLevel, symmetry);
            extruded.Attributes = clayObject.Attributes.Duplicate();

            List<int> selection = operation.VertexIndices;
            if (parts != null)
            {
                selection = new List<int>();
                foreach (int part in parts)
                    selection.AddRange(ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(operation.VertexIndices, part, extruded.GetClay(), extruded.GetSymmetryInfo(), SelectionMode.Face));
            }

            _pendingObject = extruded;
            _pendingSelection = selection;
            return true;
        }
    }
}
