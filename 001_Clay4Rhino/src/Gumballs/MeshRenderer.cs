/*
 * Draws a clay mesh's edges with a custom OpenGL shader program inside Rhino's OpenGL display
 * pipeline. A single instance, created on first access, builds the program from two text resources
 * in this assembly. Draw saves the current program and buffer bindings, binds its own program and
 * model-view matrix, uploads vertex positions when needed, issues up to three GL_LINES draws with
 * colors and index arrays taken from the style, and then restores the saved bindings. Vertex
 * positions are uploaded once and then reused until a call passes newMesh.
 */
using System;
using System.Text;
using Rhino.Display;
using Rhino.Geometry;
using Tao.OpenGl;
using ClayKernel.Geometry;
using Rhino;

namespace Gumballs
{
    class MeshRenderer : IDisposable
    {
        #region Must have

        /// <summary>
        /// Matches the single vertex attribute (location 0, positions) that the enable and disable
        /// loops below switch on and off.
        /// </summary>
        internal const int AttribCount = 1;
        internal const string EdgesName = "ClayooEdges";
        private const string ColorUniformName = "uColor";
        private const string MvpUniformName = "uMVP";

        #region Singleton Pattern

        /// <summary>
        /// Singleton Instance
        /// </summary>
        static MeshRenderer instance;

        /// <summary>
        /// _register marks that vertex data has been uploaded at least once; _program marks that
        /// uniform locations have been looked up.
        /// </summary>
        bool _register;
        bool _program;

        /// <summary>
        /// Saved by PrepDrawStart and restored by DisableCleanUp, so Rhino's own bindings are left
        /// as they were found.
        /// </summary>
        int originalShaderProgram;
        int originalArrayBuffer;
        int originalElementArrayBuffer;
        /// <summary>
        /// Program handle returned by CreateProgram; UseProgram binds it and InitProgram queries
        /// uniforms from it.
        /// </summary>
        int indexBuffer0;
        int _worldUniformLocation;
        int _ColorUniformLocation;

        /// <summary>
        /// Constructor - prevents external instances
        /// </summary>
        MeshRenderer()
        {
            indexBuffer0 = -1;

            // Both shader sources are read as text from resources embedded in this assembly.
            System.Reflection.Assembly myapp = System.Reflection.Assembly.GetExecutingAssembly();
            string[] vsText = BufferAllocator.GetText(StringTable.GetString(32), StringTable.GetString(155), myapp);
            string[] gsText = BufferAllocator.GetText(StringTable.GetString(32), StringTable.GetString(126), myapp);
            int error;
            int warn;
            indexBuffer0 = BufferAllocator.CreateProgram(vsText, gsText, out error, out warn);
        }

        /// <summary>
        /// Destructor - with cleanup code
        /// </summary>
        ~MeshRenderer()
        {
            ReleaseProgram();
        }

        /// <summary>
        /// Public access to instance
        /// </summary>
        internal static MeshRenderer Instance
        {
            get
            {
                // Created lazily on first access.
                if (instance == null)
                {
                    instance = new MeshRenderer();
                }
                return instance;
            }
        }

        #endregion

        /// <summary>
        /// IDisposable implementation
        /// </summary>
        public void Dispose()
        {
            ReleaseProgram();
        }

        void ReleaseProgram()
        {
        }

        #endregion

        internal void Draw(Clay b, bool newMesh, DisplayPipeline dp, GumballStyle style)
        {
            // Non-OpenGL pipelines draw nothing.
            if (!dp.IsOpenGL)
                return;

            // Order matters: bindings are saved before UseProgram changes them, the matrix uniform
            // is set only after the program is bound because glUniform writes to the current
            // program, and DisableCleanUp restores everything at the end.
            PrepDrawStart();

            UseProgram();

            PrepDrawVertices(dp);

            UpdateVertexData(newMesh, b, style.FaceIndices);

            EnableVertexAttribArray();

            Gl.glLineWidth((float)style.SegmentCount);

            Gl.glUniform4fv(_ColorUniformLocation, 1, BufferAllocator.ConvertColorToArray(style.NormalColor));
            // Each pass sets the color uniform, then draws the given count of indices from an
            // index array; the second and third passes run only when their counts are positive.
            Gl.glDrawElements(Gl.GL_LINES,
                style.ArrowLength,
                Gl.GL_UNSIGNED_INT,
                style.AxisIndices);

            if (style.LineWidth > 0)
            {
                Gl.glUniform4fv(_ColorUniformLocation, 1, BufferAllocator.ConvertColorToArray(style.HoverColor));
                Gl.glDrawElements(Gl.GL_LINES,
                    style.LineWidth,
                    Gl.GL_UNSIGNED_INT,
                    style.DashPattern);
            }

            if (style.HandleSize > 0)
            {
                Gl.glUniform4fv(_ColorUniformLocation, 1, BufferAllocator.ConvertColorToArray(style.SelectedColor));
                Gl.glDrawElements(Gl.GL_LINES,
                    style.HandleSize,
                    Gl.GL_UNSIGNED_INT,
                    style.HandleIndices);
            }

            DisableCleanUp();
        }

