/*
 * Float-precision point and vector helpers that build each result component by component:
 * midpoint, sums, dot product, uniform scaling and the mean of a point set. Average is built on
 * the two-point Add, and every method returns a new value without changing its arguments.
 */
using Rhino.Geometry;

namespace ClayKernel.MathTools
{
    /// <summary>
    /// Class Point3fTools
    /// helper class for float pt's / add, scale, dot product, mean
    /// </summary>
    public static class Point3fTools
    {
        internal static Point3f Midpoint(Point3f p3f1, Point3f p3f2)
        {
            return new Point3f((p3f1.X + p3f2.X) / 2, (p3f1.Y + p3f2.Y) / 2, (p3f1.Z + p3f2.Z) / 2);
        }

        internal static Point3f Add(Point3f right, Point3f left)
        {
            return new Point3f(right.X + left.X, right.Y + left.Y, right.Z + left.Z);
        }

        /// <summary>
        /// Starts from default(Point3f), which is the origin, so an empty array returns (0,0,0).
        /// </summary>
        internal static Point3f Add(Point3f[] point3FArray)
        {
            var item = default(Point3f);

            for (var i = 0; i < point3FArray.Length; i++)
            {
                var point3f = point3FArray[i];
                item.X = item.X + point3f.X;
                item.Y = item.Y + point3f.Y;
                item.Z = item.Z + point3f.Z;
            }

            return item;
        }

        /// <summary>
        /// Dot product of the two vectors, for example (1,2,3)·(4,5,6) = 4+10+18 = 32.
        /// </summary>
        internal static float Dot(Vector3f centroidFloat3, Vector3f compTangVectors)
        {
            return centroidFloat3.X * compTangVectors.X + centroidFloat3.Y * compTangVectors.Y + centroidFloat3.Z * compTangVectors.Z;
        }

        /// <summary>
        /// Multiplies every coordinate by the same factor, for example (1,2,3) scaled by 0.5 gives
        /// (0.5,1,1.5).
        /// </summary>
        internal static Point3f Scale(Point3f point3F, float degreeOfSimilarity)
        {
            return new Point3f(point3F.X * degreeOfSimilarity, point3F.Y * degreeOfSimilarity, point3F.Z * degreeOfSimilarity);
        }

        /// <summary>
        /// Mean of the given points
        /// </summary>
        /// <param name="triangle"></param>
        /// <returns></returns>
        internal static Point3f Average(Point3f[] triangle)
        {
            var mesh = default(Point3f);
            foreach (var point in triangle)
            {
                mesh = Add(mesh, point);
            }
            // The float sum is divided by the int length in float arithmetic, so an empty array
            // gives 0/0 and every coordinate becomes NaN.
            return new Point3f(mesh.X / triangle.Length, mesh.Y / triangle.Length, mesh.Z / triangle.Length);
        }
    }
}
