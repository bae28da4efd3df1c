using System.Text;
using Tao.OpenGl;

namespace Clayoo.Commandos.Options
{
    /// <summary>OpenGL error reporting for the sculpt renderer.</summary>
    internal static class GlDiagnostics
    {
        /// <summary>
        /// Takes every pending OpenGL error, which clears them, and gives their codes in hexadecimal,
        /// separated by blanks; empty when there was none.
        /// </summary>
        internal static string CheckErrors()
        {
            var errors = new StringBuilder();
            for (int error = Gl.glGetError(); error != Gl.GL_NO_ERROR; error = Gl.glGetError())
                errors.AppendFormat("{0}0x{1:X4}", errors.Length > 0 ? " " : "", error);
            return errors.ToString();
        }
    }
}
