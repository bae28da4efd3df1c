/*
 * Holds the settings for building geometry between two curves. The constructor picks a working
 * plane from three curve end points and sizes PointCount from whichever curve has more NURBS
 * control points. SetCurves runs first in the constructor and can be called later to swap the
 * curves and refit the plane. It leaves PointCount and the other settings unchanged.
 */
namespace ClayKernel.Parameters

{
    using Rhino;

    using Rhino.Geometry;

    using System;

    using System.Collections.Generic;

    using System.Linq;





    public class CreateBy2CurvesParameters

    {

        internal Plane Plane;

        internal Curve FirstCurve;

        internal Curve SecondCurve;

        internal int SegmentCount;

        internal int PointCount;

        internal double StartParameter;

        internal int StartIndex;

        internal bool ReverseOrder;

        internal int EndIndex;

        internal bool TrimAtEnds;

        internal bool IsSymmetric;

        internal bool IsFlipped;

        internal bool UseCurveDirection;



        internal CreateBy2CurvesParameters(Curve curve0, Curve curve1)

        {

            this.SetCurves(curve0, curve1);



            this.SegmentCount = 4;

            // Ties go to curve1. A closed curve counts one control point fewer. For example, a
            // closed curve0 with 9 points against a curve1 with 6 gives 8.
            if (curve0.ToNurbsCurve().Points.Count > curve1.ToNurbsCurve().Points.Count)

                this.PointCount = curve0.IsClosed ? curve0.ToNurbsCurve().Points.Count - 1 : curve0.ToNurbsCurve().Points.Count;

            else

                this.PointCount = curve1.IsClosed ? curve1.ToNurbsCurve().Points.Count - 1 : curve1.ToNurbsCurve().Points.Count;

            this.StartParameter = 0.0;

            this.StartIndex = -1;

            this.EndIndex = -1;

            this.IsSymmetric = false;

            this.IsFlipped = false;

        }



        internal void SetCurves(Curve curve0, Curve curve1)

        {

            // The plane passes through curve1's start and both ends of curve0.
            var polyline = new Polyline(new List<Point3d>(3) { curve1.PointAtStart, curve0.PointAtStart, curve0.PointAtEnd }).ToNurbsCurve();

            // If those points are coincident or collinear, TryGetPlane fails and the active
            // viewport's construction plane is used. That fallback needs an open document with an
            // active view.
            this.Plane = polyline.TryGetPlane(out var fittedPlane) ? fittedPlane : RhinoDoc.ActiveDoc.Views.ActiveView.ActiveViewport.ConstructionPlane();

            this.FirstCurve = curve0;

            this.SecondCurve = curve1;

        }

    }

}
