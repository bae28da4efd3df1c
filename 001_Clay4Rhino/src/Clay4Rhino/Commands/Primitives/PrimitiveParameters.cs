using ClayMeshing;
using Rhino.Geometry;

namespace Clay4Rhino.Commands.Primitives
{
    // The settings of the primitive commands. Each is a reference type: the command keeps it across
    // runs and its view model edits the same instance. Defaults are the kernel's, on the active
    // view's construction plane. Caps are -1 for none, 0 for an n-gon and 1 for polygons.

    internal class BoxParameters
    {
        internal Plane Plane;
        internal double X, Y, Z;
        internal int DivX, DivY, DivZ;

        internal static BoxParameters FromRhinoDefaults()
        {
            var s = FrameSettings.CreateDefault();
            return new BoxParameters { Plane = s.ConstructionPlane, X = s.X, Y = s.Y, Z = s.Thickness, DivX = s.SegmentCountU, DivY = s.SegmentCountV, DivZ = s.SegmentCountW };
        }
    }

    internal class PlaneParameters
    {
        internal Plane Plane;
        internal double X, Y;
        internal int DivX, DivY;

        internal static PlaneParameters DefaultSettings()
        {
            var s = WorldPlaneSettings.CreateDefault();
            return new PlaneParameters { Plane = new FrameSettings().ConstructionPlane, X = s.Width, Y = s.Depth, DivX = s.GridCountU, DivY = s.GridCountV };
        }
    }

    /// <summary>A quad sphere is a subdivided box pushed onto the sphere; a polygonal one has poles.</summary>
    internal class SphereParameters
    {
        internal Plane Plane;
        internal double Radius;
        internal int DivX, DivY;
        internal bool IsQuad;

        internal static SphereParameters DefaultQuad() => From(TransitionSettings.CreateDefault());

        internal static SphereParameters DefaultPolygonal() => From(TransitionSettings.CreateAlternate());

        private static SphereParameters From(TransitionSettings s) =>
            new SphereParameters { Plane = s.ConstructionPlane, Radius = s.TransitionWidth, DivX = s.TransitionSegmentsU, DivY = s.TransitionSegmentsV, IsQuad = s.IsCapped };
    }

    /// <summary>A unit sphere scaled by X, Y and Z along the plane's axes.</summary>
    internal class EllipsoidParameters
    {
        internal Plane Plane;
        internal double X, Y, Z;
        internal int DivX, DivY;
        internal bool IsQuad;

        internal static EllipsoidParameters CreateDefaultQuad() => From(BlendSettings.CreateDefault());

        internal static EllipsoidParameters CreateDefaultPolygonal() => From(BlendSettings.CreateAlternate());

        private static EllipsoidParameters From(BlendSettings s) =>
            new EllipsoidParameters { Plane = s.ConstructionPlane, X = s.StartRadius, Y = s.EndRadius, Z = s.Thickness, DivX = s.BlendSegmentsU, DivY = s.BlendSegmentsV, IsQuad = s.IsSmooth };
    }

    /// <summary>Radius from the centre to the tube's inner side, Thick the tube's radius.</summary>
    internal class TorusParameters
    {
        internal Plane Plane;
        internal double Radius, Thick;
        internal int DivX, DivY;

        internal static TorusParameters DefaultSettings()
        {
            var s = ProfileDefaults.Create();
            return new TorusParameters { Plane = s.ConstructionPlane, Radius = s.Radius, Thick = s.Scale, DivX = s.SideCount, DivY = s.StepCount };
        }
    }

    internal class CylinderParameters
    {
        internal Plane Plane;
        internal double Radius, Height;
        internal int SegmentsX, SegmentsY;
        internal int CapTop, CapBottom;

        internal static CylinderParameters FromRhinoDefaults()
        {
            var s = ExtrusionSettings.CreateDefault();
            return new CylinderParameters { Plane = s.ConstructionPlane, Radius = s.ExtrusionWidth, Height = s.ExtrusionHeight, SegmentsX = s.ExtrusionStepsU, SegmentsY = s.ExtrusionStepsV, CapTop = s.ExtrusionEndIndex, CapBottom = s.ExtrusionStartIndex };
        }
    }

    internal class ConeParameters
    {
        internal Plane Plane;
        internal double Radius, Height;
        internal int DivX, DivY;
        /// <summary>The cap of the base; the apex closes the top.</summary>
        internal int Cap;

        internal static ConeParameters ReadParameters()
        {
            var s = LoftSettings.CreateDefault();
            return new ConeParameters { Plane = s.ConstructionPlane, Radius = s.LoftWidth, Height = s.LoftHeight, DivX = s.LoftSegmentsU, DivY = s.LoftSegmentsV, Cap = s.SelectedIndex };
        }
    }

    internal class TruncatedConeParameters
    {
        internal Plane Plane;
        internal double RadBot, RadTop, H;
        internal int DivX, DivY;
        internal int CapTopId, CapBotId;

        internal static TruncatedConeParameters LoadCurrentConfiguration()
        {
            var s = TrimSettings.CreateDefault();
            return new TruncatedConeParameters { Plane = s.ConstructionPlane, RadBot = s.TrimWidth, RadTop = s.TrimDepth, H = s.TrimHeight, DivX = s.TrimSegmentsU, DivY = s.TrimSegmentsV, CapTopId = s.EndTrimIndex, CapBotId = s.StartTrimIndex };
        }
    }
}
