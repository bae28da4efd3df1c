/*
 * Splits a clay object into separate clay objects, one per face. ComputeInstance reads the object
 * that ComponentDecomposeBase fetched into _inputClayObject and walks its faces in index order.
 * For each face it copies the locations of that face's vertices into a point array, builds a new
 * Clay from those points, and wraps it with the source object's layer and material. The resulting
 * list is held in _explodedClayObjects until SetOutputParameters writes it to the single list
 * output registered here.
 */
#region Using directives
using System;
using System.Collections.Generic;

using System.Drawing;

using Grasshopper.Kernel;
using Grasshopper.Kernel.Parameters;
using Grasshopper.Kernel.Data;

using Rhino.Geometry;

using Clay4Rhino.DocObjects;

using ClayKernel.Geometry;
using ClayKernel.Operations;

using Clayoo4Grasshopper.Data;
using Clayoo4Grasshopper.Parameters;
#endregion

namespace Clayoo4Grasshopper.Components.Decompose
{
    public class ComponentClayExplode : ComponentDecomposeBase
    {
        #region Members
        /// <summary>
        /// Rebuilt at the start of every ComputeInstance, so objects from an earlier solve never
        /// carry into the output.
        /// </summary>
        private List<ClayObject> _explodedClayObjects;

        /// <summary>
        /// Slot index returned by AddParameter, used by SetOutputParameters to address the list
        /// output.
        /// </summary>
        private int _clayObjectsOutParam;
        #endregion
        // ---------------------------------------------------------------------------|

        #region Constructors
        public ComponentClayExplode() : base(
        LocalizationGlobal.Localization.Localize.sClay_Explode,
        LocalizationGlobal.Localization.Localize._ClayExplode,
        LocalizationGlobal.Localization.Localize.sDescription_Component_Explode)
        {
            ;
        }
        #endregion
        // ---------------------------------------------------------------------------|

        #region Public ClayooBaseComponent inherited
        #region Properties
        public override Guid ComponentGuid
        {
            get
            {
                return new Guid("9411e94c-6193-4bc0-ac3a-cfac0066ecc1");
            }
        }

        protected override Bitmap Icon => Properties.Resources.CLAYOO_GH_Explode;
        #endregion

        #region Methods
        protected override bool ComputeInstance()
        {
            _explodedClayObjects = new List<ClayObject>();
            Clay clay = _inputClayObject.GetClay();

            List<int> indices = new List<int>();
            for (int i = 0; i < clay.Faces.Length; i++) { indices.Add(i); }

            foreach (int i in indices)
            {
                Point3f[] vertices = new Point3f[clay.Faces[i].Vertices.Length];
                // Face vertices are indices into the clay's vertex table. For example, a face
                // listing {3, 7, 5} yields the locations of Vertices[3], Vertices[7] and
                // Vertices[5], in that order.
                for (int j = 0; j < clay.Faces[i].Vertices.Length; j++) { vertices[j] = clay.Vertices[clay.Faces[i].Vertices[j]].Location; }
                var faceClay = new Clay(vertices);
                _explodedClayObjects.Add((ClayObject)ClayObjectFactory.CreateClayObject(faceClay, _inputClayObject.LayerIndex, _inputClayObject.Material));
            }
            return true;
        }

        protected override void RegisterOutputParams(GH_Component.GH_OutputParamManager pManager)
        {
            #region Add ClayObjectData
            ParameterClayObject ghClayObject = new ParameterClayObject();
            // List access lets one solve emit every face object at once, and a clay with no faces
            // yields an empty list.
            _clayObjectsOutParam = pManager.AddParameter(ghClayObject, ghClayObject.Name, ghClayObject.NickName, ghClayObject.Description, GH_ParamAccess.list);
            #endregion

        }

        protected override void SetOutputParameters(IGH_DataAccess DA)
        {
            #region Set DataClayList
            DA.SetDataList(_clayObjectsOutParam, _explodedClayObjects);
            #endregion
        }
        #endregion
        #endregion
    }
}
