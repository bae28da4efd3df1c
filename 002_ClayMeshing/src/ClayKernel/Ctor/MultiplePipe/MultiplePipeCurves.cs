using System;
using System.Collections.Generic;
using System.Linq;
using Rhino;
using Rhino.Geometry;
using Utils;

namespace ClayKernel.Ctor.MultiplePipe
{
    /// <summary>
    /// Settings for one pipe along a curve; Default fills them from the curve length.
    /// </summary>
    public class MultiplePipeCurves
    {
        public Curve InCurve;
        public double RadiusStart;
        public double RadiusEnd;
        public double RotationStart;
        public double RotationEnd;
        public double DistStart;
        public double DistEnd;
        public int Divisions;

        public int[] StartVertices;
        public int[] EndVertices;

        // StartVerticesGuide as guide to flip the order of the profil
        // example: StartProfile.Triangular.Flip = 0, 3, 2, 1
        public int[] EndVerticesGuide = { 0, 1, 2, 3 };
        public int[] StartVerticesGuide = { 0, 1, 2, 3 };

        public Type CurveType;

        public List<List<int>> Faces;

        private const double SegmentLength = 3;
        private const int MinimumDivisions = 4;

        public List<Plane> Planes;

        public MultiplePipeCurves()
        {
        }

        /// <summary>
        /// Creates a pipe with default parameters
        /// </summary>
        public static MultiplePipeCurves Default(Curve curve)
        {
            double length = curve.GetLength();
            var pipe = new MultiplePipeCurves
            {
                InCurve = curve,
                RadiusEnd = 2,
                RadiusStart = 2,
                RotationEnd = 0,
                RotationStart = 0,
                Divisions = Math.Max(MinimumDivisions, (int) (length / SegmentLength))
            };

            double Half = length / 2;
            // Keeps the start offset inside the curve: with radius 2 and length 3 (half 1.5 < 2)
            // it is 0.15, otherwise 1.9.
            pipe.DistStart = Half < pipe.RadiusStart ? length * 0.05 : pipe.RadiusStart * 0.95;
            // Same rule for the end offset, using the end radius.
            pipe.DistEnd = Half < pipe.RadiusEnd ? length * 0.05 : pipe.RadiusEnd * 0.95;
            return pipe;
        }

        /// <summary>
        /// How the pipe ends are treated; the diagrams sketch each case.
        /// </summary>
        public enum Type
        {
            //     ├─
            StartFree,

            //     ─┤
            EndFree,

            //     ├┤
            BothFree,

            //      tt
            BothIntersected,

            // Other names the plug-in gives these values: the first word names the start, the
            // second the end, a tangent end meets other curves and a point end is free.
            PointTangent = StartFree,
            TangentPoint = EndFree,
            TangentTangent = BothIntersected
        }
    }
}
