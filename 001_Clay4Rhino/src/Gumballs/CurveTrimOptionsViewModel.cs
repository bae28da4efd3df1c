using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using ClayKernel.Symmetry;
using Clay4Rhino.Commands.Edition;


namespace Gumballs
{
    internal sealed class CurveTrimOptionsViewModel : Clay4Rhino.Commands.Edition.MatchViewModel
    {
        /// <summary>
        /// Fixed at construction and reused by every Compute call.
        /// </summary>
        internal readonly double Tolerance;

        internal CurveTrimOptionsViewModel(
            SymmetrySelection symmetrySelection, bool weldEdges,
            bool averageEdges, double tolerance) : base(symmetrySelection)
        {
            weld = weldEdges;
            average = averageEdges;
            Tolerance = tolerance;
            EnableDisplay(true);
            Compute();
        }

        protected override void Compute()
        {
            // Uses the symmetric mesh whenever the selection is symmetric, as the curve variant
            // does.
            var result = ClayOperations.MatchToObject(
                selection.IsSymmetric
                    ? selection.SourceObject.GetClay()
                    : selection.SourceObject.PrimitiveClay, selection.PrimaryIndices, selection.SecondaryIndices,
                weld, average, Tolerance,
                selection.OtherObject?.PrimitiveClay);
            // Stays null without symmetry, so SetGeometry receives null rather than an empty
            // array.
            List<SymmetryInfoV2> symmetries = null;
            if (selection.IsSymmetric)
            {
                symmetries = new List<SymmetryInfoV2>();
                symmetries.Add(selection.SourceObject.GetSymmetryInfo());
            }
            SetGeometry(result, symmetries?.ToArray());
        }
    }
}
