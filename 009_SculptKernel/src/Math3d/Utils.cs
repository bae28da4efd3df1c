using System;
using Rhino.Geometry;

namespace SculptKernel.Math3d
{
    /// <summary>
    /// Flags and small vector helpers shared by a scene's meshes and pickers. A flag is a counter:
    /// raising it starts a new pass, and every array entry holding an older value counts as
    /// unmarked, so no array needs clearing between passes.
    /// </summary>
    internal class Utils
    {
        /// <summary>
        /// Vertices whose state flag equals this value keep their proxy position during a stroke.
        /// </summary>
        internal uint STATE_FLAG = 1;

        /// <summary>
        /// Marks faces and vertices already collected by the current gathering pass.
        /// </summary>
        internal uint TAG_FLAG = 1;

        internal readonly float PositiveInfinity = float.PositiveInfinity;

        internal readonly float NegativeInfinity = float.NegativeInfinity;

        /// <summary>
        /// Largest angle, in radians, between a face normal and a pick ray running from the far
        /// plane toward the viewer: faces turned away from the viewer are not hit.
        /// </summary>
        internal readonly double ANGLE_DISCARD = Math.PI / 2.0;

        internal readonly float EPSILON = 1e-6f;

        internal Point3f Subtract(Point3f a, Point3f b)
        {
            return new Point3f(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        internal Point3f CrossProduct(Point3f a, Point3f b)
        {
            return new Point3f(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        internal float DotProduct(Point3f a, Point3f b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }
    }
}
