/*
 * Holds starting values for the shape-building commands: each settings class bundles sizes,
 * segment counts and flags, and a static factory fills in its defaults. Every constructor except
 * WorldPlaneSettings reads the construction plane of the active viewport in the active document,
 * so those need an open document with an active view when built. WorldPlaneSettings always uses
 * the world XY plane. Several factories rely on the constructor for values they don't set, so
 * changing a constructor changes those defaults too.
 */
namespace ClayMeshing
{
    using Rhino.Geometry;
    using Rhino.Collections;



    internal class FrameSettings
    {
        internal int SegmentCountU;
        internal int SegmentCountV;
        internal int SegmentCountW;

        internal double X { get { return x; } set { x = value; } }
        internal double Y { get { return y; } set { y = value; } }
        internal Rhino.Geometry.Plane ConstructionPlane;
        internal double Thickness;
        private double x;
        private double y;
        /// <summary>
        /// Captures the viewport's plane at creation, and Plane is a value type, so later view
        /// changes do not update it.
        /// </summary>
        internal FrameSettings()
        {
            ConstructionPlane = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
        }

        internal static FrameSettings CreateDefault()
        {
            // The default frame is 6 by 6 with thickness 6 and two segments in each of U, V and W.
            return new FrameSettings() { X = 6.0, Y = 6.0, Thickness = 6.0, SegmentCountU = 2, SegmentCountV = 2, SegmentCountW = 2, };
        }
    }
    internal class LoftSettings
    {
        internal int SelectedIndex;
        internal bool IsFlipped;
        internal int LoftSegmentsU;
        internal int LoftSegmentsV;
        internal double LoftHeight;
        internal Rhino.Geometry.Plane ConstructionPlane;
        internal double LoftWidth;
        internal LoftSettings()
        {
            ConstructionPlane = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
        }

        internal static LoftSettings CreateDefault()
        {
            // SelectedIndex starts at -1, which lies outside every valid list index, and the loft
            // starts unflipped.
            return new LoftSettings() { LoftWidth = 4.0, LoftHeight = 8.0, LoftSegmentsU = 8, LoftSegmentsV = 4, SelectedIndex = -1, IsFlipped = false, };
        }
    }
    internal class BlendSettings
    {
        internal Rhino.Geometry.Plane ConstructionPlane;
        internal double StartRadius;
        internal double EndRadius;
        internal double Thickness;
        internal int BlendSegmentsU;
        internal int BlendSegmentsV;
        internal bool IsSmooth;
        /// <summary>
        /// Unlike most classes here, the constructor sets every default itself, so CreateDefault
        /// returns exactly these values.
        /// </summary>
        internal BlendSettings()
        {
            ConstructionPlane = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
            StartRadius = 4.0;
            EndRadius = 6.0;
            Thickness = 4.0;
            BlendSegmentsU = 2;
            BlendSegmentsV = 8;
            IsSmooth = true;
        }

        internal static BlendSettings CreateDefault()
        {
            return new BlendSettings();
        }

        internal static BlendSettings CreateAlternate()
        {
            // Keeps the constructor's radii 4 and 6 and thickness 4, changing only the segments to
            // 12 by 8 and turning smoothing off.
            return new BlendSettings() { BlendSegmentsU = 12, BlendSegmentsV = 8, IsSmooth = false, };
        }
    }
    internal class TransitionSettings
    {
        internal Rhino.Geometry.Plane ConstructionPlane;
        internal double TransitionWidth;
        internal int TransitionSegmentsU;
        internal int TransitionSegmentsV;
        internal bool IsCapped;
        internal bool IsTwisted;
        internal bool IsAligned;
        internal bool IsReversed;
        /// <summary>
        /// These constructor values are the base for both factories: width 1.0 with 4 by 4
        /// segments, capped, untwisted, unaligned and not reversed.
        /// </summary>
        internal TransitionSettings()
        {
            ConstructionPlane = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
            TransitionWidth = 1.0;
            TransitionSegmentsU = 4;
            TransitionSegmentsV = 4;
            IsCapped = true;
            IsTwisted = false;
            IsAligned = false;
            IsReversed = false;
        }

        internal static TransitionSettings CreateDefault()
        {
            // Overrides the width to 4.0 and the segments to 2 by 8; the flags stay as the
            // constructor set them, so the result is capped.
            return new TransitionSettings() { TransitionWidth = 4.0, TransitionSegmentsU = 2, TransitionSegmentsV = 8, };
        }

        internal static TransitionSettings CreateAlternate()
        {
            // Keeps the constructor's width 1.0 but uses 12 by 8 segments and no cap.
            return new TransitionSettings() { TransitionSegmentsU = 12, TransitionSegmentsV = 8, IsCapped = false, };
        }
    }
    internal class TrimSettings
    {
        internal int StartTrimIndex;
        internal int EndTrimIndex;
        internal bool IsTrimmedStart;
        internal bool IsTrimmedEnd;
        internal int TrimSegmentsU;
        internal int TrimSegmentsV;
        internal double TrimHeight;
        internal Rhino.Geometry.Plane ConstructionPlane;
        internal double TrimWidth;
        internal double TrimDepth;
        internal TrimSettings()
        {
            ConstructionPlane = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
        }

        internal static TrimSettings CreateDefault()
        {
            // Both trim indices start at -1 with their trim flags off, so neither end starts out
            // trimmed.
            return new TrimSettings() { TrimWidth = 4.0, TrimDepth = 2.0, TrimHeight = 6.0, TrimSegmentsU = 8, TrimSegmentsV = 4, EndTrimIndex = -1, IsTrimmedEnd = false, StartTrimIndex = -1, IsTrimmedStart = false, };
        }
    }
    internal class ExtrusionSettings
    {
        internal Rhino.Geometry.Plane ConstructionPlane;
        internal double ExtrusionWidth;
        internal double ExtrusionHeight;
        internal int ExtrusionStepsU;
        internal int ExtrusionStepsV;
        internal int ExtrusionEndIndex;
        internal int ExtrusionStartIndex;
        internal bool IsSectionClosed;
        internal bool IsProfileClosed;
        internal ExtrusionSettings()
        {
            ConstructionPlane = Rhino.RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
        }

        internal static ExtrusionSettings CreateDefault()
        {
            // Start and end indices start at -1, and both the profile and the section start open.
            return new ExtrusionSettings() { ExtrusionWidth = 4.0, ExtrusionHeight = 8.0, ExtrusionStepsU = 8, ExtrusionStepsV = 2, ExtrusionEndIndex = -1, ExtrusionStartIndex = -1, IsProfileClosed = false, IsSectionClosed = false, };
        }
    }
    internal class WorldPlaneSettings
    {
        internal Rhino.Geometry.Plane ConstructionPlane;
        internal double Width;
        internal double Depth;
        internal int GridCountU;
        internal int GridCountV;
        internal WorldPlaneSettings()
        {
            // Uses the world XY plane instead of the active viewport, so building it does not need
            // an open view.
            ConstructionPlane = Rhino.Geometry.Plane.WorldXY;
        }

        internal static WorldPlaneSettings CreateDefault()
        {
            // The default is 10 wide and 10 deep, split into a 2 by 2 grid.
            return new WorldPlaneSettings() { Width = 10.0, Depth = 10.0, GridCountU = 2, GridCountV = 2 };
        }
    }
}
