using Rhino.Geometry;

namespace ClayKernel.MathTools
{
    /// <summary>
    /// Class Vec3Tools for vector determinants
    /// </summary>
    public static class Vec3Tools
    {
        /// <summary>
        /// Determinant of the 3x3 matrix formed by the three vectors
        /// </summary>
        /// <param name="vector0"></param>
        /// <param name="vector1"></param>
        /// <param name="vector2"></param>
        /// <returns></returns>
        public static double DeterminantFromVectors(Vector3d vector0, Vector3d vector1, Vector3d vector2)
        {
            // Cofactor expansion along vector0; equal to vector0 · (vector1 × vector2), and zero
            // when the three vectors are coplanar.
            return vector0.X * (vector1.Y * vector2.Z - vector1.Z * vector2.Y) - vector0.Y * (vector1.X * vector2.Z - vector1.Z * vector2.X) + vector0.Z * (vector1.X * vector2.Y - vector1.Y * vector2.X);
        }
    }
}
