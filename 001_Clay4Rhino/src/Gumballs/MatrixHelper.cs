using Rhino.Display;
using Rhino.DocObjects;

namespace Gumballs
{
    /// <summary>The viewport's matrices in the form the shaders take.</summary>
    internal static class MatrixHelper
    {
        /// <summary>The world-to-clip transform of the pipeline's viewport, column-major.</summary>
        internal static float[] GetCurrentMVMatrix(DisplayPipeline dp)
        {
            var xform = dp.Viewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Clip);
            var matrix = new float[16];
            for (int column = 0; column < 4; column++)
                for (int row = 0; row < 4; row++)
                    matrix[column * 4 + row] = (float)xform[row, column];
            return matrix;
        }
    }
}
