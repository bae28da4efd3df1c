/*
 * Builds perpendicular frames along a curve for placing pipe profiles and records which frames sit
 * at kinks. The constructor passes the curve through SimplifyCurve and OrientProfile, then chooses
 * a layout from HasKinks. With no kink it takes 8 even divisions. With a single set it takes 8
 * even divisions and replaces the first frame with one built from the averaged tangents. Otherwise
 * it divides each segment and averages the frames at shared parameters. Every frame is then turned
 * about its own normal so its Y axis follows the reference plane's normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rhino.Geometry;
using Utils;

namespace ClayMeshing
{
    internal class PipeFrameBuilder
    {
        /// <summary>
        ///     Index of start and end profile
        /// </summary>
        internal const int DefaultIndex = 0;

        internal Curve SourceCurve;

        /// <summary>
        ///     Plane in the middle of the curve
        /// </summary>
        internal Plane ReferencePlane;

        /// <summary>
        ///     Perpendicular frames along curve
        /// </summary>
        internal Plane[] Frames;

        /// <summary>
        ///     Index of profiles on curve with kink
        /// </summary>
        internal List<int> KinkIndices;

        internal int SegmentCount;

        internal double SpacingLength;

        /// <summary>
        /// Division counts are 8 for a smooth or single-kink curve, and 4 per curved segment or 2
        /// per linear segment of a kinked curve.
        /// </summary>
        private const int SmoothDivisions = 8;
        private const int SingleKinkDivisions = 8;
        private const int CurvedSegmentDivisions = 4;

        private const int LinearSegmentDivisions = 2;

        internal double RadiusRatio = 0.25;

        internal double HalfRatio = 0.5;

        internal double OffsetRatio = 0.1;

        internal double ShrinkRatio = 0.4;

        internal double QuarterTurnAngle = Math.PI / 4;

        internal double ScaleFactor = 1.2;

        internal double TaperRatio = 0.6;

        internal int Multiplier = 2;

        internal double DefaultRadius = 3;

        internal PipeFrameBuilder(Curve curve, Plane plane = default(Plane))
        {
            this.KinkIndices = new List<int>();

            this.SourceCurve = curve;
            // The initializer value 3 is replaced here by the bounding-box diagonal, so it only
            // remains on instances made through Create.
            this.DefaultRadius = GetDiagonalLength();

            // A supplied plane equal to default(Plane) counts as absent; the curve's own plane is
            // used instead, with only its origin moved to the bounding-box centre.
            if (plane == default(Plane))
            {
                curve.TryGetPlane(out this.ReferencePlane);
                this.ReferencePlane.Origin = curve.GetBoundingBox(false).Center;
            }
            else
            {
                this.ReferencePlane = plane;
            }

            this.Frames = GetProfileFrames(curve);
            this.Frames =
                AlignToPlane(this.Frames, this.ReferencePlane);
        }

        private PipeFrameBuilder()
        {
        }

        /// <summary>
        /// Returns an instance with no curve, so Frames and KinkIndices stay null.
        /// </summary>
        internal static PipeFrameBuilder Create()
        {
            return new PipeFrameBuilder();
        }

        /// <summary>
        ///     Diagonal length of the curve's bounding box
        /// </summary>
        /// <returns></returns>
        private double GetDiagonalLength()
        {
            return this.SourceCurve.GetBoundingBox(false).Diagonal.Length;
        }

        /// <summary>
        /// Turns the start frame so its Y axis follows the reference normal, then reverses the
        /// curve when the reference origin lies on the positive X side of that frame, which sets
        /// the direction in which the frames run.
        /// </summary>
        private void OrientProfile(ref Curve profilecurve)
        {
            Plane[] perpframe = profilecurve.GetPerpendicularFrames(new double[] { profilecurve.Domain.Min, profilecurve.Domain.Mid });

            // The angle is measured in the frame's own plane, so rotating by it about Z swings the
            // Y axis onto the projected reference normal.
            double angle = Vector3d.VectorAngle(perpframe[0].YAxis, this.ReferencePlane.Normal, perpframe[0]);
            if (Math.Abs(angle) > double.Epsilon)
            {
                perpframe[0].Rotate(angle, perpframe[0].ZAxis);
            }

            perpframe[0].ClosestParameter(this.ReferencePlane.Origin, out double u, out double v);
            if (u > 0)
            {
                profilecurve.Reverse();
            }
        }

        /// <summary>
        ///     Return profiles for a curve
        /// </summary>
        /// <returns>New profiles</returns>
        private Plane[] GetProfileFrames(Curve profilecurve)
        {
            profilecurve = CurveTools.SimplifyCurve(profilecurve.ToNurbsCurve());
            this.OrientProfile(ref profilecurve);
            if (!CurveTools.HasKinks(profilecurve.ToNurbsCurve(), out var sets, out var _))
            {
                // This profile is free of any kink
                return this.DivideIntoFrames(profilecurve, SmoothDivisions);
            }

            if (sets.Count == 1)
            {
                this.KinkIndices.Add(0);
                Plane[] frames = this.DivideIntoFrames(profilecurve, SingleKinkDivisions);


                Vector3d tanAverage = profilecurve.TangentAtEnd + profilecurve.TangentAtStart;
                tanAverage.Unitize();

                // The new normal is the unitized sum of the end and start tangents, so it bisects
                // those two directions; for example, (1,0,0) and (0,1,0) give about
                // (0.707,0.707,0).
                frames[DefaultIndex] = new Plane(frames[DefaultIndex].Origin, tanAverage);

                return frames;
            }

            return GetKinkedFrames(profilecurve, sets);
        }

        /// <summary>
        ///     for open profile
        /// </summary>
        /// <returns>Frames with average by curves</returns>
        private Plane[] GetKinkedFrames(Curve profileCurve, List<Curve> set)
        {
            // Each segment is divided and its parameters are gathered into a set. A parameter that
            // is already present marks a joint, and the index recorded for it is the set's count
            // minus one at that moment. For example, if a curved first segment adds 5 parameters
            // and the second segment's first parameter equals the last of them, KinkIndices
            // becomes 0 and 4.
            var parameterSet = new HashSet<double>();
            this.KinkIndices.Add(0);
            foreach (Curve curve in set)
            {
                foreach (double t in curve.DivideByCount(curve.IsLinear() ? LinearSegmentDivisions : CurvedSegmentDivisions, true))
                {
                    // Parameter shared with the previous segment marks a kink
                    if (!parameterSet.Add(t))
                    {
                        this.KinkIndices.Add(parameterSet.Count - 1);
                    }
                }
            }

            var parameters = parameterSet.ToList();
            parameters.Sort();

            // On a closed curve the end parameter gives the same point as the start, so it is
            // dropped to avoid a duplicate frame.
            if (profileCurve.IsClosed)
            {
                parameters.RemoveAt(parameters.Count - 1);
            }
            var parametersArray = parameters.ToArray();

            Plane[] frames = profileCurve.GetPerpendicularFrames(parametersArray);

            foreach (int kink in this.KinkIndices)
            {
                Plane after;
                // On a closed curve, index 0 is averaged with a frame just before the end, joining
                // the curve's end to its start.
                if (kink == 0)
                {
                    if (!profileCurve.IsClosed)
                    {
                        continue;
                    }

                    // before
                    profileCurve.PerpendicularFrameAt(profileCurve.Domain.T1 - 0.01, out after);
                }
                else
                {
                    // after
                    profileCurve.PerpendicularFrameAt(parametersArray[kink] + 0.01, out after);
                }

                // Averaging
                Point3d origin = (frames[kink].Origin + after.Origin) / 2;
                // Each kink frame is replaced by the midpoint of its origin and a frame 0.01
                // further along in parameter space, with the mean of the two normals, so the plane
                // splits the turn between them.
                Vector3d normal = (frames[kink].Normal + after.Normal) / 2;
                frames[kink] = new Plane(origin, normal);
            }

            return frames;
        }

        /// <summary>
        ///     Frames at evenly divided parameters
        /// </summary>
        private Plane[] DivideIntoFrames(Curve profilecurve, int divisions)
        {
            var newParameters = profilecurve.DivideByCount(divisions, true);
            return profilecurve.GetPerpendicularFrames(newParameters);
        }

        /// <summary>
        /// Rotates each plane in place about its normal, by the in-plane angle from its Y axis to
        /// the target normal, and returns the same array. Angles no larger than double.Epsilon are
        /// left unapplied.
        /// </summary>
        private Plane[] AlignToPlane(Plane[] planes, Plane targetPlane)
        {
            for (int i = 0; i < planes.Length; i++)
            {
                // To main plane
                double angle = Vector3d.VectorAngle(planes[i].YAxis, targetPlane.Normal, planes[i]);
                if (Math.Abs(angle) > double.Epsilon)
                {
                    planes[i].Rotate(angle, planes[i].ZAxis);
                }
            }

            return planes;
        }
    }
}
