using ClayMeshing;
using Rhino;
using Rhino.DocObjects;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// The two-rail sweep: the one-rail sweep's first rail, profiles and divisions, with a second
    /// rail. The kernel's two-rail set, which shares the profile list, lines the seams up on both
    /// rails and is what the kernel sweeps.
    /// </summary>
    internal sealed class DoubleRailSweep : SweepModel
    {
        private readonly DualRailCurveSet _rails;

        internal DoubleRailSweep(ObjRef railRef1, ObjRef railRef2) : base(railRef1)
        {
            _rails = new DualRailCurveSet(railRef1, railRef2) { RailCurve = RailCurve, SectionCurves = SectionCurves };
            // The larger control-point count of the two rails, as the kernel's set takes it.
            InitialPointCount = MaxPointCount = _rails.InitialPointCount;
        }

        internal ObjRef SecondRailObjRef { get { return _rails.SecondRailObject; } }

        internal Curve CurveRails2 { get { return _rails.SecondRailCurve; } }

        /// <summary>
        /// True when the profiles are all closed or all open and the rails both closed or both
        /// open; closed rails are cut open between the first and last profile on the way.
        /// </summary>
        internal bool IsValidSweeper()
        {
            bool valid = _rails.NormalizeSeams();
            RailCurve = _rails.RailCurve;
            return valid;
        }

        /// <summary>Hides the second rail while the command draws it.</summary>
        internal void UpdateTempObject(RhinoDoc doc)
        {
            _rails.HideSecondRailObject(doc);
        }

        /// <summary>Shows the second rail again.</summary>
        internal void Dispose(RhinoDoc doc)
        {
            _rails.ShowSecondRailObject(doc);
        }

        /// <summary>The kernel's two-rail set, with the first rail and the divisions as they are now.</summary>
        internal DualRailCurveSet ToRailSet()
        {
            _rails.RailCurve = RailCurve;
            _rails.InitialPointCount = InitialPointCount;
            _rails.MaxPointCount = MaxPointCount;
            return _rails;
        }
    }
}
