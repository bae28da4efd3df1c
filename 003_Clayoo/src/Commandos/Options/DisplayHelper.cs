using Rhino.Display;

namespace Clayoo.Commandos.Options
{
    /// <summary>Viewport values in the form the OpenGL renderers take them.</summary>
    internal static class DisplayHelper
    {
        /// <summary>
        /// The viewport's world to clip transform as sixteen floats, column by column, for
        /// glUniformMatrix4fv without transposing.
        /// </summary>
        internal static float[] GetViewMatrix(DisplayPipeline display) => Gumballs.MatrixHelper.GetCurrentMVMatrix(display);
    }
}
