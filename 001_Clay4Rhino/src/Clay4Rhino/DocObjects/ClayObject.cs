/*
 * Wraps a kernel Clay, held in _primitive, as a document object alongside its display mesh. Copies
 * duplicate the display mesh and then take the rest of their state from the source through
 * CopyBase. Component moves and space morphs change the clay first. A component move rebuilds the
 * meshes only when asked to, while a space morph always hands over to the base class afterwards.
 */
using System.Collections.Generic;
using System.Text;
using Rhino.Geometry;
using ClayKernel;
using ClayKernel.Geometry;
using Rhino.DocObjects;
using Clay4Rhino.App;
using Gumballs;

namespace Clay4Rhino.DocObjects
{
    public sealed class ClayObject : ClayObjectBase
    {
        public ClayObject()
        {
        }

        /// <summary>
        /// The display mesh is passed through DuplicateMesh, so the copy and the source each hold
        /// their own Rhino mesh.
        /// </summary>
        internal ClayObject(ClayObject c)
            : base(c.MeshGeometry.DuplicateMesh())
        {
            this.CopyBase(c);
        }
        internal ClayObject(Clay clay, Mesh displayMesh, ClayObjectMappings mapping, ClayObjectMappings secMapping, int smoothLevel, Clay secondaryClay, VisualizationMode mode)
            : base(clay, displayMesh, mapping, secMapping, smoothLevel, secondaryClay, mode)
        {
        }
        /// <summary>
        /// A clay object of the clay with this object's view mode and smooth level, and the given
        /// symmetry (none when null).
        /// </summary>
        internal ClayObjectBase GetNew(Clay clay, ClayKernel.Symmetry.SymmetryInfoV2 symmetry = null)
        {
            return ClayMeshBuilder.CreateClayObject(clay, ViewMode, SmoothLevel, symmetry);
        }
        #region Overrides
        public override string ShortDescription(bool plural)
        {
            if (!plural)
            {
                return StringTable.GetString(9156);
            }
            return StringTable.GetString(9179);
        }
        internal override Clay GetClay()
        {
            return _primitive;
        }
        /// <summary>
        /// Only the vertices indexed in selection move. With refresh false the display meshes are
        /// not rebuilt here, which leaves that to the caller, for example after several moves in a
        /// row.
        /// </summary>
        internal override void TransformComponents(Transform xform, List<int> selection,bool refresh=false)
        {
            this._primitive.TransformVertexList(xform, selection);

            if(refresh)
            {
                RebuildMeshes(false);
            }
        }
        /// <summary>
        /// The clay is morphed before the base handling runs, so that handling sees the morphed
        /// clay.
        /// </summary>
        protected override void OnSpaceMorph(SpaceMorph morph)
        {
            _primitive.ApplySpaceMorph(morph);
            
            base.OnSpaceMorph(morph);
        }
        #endregion
    }
}
