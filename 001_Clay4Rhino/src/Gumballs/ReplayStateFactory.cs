using Clay4Rhino.Commands.Primitives;
using ClayMeshing;

namespace Gumballs
{
    /// <summary>
    /// Builds the clay of a command from its settings, as the command's preview and its history
    /// replay both need: each settings object is turned into the kernel's and the kernel's result
    /// handed back.
    /// </summary>
    internal static class ReplayStateFactory
    {
        internal static ComputeResult Compute(BoxParameters p) =>
            ToComputeResult(ClayFactory.CreateBoxGeometry(new FrameSettings
            {
                ConstructionPlane = p.Plane, X = p.X, Y = p.Y, Thickness = p.Z,
                SegmentCountU = p.DivX, SegmentCountV = p.DivY, SegmentCountW = p.DivZ
            }));

        internal static ComputeResult Compute(PlaneParameters p) =>
            ToComputeResult(ClayFactory.CreateGridGeometry(new WorldPlaneSettings
            {
                ConstructionPlane = p.Plane, Width = p.X, Depth = p.Y, GridCountU = p.DivX, GridCountV = p.DivY
            }));

        internal static ComputeResult Compute(SphereParameters p) =>
            ToComputeResult(ClayFactory.CreateMesh(new TransitionSettings
            {
                ConstructionPlane = p.Plane, TransitionWidth = p.Radius,
                TransitionSegmentsU = p.DivX, TransitionSegmentsV = p.DivY, IsCapped = p.IsQuad
            }));

        internal static ComputeResult Compute(EllipsoidParameters p) =>
            ToComputeResult(ClayFactory.BuildScaledDisc(new BlendSettings
            {
                ConstructionPlane = p.Plane, StartRadius = p.X, EndRadius = p.Y, Thickness = p.Z,
                BlendSegmentsU = p.DivX, BlendSegmentsV = p.DivY, IsSmooth = p.IsQuad
            }));

        internal static ComputeResult Compute(TorusParameters p) =>
            ToComputeResult(ClayFactory.CreateGridSurface(new ProfileDefaults
            {
                ConstructionPlane = p.Plane, Radius = p.Radius, Scale = p.Thick, SideCount = p.DivX, StepCount = p.DivY
            }));

        /// <summary>A cap index above -1 closes that end.</summary>
        internal static ComputeResult Compute(CylinderParameters p) =>
            ToComputeResult(ClayFactory.BuildDisc(new ExtrusionSettings
            {
                ConstructionPlane = p.Plane, ExtrusionWidth = p.Radius, ExtrusionHeight = p.Height,
                ExtrusionStepsU = p.SegmentsX, ExtrusionStepsV = p.SegmentsY,
                ExtrusionEndIndex = p.CapTop, ExtrusionStartIndex = p.CapBottom,
                IsSectionClosed = p.CapTop > -1, IsProfileClosed = p.CapBottom > -1
            }));

        internal static ComputeResult Compute(ConeParameters p) =>
            ToComputeResult(ClayFactory.CreateCircularClay(new LoftSettings
            {
                ConstructionPlane = p.Plane, LoftWidth = p.Radius, LoftHeight = p.Height,
                LoftSegmentsU = p.DivX, LoftSegmentsV = p.DivY, SelectedIndex = p.Cap, IsFlipped = p.Cap > -1
            }));

        internal static ComputeResult Compute(TruncatedConeParameters p) =>
            ToComputeResult(ClayFactory.CreatePolarClay(new TrimSettings
            {
                ConstructionPlane = p.Plane, TrimWidth = p.RadBot, TrimDepth = p.RadTop, TrimHeight = p.H,
                TrimSegmentsU = p.DivX, TrimSegmentsV = p.DivY,
                EndTrimIndex = p.CapTopId, StartTrimIndex = p.CapBotId, IsTrimmedEnd = p.CapTopId > -1, IsTrimmedStart = p.CapBotId > -1
            }));

        /// <summary>The kernel's clays, or its message when it built none.</summary>
        private static ComputeResult ToComputeResult(ClayResult result) =>
            new ComputeResult { Mesh = result.Clays3, ErrorMessage = result.ErrorMessage2 };
    }
}
