using Tao.OpenGl;

namespace Gumballs
{
    /// <summary>OpenGL's error flags, read and cleared between the renderers' draw steps.</summary>
    internal static class GlErrors
    {
        /// <summary>Reads every pending error, so the next step starts clean; the last one read, or GL_NO_ERROR.</summary>
        internal static int GetOglError()
        {
            int last = Gl.GL_NO_ERROR;
            for (int error = Gl.glGetError(); error != Gl.GL_NO_ERROR; error = Gl.glGetError())
                last = error;
            return last;
        }
    }
}
