using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ClayKernel.Symmetry;
using Clay4Rhino.Commands.Edition;


namespace Gumballs
{
    internal sealed class CurveTrimViewModel : Clay4Rhino.Commands.Edition.MatchViewModel
    {
        internal CurveTrimViewModel(
            SymmetrySelection symmetrySelection) : base(symmetrySelection)
        {
            // Default to the whole guide curve; both values are fractions of its domain, not raw
            // parameters.
            curveDomainT0 = 0;
            curveDomainT1 = 1;
            EnableDisplay(true);
            Compute();
        }

        protected override void Compute()
        {
            var curve = selection.GuideCurve.DuplicateCurve();
            if (curve != null)
            {
                if (flip)
                {
                    curve.Reverse();
                }

                // Fractions are mapped after any reversal, so they count from the flipped start;
                // on a domain of 2 to 10, 0.25 gives 4.
                var interval = new Interval(curve.Domain.ParameterAt(curveDomainT0),
                    curve.Domain.ParameterAt(curveDomainT1));
                // Trim needs an increasing interval, and the two fractions may arrive in either
                // order.
                interval.MakeIncreasing();
                curve = curve.Trim(interval);
            }

            if (selection.IsSymmetric && curve != null)
            {
                var transforms = selection.SourceObject.GetSymmetryInfo()
                    .GetTransforms(false);
                curve.Transform(transforms[selection.SymmetryIndex]);
            }

            var result = ClayOperations.MatchToCurve(
                selection.IsSymmetric
                    ? selection.SourceObject.GetClay()
                    : selection.SourceObject.PrimitiveClay,
                selection.PrimaryIndices, curve);
            SetGeometry(result,
                selection.IsSymmetric
                    ? new List<SymmetryInfoV2>
                    {
                        selection.SourceObject.GetSymmetryInfo()
                    }.ToArray()
                    : null);
        }

    }
}
