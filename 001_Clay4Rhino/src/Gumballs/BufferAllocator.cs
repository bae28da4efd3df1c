using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using Tao.OpenGl;

namespace Gumballs
{
    /// <summary>
    /// OpenGL buffers and shader programs for the display of clay objects.
    /// </summary>
    internal static class BufferAllocator
    {
        internal static void AllocateBuffer(int count, out int[] buffers)
        {
            buffers = new int[count];
            Gl.glGenBuffers(count, buffers);
        }

        /// <summary>
        /// Reads the shader text stored as a resource of the assembly. Each piece but the first
        /// starts with the line break before it, so glShaderSource, which joins the pieces without
        /// separators, still sees separate lines. A missing resource gives one empty string.
        /// </summary>
        internal static string[] GetText(string baseName, string resourceName, Assembly assembly)
        {
            var text = new StringBuilder();
            var data = new ResourceManager(baseName, assembly).GetObject(resourceName) as byte[];
            if (data != null)
            {
                using (var stream = new MemoryStream(data))
                using (var reader = new StreamReader(stream))
                {
                    while (!reader.EndOfStream)
                        text.AppendLine(reader.ReadLine());
                }
            }
            return text.ToString().Split('\r').ToArray();
        }

        /// <summary>
        /// Compiles the vertex and fragment shaders and links them into a program. error counts the
        /// stages that failed and warn the stages that left a message in their log; -1 is returned
        /// when any stage failed.
        /// </summary>
        internal static int CreateProgram(string[] vertexText, string[] fragmentText, out int error, out int warn)
        {
            error = 0;
            warn = 0;
            int vertexShader = Compile(Gl.GL_VERTEX_SHADER, vertexText, ref error, ref warn);
            int fragmentShader = Compile(Gl.GL_FRAGMENT_SHADER, fragmentText, ref error, ref warn);
            if (error > 0)
                return -1;

            int program = Gl.glCreateProgram();
            if (program <= 0)
            {
                error++;
                return -1;
            }
            Gl.glAttachShader(program, vertexShader);
            Gl.glAttachShader(program, fragmentShader);
            Gl.glLinkProgram(program);
            // The linked program keeps what it needs, so the shaders can go.
            Gl.glDetachShader(program, vertexShader);
            Gl.glDeleteShader(vertexShader);
            Gl.glDetachShader(program, fragmentShader);
            Gl.glDeleteShader(fragmentShader);

            var status = new int[1];
            Gl.glGetProgramiv(program, Gl.GL_LINK_STATUS, status);
            var logLength = new int[1];
            Gl.glGetProgramiv(program, Gl.GL_INFO_LOG_LENGTH, logLength);
            if (logLength[0] > 1)
                warn++;
            if (status[0] != 1)
            {
                error++;
                return -1;
            }
            return program;
        }

        internal static float[] ConvertColorToArray(Color color)
        {
            return new[] { color.R / 255f, color.G / 255f, color.B / 255f, color.A / 255f };
        }

        private static int Compile(int shaderType, string[] text, ref int error, ref int warn)
        {
            int shader = Gl.glCreateShader(shaderType);
            Gl.glShaderSource(shader, text.Length, text, null);
            Gl.glCompileShader(shader);

            var status = new int[1];
            Gl.glGetShaderiv(shader, Gl.GL_COMPILE_STATUS, status);
            var logLength = new int[1];
            Gl.glGetShaderiv(shader, Gl.GL_INFO_LOG_LENGTH, logLength);
            if (logLength[0] > 1)
                warn++;
            if (status[0] != 1)
                error++;
            return shader;
        }
    }
}
