/*
 * Wraps a clay object as Grasshopper geometric data so it can pass between components, be
 * previewed, baked and transformed. The wrapped Value may be null, and most members first check
 * Value and its MeshGeometry, then return an empty box, null or false, or do nothing, when either
 * is missing. Casts hand out either the object itself or a duplicated mesh. Transform and Morph
 * leave Value as it is: they edit a new Clay built from Value's clay and rebuild a mesh through
 * CreateData. All three bake overloads go through BakeToDocument.
 */
using System;
using System.Collections.Generic;
using Grasshopper.Kernel;
using Grasshopper.Kernel.Types;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;
using ClayKernel.Geometry;
using Clay4Rhino.DocObjects;



namespace Clayoo4Grasshopper.Data
{
    public class DataClayObject : GH_GeometricGoo<ClayObject>, IGH_PreviewData, IGH_BakeAwareObject, IGH_BakeAwareData
    {
        /// <summary>
        /// Creates an empty goo; IsValid stays false until the other constructor or CastFrom
        /// supplies a Value.
        /// </summary>
        public DataClayObject()
        {
            Value = null;
        }

        public DataClayObject(ClayObject clayObjectBase)
        {
            Value = clayObjectBase;
        }

        #region overrides
        public override BoundingBox Boundingbox
        {
            get {

                // An empty goo, or a Value without a mesh, has an empty box.
                if (Value?.MeshGeometry == null)
                    return BoundingBox.Empty;
                // The true argument asks RhinoCommon for an accurate box computed from the mesh
                // itself rather than a quick estimate.
                return Value.MeshGeometry.GetBoundingBox(true);
            }
        }
        /// <summary>
        /// Preview clipping uses the same mesh box, so an empty goo gives an empty clipping box.
        /// </summary>
        public BoundingBox ClippingBox
        {
            get {
                return Boundingbox;
            }
        }
        public bool IsBakeCapable
        {
            get { 

                // Baking is offered whenever a Value is present, even when that Value has no mesh.
                return IsValid;
            }
        }
        public override bool IsValid
        {
            get { 

                return (this.Value != null); 
            }
        }
        public override string IsValidWhyNot
        {
            get
            {
                // Only the null-Value case is explained; a valid goo returns an empty string.
                if(!IsValid)
                {
                    return Clay.T("개체가 NULL입니다.", "Object is NULL.");
                }

                return string.Empty;
            }
        }
        public override string TypeDescription
        {
            get
            {
                return LocalizationGlobal.Localization.Localize.sDescription_Parameter_ClayObject;
            }
        }
        public override string TypeName
        {
            get
            {
                return LocalizationGlobal.Localization.Localize.sClay_Object;
            }
        }
        /// <summary>
        /// A null Value adds nothing to obj_ids, so the list does not grow by one on every call.
        /// </summary>
        public void BakeGeometry(RhinoDoc doc, List<Guid> obj_ids)
        {
            if(Value == null)
            {
                return;
            }


            obj_ids.Add(BakeToDocument(doc, null));
        }
        public void BakeGeometry(RhinoDoc doc, ObjectAttributes att, List<Guid> obj_ids)
        {
            if (Value == null)
            {
                return;
            }

            obj_ids.Add(BakeToDocument(doc, att));
        }
        /// <summary>
        /// Returns false with obj_guid left as Guid.Empty when there is no Value; otherwise returns
        /// true with the id of the object just added to doc.
        /// </summary>
        public bool BakeGeometry(RhinoDoc doc, ObjectAttributes att, out Guid obj_guid)
        {
            obj_guid = Guid.Empty;

            if (Value == null)
            {
                return false;
            }

            obj_guid = BakeToDocument(doc, att);
            return true;
        }
        /// <summary>
        /// Accepts a ClayObject or any subclass of it and stores that reference. Any other source,
        /// including null, leaves Value unchanged and reports failure.
        /// </summary>
        public override bool CastFrom(object source)
        {
            if(source == null)
            {
                return false;
            }


            if(typeof(ClayObject).IsAssignableFrom(source.GetType()))
            {
                this.Value = (ClayObject)source;
                return true;
            }

            return false;
        }
        /// <summary>
        /// The branches are tried in order, so a Q that passes the first test, such as object,
        /// receives the clay object itself rather than a mesh. Every matched branch reports success
        /// even when Value or its mesh is null, and then hands back default(Q).
        /// </summary>
        public override bool CastTo<Q>(out Q target)
        {
            if(typeof(Q).IsAssignableFrom(typeof(ClayObjectBase)))
            {
                if(this.Value == null)
                {
                    target = default(Q);
                }
                else
                {
                    target = (Q)(object)this.Value;
                }

                return true;
            }


            if (typeof(Q).IsAssignableFrom(typeof(ClayObject)))
            {
                if (this.Value == null)
                {
                    target = default(Q);
                }
                else
                {
                    target = (Q)(object)this.Value;
                }

                return true;
            }


            if (typeof(Q).IsAssignableFrom(typeof(Mesh)))
            {
                if (this.Value == null)
                {
                    target = default(Q);
                }
                else if(Value.MeshGeometry == null)
                {
                    target = default(Q);
                }
                else
                {
                    // The mesh is duplicated so that downstream edits to the returned Mesh do not
                    // reach the mesh held by Value.
                    target = (Q)(object)Value.MeshGeometry.DuplicateMesh();
                }

                return true;
            }

            if (typeof(Q).IsAssignableFrom(typeof(GH_Mesh)))
            {
                if (this.Value == null)
                {
                    target = default(Q);
                }
                else if (Value.MeshGeometry == null)
                {
                    target = default(Q);
                }
                else
                {
                    // Wraps a separate duplicate for the same reason as the Mesh branch.
                    target = (Q)(object)new GH_Mesh(Value.MeshGeometry.DuplicateMesh());
                }

                return true;
            }


            target = default(Q);
            return false;
        }
        public void DrawViewportMeshes(GH_PreviewMeshArgs args)
        {
            if(Value == null)
            {
                return;
            }

            if(Value.MeshGeometry == null)
            {
                return;
            }

            args.Pipeline.DrawMeshShaded(Value.MeshGeometry, args.Material);
        }
        public void DrawViewportWires(GH_PreviewWireArgs args)
        {
            if (Value == null)
            {
                return;
            }
            if(Value.MeshGeometry == null)
            {
                return;
            }

            // Wires come from Value's own edge drawing rather than from the mesh, but a missing
            // mesh still skips them.
            Value.DrawEdges(args.Pipeline, args.Color);
        }
        public override IGH_Goo Duplicate()
        {
            if(Value == null)
            {
                return new DataClayObject();
            }


            // If the active Rhino document holds an object with Value's Id, the duplicate wraps
            // that document object. Otherwise it wraps a new ClayObject constructed from Value.
            RhinoObject found = RhinoDoc.ActiveDoc.Objects.Find(Value.Id);

            if(found != null)
            {
                return new DataClayObject(found as ClayObject);
            }
            else
            {
                return new DataClayObject(new ClayObject(Value));
            }
        }
        public override IGH_GeometricGoo DuplicateGeometry()
        {
            if (Value == null)
            {
                return new DataClayObject();
            }


            // Same lookup as Duplicate: an Id found in the active document yields that document
            // object, otherwise a ClayObject constructed from Value.
            RhinoObject found = RhinoDoc.ActiveDoc.Objects.Find(Value.Id);

            if (found != null)
            {
                return new DataClayObject(found as ClayObject);
            }
            else
            {
                return new DataClayObject(new ClayObject(Value));
            }
        }
        public override BoundingBox GetBoundingBox(Rhino.Geometry.Transform xform)
        {
            // An empty box for an empty goo or a Value without a mesh, like Boundingbox.
            if (Value?.MeshGeometry == null)
                return BoundingBox.Empty;
            // Boxes the untransformed mesh, then transforms the box, which RhinoCommon does by
            // bounding the box's eight transformed corners. The result can be looser than boxing
            // the transformed mesh. For example, a flat disc of radius 1 has a 2 by 2 box; after a
            // 45 degree turn about its axis its true box is still 2 by 2, but this returns about
            // 2.83 by 2.83.
            BoundingBox box = Value.MeshGeometry.GetBoundingBox(true);
            box.Transform(xform);

            return box;
        }
        /// <summary>
        /// Returns null rather than an empty goo when there is nothing to morph.
        /// </summary>
        public override IGH_GeometricGoo Morph(SpaceMorph xmorph)
        {
            if (Value == null)
            {
                return null;
            }
            if(Value.MeshGeometry == null)
            {
                return null;
            }


            // Morphs a new Clay built from Value's clay, not Value itself. CreateData then
            // rebuilds the mesh and mappings for the morphed shape.
            Clay transformed = new Clay(Value.GetClay());
            transformed.ApplySpaceMorph(xmorph);

            return CreateData(Value, transformed);
        }
        public override string ToString()
        {
            // An empty goo prints as an empty string; otherwise the text shows the localized type
            // name, the object's Name and its Id.
            if(Value == null)
            {
                return string.Empty;
            }

            return string.Format(Clay.T("{0}: {1} [Id=[{2}]]", "{0}: {1} [Id=[{2}]]"), LocalizationGlobal.Localization.Localize.sClay_Object, Value.Name, Value.Id);
        }
        public override IGH_GeometricGoo Transform(Rhino.Geometry.Transform xform)
        {
            if (Value == null)
            {
                return null;
            }
            if (Value.MeshGeometry == null)
            {
                return null;
            }

            // Only the vertices of the new Clay are moved. The mesh is then rebuilt, because the
            // mesh is derived from the clay.
            Clay transformed = new Clay(Value.GetClay());
            transformed.TransformVertices(xform);

            return CreateData(Value, transformed);
        }
        #endregion





