using System.Collections.Generic;
using ClayKernel.Geometry;
using Gumballs;
using ClayMeshing;
using Rhino.Geometry;

namespace Clay4Rhino.Operations
{
    /// <summary>
    /// The one-rail sweep of bare curves, as the Grasshopper component asks for it: the kernel's
    /// rail set with its divisions named along the rail and around the profiles.
    /// </summary>
    public class OperationSweepV2
    {
        internal readonly RailCurveSet Rails;

        public OperationSweepV2(Curve rail) : this(new RailCurveSet(rail))
        {
        }

        internal OperationSweepV2(RailCurveSet rails)
        {
            Rails = rails;
        }

        /// <summary>The profiles, shared with the rail set.</summary>
        public List<Curve> Profiles => Rails.SectionCurves;

        public int SegmentsAlong { get => Rails.InitialPointCount; set => Rails.InitialPointCount = value; }

        public int SegmentsAround { get => Rails.MaxPointCount; set => Rails.MaxPointCount = value; }

        /// <summary>Lines the seams up, as the sweep command does once the profiles are picked, and sweeps.</summary>
        public OperationResultSweep Compute()
        {
            if (!Rails.NormalizeSeams())
                return new OperationResultSweep(true, new Clay[0]);
            ClayResult result = Rails is DualRailCurveSet two
                ? ReplayStateFactory.Compute(two)
                : ReplayStateFactory.Compute(Rails);
            return new OperationResultSweep(result.HasError, result.Clays);
        }
    }

    /// <summary>The two-rail sweep of bare curves.</summary>
    public class OperationSweepV3 : OperationSweepV2
    {
        public OperationSweepV3(Curve rail1, Curve rail2) : base(new DualRailCurveSet(rail1, rail2))
        {
        }

        /// <summary>
        /// Sweeps between both rails; the division along them is the larger control-point count
        /// of the two rails unless it was set.
        /// </summary>
        public OperationResultSweep ComputeV3CombinedDivision() => Compute();
    }

    /// <summary>The sweep's clays, or its error.</summary>
    public class OperationResultSweep
    {
        internal OperationResultSweep(bool hasErrors, IList<Clay> clays)
        {
            HasErrors = hasErrors;
            ClayInterfaces = clays;
        }

        public bool HasErrors { get; }

        public IList<Clay> ClayInterfaces { get; }
    }
}
