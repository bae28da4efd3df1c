using System.Collections.Generic;
using System.Linq;
using ClayKernel.Geometry;
using ClayMeshing;

namespace ClayKernel.Symmetry
{
    /// <summary>
    /// Gives back the primitive a symmetric clay was built from.
    /// </summary>
    internal static class PrimitiveFactory
    {
        /// <summary>
        /// The symmetric clay keeps the base copy first, one face block per mirrored copy after it,
        /// so the primitive is the clay without the faces past the first block. The seam maps of
        /// symmetry are then computed again on the primitive.
        /// </summary>
        internal static Clay CreatePrimitive(Clay symmetricClay, ref SymmetryInfoV2 symmetry)
        {
            int copies = SymmetrySelector.ScaleBySymmetryFactor(1, symmetry);
            int baseFaces = symmetricClay.Faces.Length / copies;
            if (copies == 1 || baseFaces == 0)
                return new Clay(symmetricClay);

            List<int> mirroredFaces = Enumerable.Range(baseFaces, symmetricClay.Faces.Length - baseFaces).ToList();
            TripleResult removed = ClayCutter.RemoveFaces(symmetricClay, mirroredFaces);
            if (removed.HasError)
                return new Clay(symmetricClay);

            Clay primitive = removed.Clays[0];
            symmetry.TryComputeSymmetry(primitive);
            return primitive;
        }
    }
}
