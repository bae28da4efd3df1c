/*
 * Keeps a clay object whose edits stay mirrored across its symmetry planes. The outer clay in
 * _symmetricClay is what GetClay returns, what user data stores and what whole-object transforms
 * and morphs move. _primitive is recreated from that clay and SymmetryInfo by PrimitiveFactory
 * whenever the shape or symmetry changes. Component edits go through TransformComponents, which
 * moves the grip vertices in _primitive, pushes each result to its mirrored counterparts and
 * copies key-0 positions into the outer clay. _dualMappings is built lazily from the current
 * primitive and cleared each time the primitive is recreated, so the next component edit
 * regenerates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Clay4Rhino.DocObjects;
using ClayKernel;
using ClayKernel.Geometry;
using ClayKernel.Symmetry;
using LocalizationGlobal.Localization;
using Rhino.Display;
using Rhino.Geometry;

namespace Gumballs
{
    internal sealed class SymmetricClayObject : ClayObjectBase
    {
        /// <summary>
        /// Kept as a field because it is passed by ref to PrimitiveFactory.CreatePrimitive, which
        /// may update it while building the primitive.
        /// </summary>
        internal SymmetryInfoV2 SymmetryInfo;

        /// <summary>
        /// TransformComponents writes positions into this clay at the same vertex ids it uses in
        /// _primitive, so ids of the key-0 copy must be valid in both.
        /// </summary>
        private ClayKernel.Geometry.Clay _symmetricClay;

        /// <summary>
        /// Contains information about which components are mirrored etc
        /// </summary>
        private SymmetryMapping _dualMappings;

        public SymmetricClayObject()
        {
        }

        /// <summary>
        /// Copy builds new Clay and SymmetryInfoV2 instances from the parent's through their
        /// copying constructors instead of sharing the parent's references.
        /// </summary>
        internal SymmetricClayObject(SymmetricClayObject parent) : base(parent.MeshGeometry, parent.SmoothLevel, parent._viewMode)
        {
            this.Copy(parent);
        }

        /// <summary>
        /// The inner clay and symetricClay go to the base, while outerClay becomes the clay this
        /// object reports and edits.
        /// </summary>
        internal SymmetricClayObject(ClayKernel.Geometry.Clay outerClay, ClayKernel.Geometry.Clay innerClay, Mesh mesh, Clay4Rhino.DocObjects.ClayObjectMappings initializationMappings, ClayObjectMappings uvInitializationMappings, int createdUnderRendermesh, ClayKernel.Geometry.Clay symetricClay, SymmetryInfoV2 symmetryInfoV2, VisualizationMode viewMode) : base(innerClay, mesh, initializationMappings, uvInitializationMappings, createdUnderRendermesh, symetricClay, viewMode)
        {
            this._symmetricClay = outerClay;
            this.SymmetryInfo = symmetryInfoV2;
        }

        /// <summary>
        /// Gets the short description of this object.
        /// </summary>
        /// <param name="plural">
        /// If true, then the description will be pluralized.
        /// Otherwise, the description will be singular.
        /// </param>
        /// <returns>The short description.</returns>
        public override string ShortDescription(bool plural)
        {
            if (plural)
            {
                return Localize.sClay_Symmetric_Objects;
            }
            return Localize.sClay_Symmetric_Object;
        }

        /// <summary>
        /// Gets the geometry.
        /// </summary>
        /// <returns>The geometry.</returns>
        internal override ClayKernel.Geometry.Clay GetClay()
        {
            return this._symmetricClay;
        }

        internal override Tuple<List<int>, BitArray> GetSelectionSnapshot()
        {
            Tuple<List<int>, BitArray> t = base.GetSelectionSnapshot();

            // With a selection mode active, the base snapshot is replaced by one that includes the
            // symmetric counterparts of the selected indices. With SelectionMode.None, the base
            // result is returned unchanged.
            if (SelectionCallback.Instance.SelectionMode != SelectionMode.None)
            {
                t = ClayMeshing.SymmetrySelector.ComputeSymmetricSelection(this._symmetricClay, this.SymmetryInfo, t.Item1, SelectionCallback.Instance.SelectionMode);
            }

            return t;
        }
        
        internal override SymmetryInfoV2 GetSymmetryInfo()
        {
            return this.SymmetryInfo;
        }

        internal override void WriteUserData()
        {
            base.WriteUserData();
            // Adds the outer clay and the symmetry info to the base user data, each under its own
            // string-table key.
            this.SetUserDataObject(StringTable.GetString(9322), this._symmetricClay);
            this.SetUserDataObject(StringTable.GetString(9297), this.SymmetryInfo);
        }

        internal override void RebuildMeshes(bool refresh = true)
        {
            // Stays null when nothing is selected, so no selection is reapplied after the rebuild.
            Dictionary<int, List<int>> childMap = null;

            ComponentIndex[] selectedComponents = base.GetSelectedSubObjects();
            if (selectedComponents != null && selectedComponents.Length != 0)
            {
                // The selection is grouped by symmetry before the primitive is replaced, because
                // the grouping is computed against the current clay and symmetry, which the steps
                // below may change.
                SymmetryGroupMap selection = ClayMeshing.SymmetrySelector.BuildSymmetryMap(this.GetSelectionData().Item1, SelectionCallback.Instance.SelectionMode, this.SymmetryInfo, this._symmetricClay);
                childMap = selection.GroupIdsByKey();
            }

            // Symmetry is recomputed from the outer clay first, and then the primitive is
            // recreated from both. The dual mappings built for the old primitive are dropped so
            // TransformComponents regenerates them.
            this.SymmetryInfo.TryComputeSymmetry(this._symmetricClay);
            _primitive = PrimitiveFactory.CreatePrimitive(this._symmetricClay, ref this.SymmetryInfo);
            this._dualMappings = null;

            if (childMap != null)
            {
                List<int> selectedIndices = new List<int>();
                // Each symmetry group is reduced to its primary indices, and these become the new
                // selection, but only while a selection mode is active.
                childMap.Keys.ToList().ForEach(key => selectedIndices.AddRange(ClayMeshing.SymmetrySelector.GetPrimarySymmetricIndices(childMap[key], key, this._symmetricClay, this.SymmetryInfo, SelectionCallback.Instance.SelectionMode)));

                if (SelectionCallback.Instance.SelectionMode != SelectionMode.None)
                {
                    this.SetSelectedIndices(selectedIndices, true);
                }
            }

            // The base rebuild runs last, so it sees the new primitive and the reapplied
            // selection.
            base.RebuildMeshes(refresh);
        }

        /// <summary>
        /// Transforms the selected components and mirrors the change onto their symmetric counterparts.
        /// </summary>
        /// <param name="transformation">Transformation matrix.</param>
        /// <param name="usedGrips">Grips used to deform.</param>
        /// <param name="updateMeshes">If true, the meshes are rebuilt afterwards.</param>
        internal override void TransformComponents(Transform transformation, List<int> usedGrips, bool updateMeshes = false)
        {
            // When every vertex is a grip or selection is off, the move is applied to the whole
            // object through OnTransform, which also moves the symmetry plane, instead of
            // mirroring per vertex.
            if (usedGrips.Count == this.PrimitiveClay.Vertices.Length || SelectionCallback.Instance.SelectionMode == SelectionMode.None)
            {
                this.OnTransform(transformation);
                return;
            }

            if (this._dualMappings == null)
            {
                this.GenerateDualMappings();
            }

            // Groups the grips by mirror key. A null map leaves everything unmoved and returns
            // without rebuilding meshes.
            SymmetryGroupMap gripsBySymmetricParentAndMirrorAxis = ClayMeshing.SymmetrySelector.BuildVertexSymmetryMap(usedGrips, this._symmetricClay.Vertices.Length, this.SymmetryInfo);

            if (gripsBySymmetricParentAndMirrorAxis == null)
                return;

            // Marks primitive vertices already written as the counterpart of another grip, so each
            // counterpart is set once even if it is also a grip itself.
            BitArray doneTransform = new BitArray(this._primitive.Vertices.Length);

            // Indexed by group and mapping key. Key 0 is the copy whose positions are also written
            // into the outer clay.
            Transform[] parentSymmetryTransforms = this.SymmetryInfo.GetMirrorTransforms(false);

            foreach (KeyValuePair<int, List<SymmetryVertexRef>> grips in gripsBySymmetricParentAndMirrorAxis)
            {
                foreach (SymmetryVertexRef outsideGrip in grips.Value)
                {
                    // Skips grip ids past the primitive's vertex count and vertices that were
                    // already set as counterparts.
                    if (doneTransform.Length <= outsideGrip.Id || doneTransform[outsideGrip.Id])
                    {
                        continue;
                    }

                    this._primitive.Vertices[outsideGrip.Id].Location.Transform(transformation);

                    // Flagged vertices are projected, after the move, onto the plane of each axis
                    // they are flagged for. Example: a vertex flagged for X alone that the move
                    // pushed off the X plane keeps only the part of its motion within that plane.
                    if (this._dualMappings.InitializeInversedPoints[outsideGrip.Id])
                    {
                        if (this._dualMappings.InitializeXInversedPoints != null && this._dualMappings.InitializeXInversedPoints[outsideGrip.Id])
                        {
                            this._primitive.Vertices[outsideGrip.Id].Location.Transform(Transform.PlanarProjection(this.SymmetryInfo.GetAxisPlane(SymmetryAxis.X)));
                        }

                        if (this._dualMappings.InitializeYInversedPoints != null && this._dualMappings.InitializeYInversedPoints[outsideGrip.Id])
                        {
                            this._primitive.Vertices[outsideGrip.Id].Location.Transform(Transform.PlanarProjection(this.SymmetryInfo.GetAxisPlane(SymmetryAxis.Y)));
                        }

                        if (this._dualMappings.InitializeZInversedPoints != null && this._dualMappings.InitializeZInversedPoints[outsideGrip.Id])
                        {
                            this._primitive.Vertices[outsideGrip.Id].Location.Transform(Transform.PlanarProjection(this.SymmetryInfo.GetAxisPlane(SymmetryAxis.Z)));
                        }
                    }

                    // Point3f is a struct, so point is a copy, and the mirror transform for a
                    // nonzero key leaves the moved primitive vertex as it is. For key 0, the
                    // position also goes into the outer clay.
                    Point3f point = this._primitive.Vertices[outsideGrip.Id].Location;
                    if (grips.Key == 0)
                    {
                        this._symmetricClay.Vertices[outsideGrip.Id].Location = point;
                    }
                    else
                    {
                        point.Transform(parentSymmetryTransforms[grips.Key]);
                    }

                    // Each counterpart under a different key gets point passed through that key's
                    // mirror transform and is marked done. Counterparts under key 0 also update
                    // the outer clay. The grip's own key is skipped because that vertex was moved
                    // above.
                    foreach (KeyValuePair<int, int> otherGrips in outsideGrip.Mappings)
                    {
                        if (otherGrips.Key == grips.Key)
                            continue;

                        if (doneTransform[otherGrips.Value] == false)
                        {
                            doneTransform[otherGrips.Value] = true;
                            Point3f newPoint = point;
                            newPoint.Transform(parentSymmetryTransforms[otherGrips.Key]);
                            this._primitive.Vertices[otherGrips.Value].Location = newPoint;

                            if (otherGrips.Key == 0)
                            {
                                this._symmetricClay.Vertices[otherGrips.Value].Location = newPoint;
                            }
                        }
                    }
                }
            }

            // Without updateMeshes, only vertex positions change, and the meshes stay as they are
            // until a later rebuild.
            if (updateMeshes)
                this.RebuildMeshes(true);
        }

        internal override void SetSmoothLevel(int smoothLevel)
        {
            base.SetSmoothLevel(smoothLevel);
        }

        protected override void DrawSymmetryEdges(DrawEventArgs e)
        {
            List<Line> lines = new List<Line>();

            // Collects the view edges mapped from each symmetry boundary edge and draws those not
            // selected in the symmetry-axis colour, then lets the base draw.
            foreach (int bound in this.SymmetryInfo.EdgeSymmetryBounds)
            {
                foreach (int edgeIndex in this.ViewMappings.EdgeTopologyEdges[bound])
                {
                    if (!base.IsSubObjectSelected(new ComponentIndex(ComponentIndexType.MeshTopologyEdge, edgeIndex)))
                    {
                        lines.Add(base.MeshGeometry.TopologyEdges.EdgeLine(edgeIndex));
                    }
                }
            }

            e.Display.DrawLines(lines, Clay4Rhino.App.Settings.ClaySettings.ColorSymmetryAxis, Clay4Rhino.App.Settings.ClaySettings.EdgeOverSize);
            base.DrawSymmetryEdges(e);
        }

        protected override void OnDuplicate(Rhino.DocObjects.RhinoObject source)
        {
            // Only a source of the same type supplies clay and symmetry to copy. For any other
            // source, these fields keep their values before the base duplication runs.
            SymmetricClayObject other = source as SymmetricClayObject;
            if (other != null)
            {
                this._symmetricClay = new ClayKernel.Geometry.Clay(other._symmetricClay);
                this.SymmetryInfo = new SymmetryInfoV2(other.SymmetryInfo);
            }

            base.OnDuplicate(source);
        }

        protected override void OnSpaceMorph(SpaceMorph morph)
        {
            // The morph changes vertex positions, so the primitive is rebuilt from the morphed
            // clay, and the dual mappings for the old primitive are dropped.
            this._symmetricClay.ApplySpaceMorph(morph);
            _primitive = PrimitiveFactory.CreatePrimitive(this._symmetricClay, ref this.SymmetryInfo);
            this._dualMappings = null;
            base.OnSpaceMorph(morph);
        }

        protected override void OnTransform(Transform transform)
        {
            // The symmetry plane moves with the vertices so mirroring stays aligned with the
            // transformed geometry.
            this._symmetricClay.TransformVertices(transform);
            this.SymmetryInfo.SymmetryPlane.Transform(transform);
            base.OnTransform(transform);
        }

        private void Copy(SymmetricClayObject parent)
        {
            // Base state is copied first, then this type's clay and symmetry info are replaced
            // with new instances built from the parent's.
            this.CopyBase(parent);
            this._symmetricClay = new ClayKernel.Geometry.Clay(parent._symmetricClay);
            this.SymmetryInfo = new SymmetryInfoV2(parent.SymmetryInfo);
        }

        private void GenerateDualMappings()
        {
            // Sized from the current primitive and outer-clay vertex counts, so it matches only
            // until the primitive is recreated, which is why each recreation sets it back to null.
            this._dualMappings = new SymmetryMapping(this._primitive.Vertices.Length, this._symmetricClay.Vertices.Length, this.SymmetryInfo);
        }
    }
}
