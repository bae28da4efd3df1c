using System.Collections.Generic;
using Clay4Rhino.Commands.Creation;
using Clay4Rhino.Commands.Primitives;
using ClayKernel.Parameters;
using ClayMeshing;
using Rhino.Geometry;

namespace Gumballs
{
    /// <summary>
    /// Builds the clay of a command from its settings, as the command's preview and its history
    /// replay both need: each settings object is turned into the kernel's, and the kernel's result,
    /// its clays or its message when it built none, handed back.
    /// </summary>
    internal static class ReplayStateFactory
    {
        /// <summary>
        /// Preview and history replay both build through these methods, so any change to a mapping
        /// changes both alike. The box's Z goes in as the kernel's Thickness, and DivX, DivY and
        /// DivZ give the U, V and W segment counts.
        /// </summary>
        internal static ClayResult Compute(BoxParameters p) =>
            ClayFactory.CreateBoxGeometry(new FrameSettings
            {
                ConstructionPlane = p.Plane, X = p.X, Y = p.Y, Thickness = p.Z,
                SegmentCountU = p.DivX, SegmentCountV = p.DivY, SegmentCountW = p.DivZ
            });

        internal static ClayResult Compute(PlaneParameters p) =>
            ClayFactory.CreateGridGeometry(new WorldPlaneSettings
            {
                ConstructionPlane = p.Plane, Width = p.X, Depth = p.Y, GridCountU = p.DivX, GridCountV = p.DivY
            });

        /// <summary>
        /// The sphere's radius is passed as TransitionWidth and its quad flag as IsCapped.
        /// </summary>
        internal static ClayResult Compute(SphereParameters p) =>
            ClayFactory.CreateMesh(new TransitionSettings
            {
                ConstructionPlane = p.Plane, TransitionWidth = p.Radius,
                TransitionSegmentsU = p.DivX, TransitionSegmentsV = p.DivY, IsCapped = p.IsQuad
            });

        internal static ClayResult Compute(EllipsoidParameters p) =>
            ClayFactory.BuildScaledDisc(new BlendSettings
            {
                ConstructionPlane = p.Plane, StartRadius = p.X, EndRadius = p.Y, Thickness = p.Z,
                BlendSegmentsU = p.DivX, BlendSegmentsV = p.DivY, IsSmooth = p.IsQuad
            });

        internal static ClayResult Compute(TorusParameters p) =>
            ClayFactory.CreateGridSurface(new ProfileDefaults
            {
                ConstructionPlane = p.Plane, Radius = p.Radius, Scale = p.Thick, SideCount = p.DivX, StepCount = p.DivY
            });

        /// <summary>A cap index above -1 closes that end.</summary>
        internal static ClayResult Compute(CylinderParameters p) =>
            ClayFactory.BuildDisc(new ExtrusionSettings
            {
                ConstructionPlane = p.Plane, ExtrusionWidth = p.Radius, ExtrusionHeight = p.Height,
                ExtrusionStepsU = p.SegmentsX, ExtrusionStepsV = p.SegmentsY,
                ExtrusionEndIndex = p.CapTop, ExtrusionStartIndex = p.CapBottom,
                IsSectionClosed = p.CapTop > -1, IsProfileClosed = p.CapBottom > -1
            });

        /// <summary>
        /// The cone has one cap index. Any value above -1 sets IsFlipped, and -1 leaves it false.
        /// </summary>
        internal static ClayResult Compute(ConeParameters p) =>
            ClayFactory.CreateCircularClay(new LoftSettings
            {
                ConstructionPlane = p.Plane, LoftWidth = p.Radius, LoftHeight = p.Height,
                LoftSegmentsU = p.DivX, LoftSegmentsV = p.DivY, SelectedIndex = p.Cap, IsFlipped = p.Cap > -1
            });

        /// <summary>
        /// These settings are already the kernel's own types, so they pass through unconverted.
        /// </summary>
        internal static ClayResult Compute(RevolveParameters p) => ClayFactory.RevolveProfile(p);

        internal static ClayResult Compute(CurveSequence p) => ClayFactory.BuildLoftedSolid(p);

        /// <summary>A cap index above -1 closes that end of the extruded profile.</summary>
        internal static ClayResult Compute(CurveProfile p)
        {
            // Both flags are written onto the caller's object before the kernel reads them, so any
            // values set earlier are overwritten. -1 in LastIndex or SelectedIndex leaves its flag
            // false.
            p.IsFlipped = p.LastIndex > -1;
            p.IsDirty = p.SelectedIndex > -1;
            return ClayFactory.CreateCurveClay(p);
        }

        internal static ClayResult Compute(CreateBy2CurvesParameters p) => ClayFactory.CreateClayFromCurves(p);

        internal static ClayResult Compute(DivisionSettings p) => ClayFactory.BuildRoundedSquareMesh(p);

        /// <summary>The ring's top, middle and bottom sections, with their planes, in that order.</summary>
        internal static void GetProfiles(DivisionSettings p, out List<Curve> curves, out List<Plane> planes) =>
            ClayFactory.BuildProfileCurves(p, out curves, out planes);

        /// <summary>
        /// This returns an IntervalResult, not a ClayResult like the other builds.
        /// </summary>
        internal static IntervalResult Compute(ClayProfile p) => ClayFactory.BuildClayResult(p);

        /// <summary>The signet ring's seal sections, with their planes.</summary>
        internal static void GetProfiles(ClayProfile p, out List<Curve> curves, out List<Plane> planes) =>
            ClayFactory.BuildSealProfile(p, out curves, out planes);

        internal static ClayResult Compute(RailCurveSet p) => ClayFactory.CreateSweepOneRailClay(p);

        internal static ClayResult Compute(DualRailCurveSet p) => ClayFactory.CreateSweepTwoRailClay(p);

        /// <summary>
        /// The sweep is turned into a rail set, so it goes through the same two-rail build as
        /// DualRailCurveSet.
        /// </summary>
        internal static ClayResult Compute(DoubleRailSweep p) => ClayFactory.CreateSweepTwoRailClay(p.ToRailSet());

        /// <summary>The bezel's clay with its seven handle planes.</summary>
        internal static PlaneCollection Compute(PipeFrameBuilder p) => ClayFactory.BuildPanels(p);

        /// <summary>
        /// The bottom radius goes in as TrimWidth and the top radius as TrimDepth. The top cap is
        /// the end index and the bottom cap is the start index.
        /// </summary>
        internal static ClayResult Compute(TruncatedConeParameters p) =>
            ClayFactory.CreatePolarClay(new TrimSettings
            {
                ConstructionPlane = p.Plane, TrimWidth = p.RadBot, TrimDepth = p.RadTop, TrimHeight = p.H,
                TrimSegmentsU = p.DivX, TrimSegmentsV = p.DivY,
                EndTrimIndex = p.CapTopId, StartTrimIndex = p.CapBotId, IsTrimmedEnd = p.CapTopId > -1, IsTrimmedStart = p.CapBotId > -1
            });
    }
}
