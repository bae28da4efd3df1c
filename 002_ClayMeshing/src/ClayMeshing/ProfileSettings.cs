/*
 * Holds setting objects used when building profiles. ProfileDefaults snapshots the active
 * viewport's construction plane and fills in starting scale, radius and counts. CurveProfile keeps
 * its own copy of an input curve with its plane, a point count and index and selection state.
 * OffsetSettings pairs a distance with a division count, and the small enums and ParameterNames
 * supply choices and string keys. The types share no state, and all fields are internal and set
 * directly by callers.
 */
using System;
using Rhino;
using Rhino.Geometry;

namespace ClayMeshing
{
	internal class ProfileDefaults
	{
		internal int SideCount;

		internal int StepCount;

		internal Plane ConstructionPlane;

		internal double Radius;

		internal double Scale;

		/// <summary>
		/// Reads the construction plane of the active document's active view when the object is
		/// made, so the document and view must already exist; Plane is a struct, so later viewport
		/// changes do not reach this copy.
		/// </summary>
		internal ProfileDefaults()
		{
			this.ConstructionPlane = RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();
			this.Scale = 1.5;
			this.Radius = 4;
			this.SideCount = 8;
			this.StepCount = 4;
		}

		internal static ProfileDefaults Create()
		{
			return new ProfileDefaults();
		}
	}

	internal class CurveProfile
	{
		internal int Step = 1;

		internal double Margin;

		internal int StartIndex;

		internal int LastIndex;

		internal int SelectedIndex;

		internal bool IsFlipped;

		internal bool IsSelected;

		internal Plane ProfilePlane;

		internal bool IsDirty;

		internal Vector3d PlaneNormal;

		internal int PointCount;

		internal Curve ProfileCurve;

		internal CurveProfile(Curve curve, Plane plane)
		{
			// A null curve returns at once, leaving ProfileCurve null, Step at 1 and every other
			// field at its default.
			if (curve == null)
			{
				return;
			}
			// Works on a duplicate, so later edits to the caller's curve do not change this
			// profile.
			this.ProfileCurve = curve.DuplicateCurve();
			this.Margin = 5;
			// Polylines get a PointCount of 1 rather than a control-point count.
			if (this.ProfileCurve.IsPolyline())
			{
				this.PointCount = 1;
			}
			else
			{
				// Other curves count their NURBS control points, less one when closed: nine
				// control points give 8 for a closed curve and 9 for an open one.
				this.PointCount = (this.ProfileCurve.IsClosed ? this.ProfileCurve.ToNurbsCurve().Points.Count - 1 : this.ProfileCurve.ToNurbsCurve().Points.Count);
			}
			this.StartIndex = 1;
			// The chained assignment sets both LastIndex and SelectedIndex to -1.
			this.LastIndex = (this.SelectedIndex = -1);
			this.IsFlipped = (this.IsDirty = false);
			this.IsSelected = false;
			this.ProfilePlane = plane;
			// The normal is copied now, so reassigning ProfilePlane later leaves PlaneNormal
			// unchanged.
			this.PlaneNormal = plane.Normal;
		}
	}

	internal class OffsetSettings
	{
		internal const int DefaultDivisions = 1;

		internal const double DefaultDistance = 0;

		private double distance;

		private int divisions;

		internal double Distance
		{
			get
			{
				return this.distance;
			}
			set
			{
				this.distance = value;
			}
		}

		internal int Divisions
		{
			get
			{
				return this.divisions;
			}
			set
			{
				this.divisions = value;
			}
		}

		/// <summary>
		/// Starts at zero distance and one division, matching DefaultDistance and DefaultDivisions;
		/// the setters store any value, including zero or negative ones, as given.
		/// </summary>
		internal OffsetSettings()
		{
			this.Distance = 0;
			this.Divisions = 1;
		}
	}

	internal enum Alignment
	{
		Start,
		Middle,
		End
	}

	internal enum Anchor
	{
		Minimum,
		Center,
		Maximum
	}

	internal enum Side
	{
		Inner,
		Outer
	}

	internal enum Toggle
	{
		Off,
		On,
		/// <summary>
		/// Vertices is an alias of On, so both are 1.
		/// </summary>
		Vertices = On
	}

	/// <summary>
	/// Each constant's text equals its own name, and each base key has a matching key with a
	/// Counter suffix.
	/// </summary>
	internal static class ParameterNames
	{
		internal const string SealWidth = "SealWidth";

		internal const string SealDepth = "SealDepth";

		internal const string CornerWidth = "CornerWidth";

		internal const string CornerDepth = "CornerDepth";

		internal const string OtherCornerWidth = "OtherCornerWidth";

		internal const string OtherCornerDepth = "OtherCornerDepth";

		internal const string TopWidth = "TopWidth";

		internal const string TopThickness = "TopThickness";

		internal const string ShoulderWidth = "ShoulderWidth";

		internal const string ShoulderThickness = "ShoulderThickness";

		internal const string OtherShoulderThickness = "OtherShoulderThickness";

		internal const string MiddleWidth = "MiddleWidth";

		internal const string MiddleThickness = "MiddleThickness";

		internal const string OtherSideThickness = "OtherSideThickness";

		internal const string BottomThickness = "BottomThickness";

		internal const string BottomWidth = "BottomWidth";

		internal const string SealWidthCounter = "SealWidthCounter";

		internal const string SealDepthCounter = "SealDepthCounter";

		internal const string CornerWidthCounter = "CornerWidthCounter";

		internal const string CornerDepthCounter = "CornerDepthCounter";

		internal const string OtherCornerWidthCounter = "OtherCornerWidthCounter";

		internal const string OtherCornerDepthCounter = "OtherCornerDepthCounter";

		internal const string TopWidthCounter = "TopWidthCounter";

		internal const string TopThicknessCounter = "TopThicknessCounter";

		internal const string OtherShoulderThicknessCounter = "OtherShoulderThicknessCounter";

		internal const string ShoulderWidthCounter = "ShoulderWidthCounter";

		internal const string ShoulderThicknessCounter = "ShoulderThicknessCounter";

		internal const string MiddleWidthCounter = "MiddleWidthCounter";

		internal const string MiddleThicknessCounter = "MiddleThicknessCounter";

		internal const string OtherSideThicknessCounter = "OtherSideThicknessCounter";

		internal const string BottomWidthCounter = "BottomWidthCounter";

		internal const string BottomThicknessCounter = "BottomThicknessCounter";
	}
}
