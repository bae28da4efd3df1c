using Rhino.Display;
using Rhino.DocObjects;

namespace Clayoo.Commandos.Options
{
    /// <summary>Viewport values in the form the OpenGL renderers take them.</summary>
    internal static class DisplayHelper
    {
        /// <summary>
        /// The viewport's world to clip transform as sixteen floats, column by column, for
        /// glUniformMatrix4fv without transposing.
        /// </summary>
        internal static float[] GetViewMatrix(DisplayPipeline display)
        {
            var xform = display.Viewport.GetTransform(CoordinateSystem.World, CoordinateSystem.Clip);
            var matrix = new float[16];
            for (int column = 0; column < 4; column++)
                for (int row = 0; row < 4; row++)
                    matrix[column * 4 + row] = (float)xform[row, column];
            return matrix;
        }
    }
}
