/*
 * Wraps a Brep as a custom Rhino document object tied to an emboss stamp component. When the
 * component's stamp data is valid, the constructor switches the object to the Rendered display
 * mode and textures it with the stamp image through a new document material. The add and delete
 * hooks keep the component's ParentIds list in step with this object's Id. A duplicate shares the
 * source's component and marks it for recalculation.
 */
namespace EmbossOptions
{
    using Rhino.DocObjects;
    using Rhino.DocObjects.Custom;
    using Rhino.Geometry;
    using Rhino.Geometry.Intersect;
    using System;
    using System.Drawing;

    class EmbossedBrepObject : CustomBrepObject
    {
        #region Fields

        /// <summary>
        /// Stamp component this preview belongs to; it may be null, and then the document hooks
        /// skip all component work.
        /// </summary>
        private EmbossOperationStamp component;

        #endregion Fields

        #region Constructor

        /// <summary>
        /// EmbossPreview object (van zonder parameterLess constructor is dat niet mogelijk).
        /// </summary>
        public EmbossedBrepObject()
        {
        }

        /// <summary>
        /// Create EmbossedBrepObject
        /// </summary>
        public EmbossedBrepObject(EmbossOperationStamp validator, Brep brep)
            : base(brep)
        {
            // Stored before the validity checks, so the document hooks still link to the component
            // even when no texture or display override is applied.
            this.component = validator;

            if (validator == null)
                return;
            if (validator.StampData == null)
                return;
            if (!validator.StampData.IsValid())
                return;
            Attributes.MaterialSource = ObjectMaterialSource.MaterialFromObject;
            Attributes.WireDensity = 0;

            foreach (var displayMode in Rhino.Display.DisplayModeDescription.GetDisplayModes())
            {
                // Modes are matched by English name; if no mode has that name, no override is set
                // and the object keeps its default display.
                if (displayMode.DisplayAttributes.EnglishName == "Rendered")
                {// Render
                    this.Attributes.SetDisplayModeOverride(displayMode);
                    break;
                }
            }

            ApplyTextureMaterial();
        }

        #endregion Constructor

        #region Public methods

        public EmbossOperationStamp Component
        {
            get { return component; }
            set { component = value; }
        }

        public void WriteUserDictionary()
        {
            Geometry.UserDictionary.Set("EmbossPreview", true);
            Geometry.UserDictionary.Set("EmbossPreviewGuid", this.Id);
        }

        #endregion Public methods
        #region Non Public methods

        public void ApplyTextureMaterial()
        {
            if (component == null)
                return;
            if (component.StampData == null)
                return;
            if (!component.StampData.IsValid())
                return;
            // Each call saves the stamp image to a new temp file named by a fresh GUID and adds a
            // new material to the active document.
            string fileName = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString());
            component.StampData.Image.Save(fileName);
            // The material and texture are only set up when the save actually produced a file.
            if (!System.IO.File.Exists(fileName))
                return;
            int index = Rhino.RhinoDoc.ActiveDoc.Materials.Add();
            Attributes.MaterialIndex = index;
            Material material = Rhino.RhinoDoc.ActiveDoc.Materials[index];
            material.SetBitmapTexture(fileName);
            material.CommitChanges();
            CommitChanges();
        }

        protected override void OnAddToDocument(Rhino.RhinoDoc doc)
        {
            base.OnAddToDocument(doc);
            if (component == null)
                return;
            // The Contains check keeps the Id from being listed twice if the object is added to
            // the document again.
            if (!component.ParentIds.Contains(this.Id))
                component.ParentIds.Add(this.Id);
        }

        protected override void OnDuplicate(RhinoObject source)
        {
            var custom = source as EmbossedBrepObject;
            if (custom == null)
                return;
            // The duplicate shares the source's component reference, and the component is flagged
            // to be recalculated.
            component = custom.Component;
            if (component != null)
                component.NeedToBeCalculate = true;
            base.OnDuplicate(source);
        }

        protected override void OnDeleteFromDocument(Rhino.RhinoDoc doc)
        {
            if (component != null && component.ParentIds.Contains(this.Id))
                component.ParentIds.Remove(this.Id);
            base.OnDeleteFromDocument(doc);
        }

        #endregion Non Public methods
    }
}
