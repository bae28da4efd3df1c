using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Gumballs
{
    /// <summary>
    /// A copy of a document object that a gumball drag moves and draws in its place. The document
    /// object is left alone until Commit puts the copy into the document.
    /// </summary>
    internal abstract class PreviewObjectBase
    {
        /// <summary>
        /// Set for the scale gumball (OptionB), whose transform holds the whole scale since the
        /// drag began rather than the step since the last change.
        /// </summary>
        protected bool copyFlag;

        protected PreviewObjectBase(bool copyFlag)
        {
            this.copyFlag = copyFlag;
        }

        /// <summary>
        /// The document object this preview stands for.
        /// </summary>
        protected abstract RhinoObject DocumentObject { get; }

        internal void SetCopyFlag(bool value)
        {
            copyFlag = value;
        }

        /// <summary>
        /// Puts the preview back to the state it had when the drag began.
        /// </summary>
        internal abstract void Initialize();

        internal abstract void ApplyTransform(Transform transform, OptionKind mode);

        /// <summary>
        /// Takes on the change reserved on the first extrude move of a drag.
        /// </summary>
        internal abstract void OnAdded();

        /// <summary>
        /// Puts the preview into the document in place of its object.
        /// </summary>
        internal abstract void Commit();

        internal abstract void Draw(DrawEventArgs e);

        internal abstract BoundingBox GetBoundingBox2(bool accurate);

        /// <summary>
        /// The drag begins: the document object is hidden and the preview draws in its place.
        /// </summary>
        internal virtual void OnRemoved()
        {
            RhinoObject documentObject = DocumentObject;
            if (documentObject.Document != null)
                documentObject.Document.Objects.Hide(documentObject.Id, true);
        }

        /// <summary>
        /// The drag ends: the document object shows again, before the preview is committed.
        /// </summary>
        internal virtual void OnDisposed()
        {
            RhinoObject documentObject = DocumentObject;
            if (documentObject.Document != null)
                documentObject.Document.Objects.Show(documentObject.Id, true);
        }
    }
}
