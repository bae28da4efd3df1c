using ClayMeshing;
using Rhino.DocObjects;

namespace Clay4Rhino.Commands.Creation
{
    /// <summary>
    /// The one-rail sweep's rail and profiles, as the kernel sweeps them, with whether the profiles'
    /// seams may be dragged along them.
    /// </summary>
    internal class SweepModel : RailCurveSet
    {
        /// <summary>Off by default: the seams stay where they were lined up.</summary>
        internal bool RotateProfile;

        internal SweepModel(ObjRef railRef) : base(railRef)
        {
        }
    }
}
