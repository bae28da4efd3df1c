/*
 * Fits a plane through the vertex locations of a Clay selection and accepts it only when the fit
 * deviation is within tolerance. Other selection modes are first resolved to vertex indices, then
 * a small collector gathers each location for Rhino's plane fit.
 */
using Rhino.Geometry;
using System.Collections.Generic;
using ClayKernel.Geometry;
using System;

namespace ClayMeshing
{
    internal static class PlaneFitting
    {
        internal static bool TryFitPlane(Clay clay, List<int> indices, ClayKernel.SelectionMode mode, double tolerance, out Plane plane)
        {
            PlaneFitting.PointCollector collector = new PlaneFitting.PointCollector();
            collector.SourceClay = clay;
            plane = Plane.Unset;
            double deviation;
            // Vertex indices are used as given; any other mode is resolved first, and a resolve
            // error fails the method with plane still Unset.
            if (mode != ClayKernel.SelectionMode.Vertex)
            {
                SelectionState selection = BitArrayHelpers.ResolveSelection(collector.SourceClay, mode, indices);
                if (selection.HasError)
                {
                    return false;
                }

                indices = selection.Indices;
            }

            collector.Points = new List<Point3d>();
            indices.ForEach(new System.Action<int>(collector.AddVertexLocation));
            // When the deviation exceeds tolerance, plane still holds the fitted plane, but the
            // method returns false.
            return Plane.FitPlaneToPoints(collector.Points, out plane, out deviation) == PlaneFitResult.Success && deviation <= tolerance;
        }

        private sealed class PointCollector
        {
            public List<Point3d> Points;
            public Clay SourceClay;
            internal void AddVertexLocation(int vertexIndex)
            {
                Points.Add((Point3d)SourceClay.Vertices[vertexIndex].Location);
            }
        }
    }
}