        #region helper methods

        private void DisableVertexAttribArray()
        {
            // Bound of 1 equals AttribCount: only attribute 0 is used.
            for (int i = 0; i < 1; i++)
            {
                Gl.glDisableVertexAttribArray(i);
            }
        }

        private void EnableVertexAttribArray()
        {
            for (int i = 0; i < 1; i++)
            {
                Gl.glEnableVertexAttribArray(i);
            }
        }

        private void InitProgram()
        {
            // Looked up once per instance; the cached locations stay valid while the same program
            // is used.
            _worldUniformLocation = Gl.glGetUniformLocation(indexBuffer0, "uMVP");
            _ColorUniformLocation = Gl.glGetUniformLocation(indexBuffer0, "uColor");
            _program = true;
        }

        private void DisableCleanUp()
        {
            // Unbinds the array buffer and disables attribute 0 before the saved program and
            // buffers are restored.
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, 0);
            DisableVertexAttribArray();

            var glErr = GlErrors.GetOglError();
            Gl.glUseProgram(originalShaderProgram);
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, originalArrayBuffer);
            Gl.glBindBuffer(Gl.GL_ELEMENT_ARRAY_BUFFER, originalElementArrayBuffer);
        }

        private void PrepDrawStart()
        {
            Gl.glGetIntegerv(Gl.GL_CURRENT_PROGRAM, out originalShaderProgram);
            Gl.glGetIntegerv(Gl.GL_ARRAY_BUFFER_BINDING, out originalArrayBuffer);
            Gl.glGetIntegerv(Gl.GL_ELEMENT_ARRAY_BUFFER_BINDING, out originalElementArrayBuffer);

            GlErrors.GetOglError();
        }

        private void PrepDrawVertices(DisplayPipeline dp)
        {
            // Model-view matrix from the pipeline, uploaded untransposed to the uMVP uniform.
            var mainMatrix = MatrixHelper.GetCurrentMVMatrix(dp);
            Gl.glUniformMatrix4fv(_worldUniformLocation, 1, false, mainMatrix);
        }

        private void UpdateVertexData(bool newMesh, Clay mesh, int[] indexBuffer)
        {
            // Positions are uploaded on the first call or when newMesh is true; otherwise only the
            // buffer and attribute pointer are rebound, reusing the data uploaded earlier.
            // indexBuffer[0] names the array buffer that holds the positions.
            if (newMesh || !_register)
            {
                _register = true;
                // Three floats per vertex: 100 vertices give 300 floats, which is 1200 bytes.
                var vert = new float[mesh.Vertices.Length * 3];
                for (var i = 0; i < mesh.Vertices.Length; i++)
                {
                    var n = i * 3;
                    vert[n] = mesh.Vertices[i].Location.X;
                    vert[n + 1] = mesh.Vertices[i].Location.Y;
                    vert[n + 2] = mesh.Vertices[i].Location.Z;
                }

                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, indexBuffer[0]);
                Gl.glBufferData(Gl.GL_ARRAY_BUFFER, (IntPtr)(sizeof(float) * vert.Length), vert, Gl.GL_DYNAMIC_DRAW);
                // Attribute 0 reads three tightly packed floats per vertex from offset 0 of the
                // bound buffer.
                Gl.glVertexAttribPointer(0, 3, Gl.GL_FLOAT, false, 0, IntPtr.Zero);
            }
            else
            {
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, indexBuffer[0]);
                Gl.glVertexAttribPointer(0, 3, Gl.GL_FLOAT, false, 0, IntPtr.Zero);
            }
        }

        private void UseProgram()
        {
            // Binding first makes the following uniform calls target this program; the first call
            // also looks up the uniform locations.
            Gl.glUseProgram(indexBuffer0);
            if (!_program)
                InitProgram();
        }

        #endregion
    }
}