        /// <summary>
        /// Adds a ClayObject constructed from Value to doc, not Value itself, and replaces its
        /// attributes only when att is given. Returns the Id read from the new object after
        /// AddRhinoObject has run.
        /// </summary>
        private Guid BakeToDocument(RhinoDoc doc, ObjectAttributes att)
        {

            ClayObject bake = new ClayObject(Value);
            if (att != null)
            {
                bake.Attributes = att;
            }
            doc.Objects.AddRhinoObject(bake);
            return bake.Id;
        }

        private IGH_GeometricGoo CreateData(ClayObject objBase, Clay clay)
        {
            Clay clayComp;
            ClayObjectMappings mappings;
            ClayObjectMappings annotations;

            // Rebuilds the display data for the given clay at objBase's smooth level and view
            // mode. The mesh, both mapping sets and the extra clay from the out parameter all go
            // into the new ClayObject, so SmoothLevel and ViewMode are the only values taken from
            // objBase.
            Mesh mesh = Gumballs.ClayMeshBuilder.BuildMesh(clay, objBase.SmoothLevel, objBase.ViewMode, out mappings, out annotations, out clayComp);


            return new DataClayObject(new ClayObject(clay, mesh, mappings, annotations, objBase.SmoothLevel, clayComp, objBase.ViewMode));
        }
    }
}
