using System;
using Rhino;
using Rhino.Display;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Gumballs
{
    /// <summary>
    /// A copy of a selected curve that the gumball moves. An extrude move turns the drag into a
    /// copy: the document curve stays and the moved one is added beside it.
    /// </summary>
    internal sealed class SmoothCurveObject : PreviewObjectBase
    {
        private CurveObject _source;

        /// <summary>
        /// The curve as the drag found it.
        /// </summary>
        private Curve _initialCurve;

        private Curve _curve;
        private bool _pendingCopy;
        private bool _isCopy;

        internal SmoothCurveObject(CurveObject source, bool copyFlag) : base(copyFlag)
        {
            SetSource(source);
        }

        protected override RhinoObject DocumentObject
        {
            get { return _source; }
        }

        internal override void Initialize()
        {
            _curve = _initialCurve.DuplicateCurve();
        }

        internal override void ApplyTransform(Transform transform, OptionKind mode)
        {
            // The scale gumball gives the whole scale since the drag began, so it applies to the
            // curve as the drag found it; the others give the step since the last change.
            if (mode == OptionKind.OptionB)
                Initialize();

            _curve.Transform(transform);
        }

        /// <summary>
        /// Alt on the first move of a drag reserves a copy; only the move and scale gumballs make
        /// one, on a plane they can report.
        /// </summary>
        internal bool ApplyMode(OptionKind mode, Plane plane)
        {
            if ((mode != OptionKind.OptionC && mode != OptionKind.OptionB) || !plane.IsValid)
                return false;

            _pendingCopy = true;
            return true;
        }

        /// <summary>
        /// A reserved copy is taken on: the document curve shows again, as it stays where it is.
        /// </summary>
        internal override void OnAdded()
        {
            if (!_pendingCopy)
                return;

            _pendingCopy = false;
            _isCopy = true;
            base.OnDisposed();
        }

        internal override void OnDisposed()
        {
            _pendingCopy = false;
            base.OnDisposed();
        }

        internal override void Commit()
        {
            RhinoDoc doc = _source.Document ?? RhinoDoc.ActiveDoc;
            if (_isCopy)
            {
                Guid id = doc.Objects.AddCurve(_curve, _source.Attributes);
                // The copy takes the selection over, so the gumball goes on holding what it moved.
                doc.Objects.Select(_source.Id, false);
                doc.Objects.Select(id, true);
                SetSource(doc.Objects.Find(id) as CurveObject);
            }
            else
            {
                doc.Objects.Replace(_source.Id, _curve);
                SetSource(doc.Objects.Find(_source.Id) as CurveObject);
            }
        }

        internal override void Draw(DrawEventArgs e)
        {
            e.Display.DrawCurve(_curve, _source.Attributes.DrawColor(e.RhinoDoc), 1);
        }

        internal override BoundingBox GetBoundingBox2(bool accurate)
        {
            return _curve.GetBoundingBox(accurate);
        }

        private void SetSource(CurveObject source)
        {
            _source = source;
            _initialCurve = source.CurveGeometry.DuplicateCurve();
            _curve = _initialCurve.DuplicateCurve();
            _pendingCopy = false;
            _isCopy = false;
        }
    }
}
