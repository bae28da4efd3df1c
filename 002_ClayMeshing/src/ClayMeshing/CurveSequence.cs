/*
 * Wraps at least two edge curves with a parallel list of parameters, one per curve and each
 * starting at zero. It also holds first and last indices that start at -1 and a closed flag that
 * starts false. The constructor finds the largest control-point count among the curves' NURBS
 * forms; that count becomes MaxPointCount unless every curve is a polyline, in which case it is 1.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rh = Rhino.Geometry;

namespace ClayMeshing
{
    internal class CurveSequence
    {
        internal int FirstIndex;
        internal int LastIndex;
        internal bool IsClosed;
        internal List<Rh.Curve> Curves;
        internal List<double> Parameters;
        internal int MaxPointCount;
        internal int DefaultSampleCount;

        internal CurveSequence(List<Rh.Curve> brepEdges)
        {
            if (brepEdges == null || brepEdges.Count < 2)
                throw new ArgumentException("BrepEdges is invalid");

            // Fill a list
            this.SetCurves(brepEdges);

            // Initial handles
            this.FirstIndex = this.LastIndex = -1;
            this.IsClosed = false;

            // Calculate
            int count = 1;
            bool isPolyLine = true;

            foreach (var curveX in this.Curves)
            {
                Rh.Curve curve = curveX;
                // Example: curves with 4 and 7 control points give a count of 7, but if both are
                // polylines MaxPointCount is still 1.
                if (curve.ToNurbsCurve().Points.Count > count)
                {
                    count = curve.ToNurbsCurve().Points.Count;
                }

                // Once one curve fails IsPolyline the flag stays false and the check is skipped
                // for the remaining curves.
                if (isPolyLine) isPolyLine = curve.IsPolyline();
            }

            this.DefaultSampleCount = 6;

            this.MaxPointCount = isPolyLine ? 1 : count;
        }

        internal void SetCurves(List<Rh.Curve> brepEdges)
        {
            this.Curves = new List<Rh.Curve>(brepEdges);
            this.Parameters = new List<double>(brepEdges.Count);

            for (int i = 0; i < brepEdges.Count; i++) this.Parameters.Add(0.0);
        }
    }
}
