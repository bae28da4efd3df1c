/*
 * Draws a sculpt mesh with OpenGL shaders in two optional passes: edge lines and shaded triangles.
 * SculptRenderer holds two vertex buffers (positions in slot 0, normals in slot 1), two shader
 * programs and one shared set of uniform locations. Those locations are looked up again whenever a
 * program is made current, so uniforms must be set after SetShaderProgram. Draw prepares or reuses
 * the buffers, runs the requested passes and unbinds everything. ShaderUtils loads shader source
 * from embedded resources, compiles and links it, and returns -1 on failure, showing the GL log in
 * a message box for compile and link errors; it also turns a bitmap into a texture.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Tao.OpenGl;
using System.IO;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using SculptKernel.Geometry;
#pragma warning disable CS0108, CS1591
namespace Clayoo.Commandos.Options
{
    /// <summary>
    /// The constructor and ReleaseResources call OpenGL directly, so both need the OpenGL context
    /// this renderer draws into to be current.
    /// </summary>
    class SculptRenderer : IDisposable
    {
        protected int ExtraSlotOne;
        protected int ExtraSlotTwo;
        protected int ExtraSlotThree;

        // Shader uniform names
        const float WireWidthFactor = 0.00009f;
        const string BrushIntensityUniform = "uBrushIntensity";
        const string CameraUniform = "uCamera";
        const string ColorUniform = "uColor";
        const string MvpUniform = "uMVP";
        const string MousePosUniform = "uMousePos";
        const string MousePosSymUniform = "uMousePosSim";
        const string RadiusUniform = "uRadius";
        const string SymmetryUniform = "uSym";
        const string WidthUniform = "uwidth";

        // OpenGl vertex buffer objects
        private readonly bool ownsPrimaryProgram = false;
        /// <summary>
        /// Buffer names from the constructor: index 0 holds vertex positions and index 1 vertex
        /// normals, matching attribute locations 0 and 1.
        /// </summary>
        private int[] bufferIds;
        private int bufferCount = 0;

        // Shader programs
        private int wireProgram;

        // Shader uniform locations
        private int primaryProgram;
        /// <summary>
        /// These location fields belong to whichever program SetShaderProgram last made current;
        /// PopulateUniformLocations overwrites all of them at each switch.
        /// </summary>
        private int brushIntensityLocation;
        private int cameraLocation;
        private int mousePosSymLocation;
        private int mvpLocation;
        private int colorLocation;
        private int mousePosLocation;
        private int radiusLocation;
        private int symmetryLocation;
        private int widthLocation;
        /// <summary>
        /// Computed on the first SetUniforms call from the scene distance and reused after that;
        /// this class only ever clears lineWidthPending.
        /// </summary>
        private float lineWidth;
        private bool lineWidthPending = true;

        // Render variables
        bool buffersCreated;
        bool buffersDirty;

        // Color variables
        private readonly float[] brushTint = { 0.64f, 0.22f, 0.20f, 0.4f };
        /// <summary>
        /// RGBA tint for the wireframe pass; brushTint above is used for the triangle pass.
        /// </summary>
        private readonly float[] wireTint = { 0.12f, 0.12f, 0.12f, 0.6f };

        // Matrices
        private float[] matrix = new float[16];

        /// <summary>
        /// The mesh whose vertex, normal, edge and triangle data are read on every draw.
        /// </summary>
        SculptKernel.Geometry.MeshSculpt mesh;
        internal SculptRenderer(SculptKernel.Geometry.MeshSculpt meshSculpt)
        {
            mesh = meshSculpt;

            // Buffer data is not uploaded here; the first Draw uploads it because buffersCreated
            // starts false.
            buffersCreated = false;

            bufferCount = 2;
            ShaderUtils.GenerateBuffers(bufferCount, out bufferIds);

            primaryProgram = ShaderUtils.CreateShaderProgram(ShaderUtils.PrimaryShaderName,
              out _, out _);
            wireProgram = ShaderUtils.CreateShaderProgram(ShaderUtils.WireShaderName,
                out _, out _);

        }

        /// <summary>
        /// Deletes the wire program and both buffers; the primary program is deleted only when
        /// ownsPrimaryProgram is set.
        /// </summary>
        internal void ReleaseResources()
        {
            Gl.glDeleteProgram(wireProgram);
            Gl.glDeleteBuffers(bufferIds.Length, bufferIds);

            if (ownsPrimaryProgram)
                Gl.glDeleteProgram(primaryProgram);
        }

        public void Dispose()
        {
            ReleaseResources();
        }

        /// <summary>
        /// Renders one frame. rebuildBuffers forces positions and normals to be uploaded again;
        /// otherwise the GPU keeps the data from the last upload. Both vectors go to four-float
        /// mouse-position uniform slots, the radius is squared before upload, and symmetry is sent
        /// as an integer.
        /// </summary>
        internal void Draw(bool rebuildBuffers,
            float[] primaryVector,
            float[] secondaryVector,
            float radius,
            int symmetry,
            RenderParameters parameters)
        {
            // Culling follows the blending flag, so turning blending off also draws back faces.
            if (parameters.EnableBlending)
            {
                Gl.glEnable(Gl.GL_BLEND);
                Gl.glBlendFunc(Gl.GL_SRC_ALPHA, Gl.GL_ONE_MINUS_SRC_ALPHA);
                Gl.glEnable(Gl.GL_CULL_FACE);
            }
            else
            {
                Gl.glDisable(Gl.GL_BLEND);
                Gl.glDisable(Gl.GL_CULL_FACE);
            }

            // Must run before either pass, because it enables attributes 0 and 1 and points them
            // at the buffers the shaders read.
            PrepareBuffers(rebuildBuffers);

            if (parameters.ShowWireframe)
            {
                // Switching programs also refreshes the uniform locations, so SetUniforms has to
                // come after this call.
                SetShaderProgram(wireProgram);

                SetUniforms( //Configure uniforms

                    primaryVector,
                    secondaryVector,
                    radius,
                    symmetry,       
                    wireTint,
                    parameters);

                int[] edgeVertices = mesh.MeshData.EdgeData.GetEdgesByVertices();

                // GL_LINES reads two indices per edge, so an array of 2n values draws n edges.
                Gl.glDrawElements(Gl.GL_LINES, edgeVertices.Length, Gl.GL_UNSIGNED_INT, edgeVertices);
            }

            Gl.glFlush();
            GlDiagnostics.CheckErrors(); // Check if we had any opengl errors

            if (parameters.ShowBrushOverlay)
            {
                SetShaderProgram(primaryProgram);
                // Set only for the primary program, and only after SetShaderProgram, because
                // glUniform writes to the program currently in use.
                Gl.glUniform1f(brushIntensityLocation, parameters.BrushIntensity);

                SetUniforms( //Configure uniforms 

                    primaryVector,
                    secondaryVector,
                    radius,
                    symmetry,        
                    brushTint,
                    parameters);

                // Bind indices and draw
                int[] triangles = mesh.MeshData.IndexData.GetTriangles();

                // Triangles take three indices each, so a mesh of 500 triangles passes 1500
                // indices.
                Gl.glDrawElements(Gl.GL_TRIANGLES, triangles.Length, Gl.GL_UNSIGNED_INT, triangles);
            }

            Gl.glFlush();
            GlDiagnostics.CheckErrors(); // Check if we had any opengl errors
            // Leaves the attributes disabled, no array buffer bound and program 0 in use, so later
            // drawing does not inherit the sculpt shaders or buffers.
            UnbindProgram();
        }

        private void DisableAttributes()
        {
            // Uses bufferCount, while PrepareBuffers uses bufferIds.Length; both are 2, so the
            // same attribute indices are turned on and then off.
            for (int index = 0; index < bufferCount; index++) //disable shader attributes location
                Gl.glDisableVertexAttribArray(index);
        }

        private void UnbindProgram()
        {
            DisableAttributes();
            Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, 0);
            Gl.glUseProgram(0);
        }

        /// <summary>
        /// A name the program does not use yields location -1, and glUniform calls on -1 are
        /// ignored, so both programs can share SetUniforms.
        /// </summary>
        private void PopulateUniformLocations(int program)
        {
            mvpLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17186)); //uMVP
            colorLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17195)); //uColor
            mousePosLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17214)); //uMousePos
            radiusLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17239)); //uRadius
            widthLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17254)); //uwidth
            symmetryLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17267)); //uSym
            mousePosSymLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17276)); //uMousePosSim
            cameraLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17289)); //uCamera
            brushIntensityLocation = Gl.glGetUniformLocation(program, StringLookup.GetString(17304)); //uBrushIntensity

        }

        /// <summary>
        /// Writes the uniforms shared by both passes to the current program. The mouse arrays and
        /// the color need at least four floats, the camera three and the matrix sixteen, which are
        /// sent untransposed.
        /// </summary>
        private void SetUniforms(float[] mousePosValue,
            float[] mousePosSymValue,
            float radius,
            int symmetry,
            float[] colorValue,
            RenderParameters parameters)
        {
            Gl.glUniformMatrix4fv(mvpLocation, 1, false, parameters.MvpMatrix);

            if (lineWidthPending)
            {
                // Example: a scene distance of 1000 gives 1000 × 0.00009 = 0.09. Later changes to
                // the distance keep the width first computed.
                lineWidth = WireWidthFactor * ClayooPlugIn.ThePlugIn.SculptScene.Dist;
                lineWidthPending = false;
            }

            Gl.glUniform1f(widthLocation, lineWidth);
            // The shader receives the radius squared, so a radius of 3 is sent as 9.
            Gl.glUniform1f(radiusLocation, radius * radius);
            Gl.glUniform4fv(colorLocation, 1, colorValue);
            Gl.glUniform4fv(mousePosLocation, 1, mousePosValue);
            Gl.glUniform1i(symmetryLocation, symmetry);
            Gl.glUniform4fv(mousePosSymLocation, 1, mousePosSymValue);
            Gl.glUniform3fv(cameraLocation, 1, parameters.CameraPosition);
        }

        /// <summary>
        /// Uploads positions and normals on the first call or when asked; otherwise it only points
        /// the attributes at the buffers already on the GPU.
        /// </summary>
        private void PrepareBuffers(bool rebuildBuffers)
        {
            for (int index = 0; index < bufferIds.Length; index++) //Enable Gl shader attribute location
                Gl.glEnableVertexAttribArray(index);

            if (rebuildBuffers || !buffersCreated)
            {
                // bind the buffer object
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, bufferIds[0]);
                // A flat x,y,z array whose byte size below is 4 × length: 1000 vertices give 3000
                // floats and 12000 bytes.
                float[] xyz = mesh.MeshData.VertexData.VerticesXYZ;

                //send data to gpu
                Gl.glBufferData(Gl.GL_ARRAY_BUFFER, new IntPtr((sizeof(float) * xyz.Length)), xyz, Gl.GL_DYNAMIC_DRAW);
                // Stride 0 means tightly packed three-float positions. The pointer is an offset
                // into the buffer bound just above, so the bind must come first.
                Gl.glVertexAttribPointer(0, 3, Gl.GL_FLOAT, false, 0, IntPtr.Zero);   // Vertex coordinates

                // Normals use the same three-floats-per-vertex layout and must match the position
                // count, since both attributes are read through the same element indices.
                float[] normal = mesh.MeshData.VertexData.GetNormals();

                // bind the buffer object for normals
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, bufferIds[1]);
                Gl.glBufferData(Gl.GL_ARRAY_BUFFER, new IntPtr(sizeof(float) * normal.Length), normal, Gl.GL_DYNAMIC_DRAW);
                Gl.glVertexAttribPointer(1, 3, Gl.GL_FLOAT, false, 0, IntPtr.Zero);   // Normal vectors

                // Later draws skip the upload until rebuildBuffers is true.
                buffersCreated = true;
            }
            else
            {
                // No data is sent here, so a mesh edit stays invisible until a draw passes
                // rebuildBuffers.
                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, bufferIds[0]);
                Gl.glVertexAttribPointer(0, 3, Gl.GL_FLOAT, false, 0, IntPtr.Zero);   // Vertex coordinates

                Gl.glBindBuffer(Gl.GL_ARRAY_BUFFER, bufferIds[1]);
                Gl.glVertexAttribPointer(1, 3, Gl.GL_FLOAT, false, 0, IntPtr.Zero);   // Normal vectors
            }

            _ = GlDiagnostics.CheckErrors();
        }

        private void SetShaderProgram(int program)
        {
            Gl.glUseProgram(program);
            PopulateUniformLocations(program);
        }
    }

    static class ShaderUtils
    {
        /// <summary>
        /// These are base resource names; CompileShader appends the vertex or fragment suffix to
        /// pick the resource.
        /// </summary>
        internal static string PrimaryShaderName = StringLookup.GetString(17335);
        internal static string WireShaderName = StringLookup.GetString(17362);
        private static string fragmentSuffix = StringLookup.GetString(17373); //Fragment
        private static string vertexSuffix = StringLookup.GetString(17380); //Vertex


        /// <summary>
        /// Returns the link status, nonzero on success. On 0 it first shows the program's info log
        /// in a message box; CreateShaderProgram treats any value other than 1 as failure.
        /// </summary>
        internal static int CheckProgramLink(int program)
        {
            int[] linkStatus = new int[1];
            Gl.glGetProgramiv(program, Gl.GL_LINK_STATUS, linkStatus);

            if (linkStatus[0] != 0)
                return linkStatus[0];

            int[] logLength = new int[1];
            Gl.glGetProgramiv(program, Gl.GL_INFO_LOG_LENGTH, logLength);

            // The log length counts the terminating null, so this capacity fits the whole message.
            int capacity = logLength[0];
            int writtenLength;

            StringBuilder stringBuilder = new StringBuilder(capacity);
            Gl.glGetProgramInfoLog(program, logLength[0], out writtenLength, stringBuilder);

            MessageBox.Show(stringBuilder.ToString());
            return linkStatus[0];
        }

        /// <summary>
        /// Returns the compile status, 1 on success; any other value shows the shader's info log
        /// before it is returned.
        /// </summary>
        internal static int CheckShaderCompile(int shader)
        {
            int[] compileStatus = new int[1];
            Gl.glGetShaderiv(shader, Gl.GL_COMPILE_STATUS, compileStatus);

            if (compileStatus[0] != 1)
            {
                int[] logLength = new int[1];
                Gl.glGetShaderiv(shader, Gl.GL_INFO_LOG_LENGTH, logLength);
                StringBuilder infoLog = new StringBuilder(logLength[0]);

                Gl.glGetShaderInfoLog(shader, logLength[0], null, infoLog);

                MessageBox.Show(infoLog.ToString());
            }

            return compileStatus[0];
        }

        /// <summary>
        /// Reads the named resource from this assembly's resource set; when the resource is not
        /// found, no source lines are produced.
        /// </summary>
        internal static string[] ReadShaderLines(string resourceName)
        {
            StringBuilder stringBuilder = new StringBuilder();
            Assembly executingAssembly = Assembly.GetExecutingAssembly();

            ResourceManager resourceManager = new ResourceManager(StringLookup.GetString(15191), executingAssembly);
            byte[] shaderBytes = (byte[])resourceManager.GetObject(resourceName);

            if (shaderBytes != null)
            {
                using (MemoryStream memoryStream = new MemoryStream(shaderBytes))
                {
                    using (StreamReader streamReader = new StreamReader(memoryStream))
                    {
                        while (!streamReader.EndOfStream)
                        {
                            stringBuilder.AppendLine(streamReader.ReadLine());
                        }
                    }
                }
            }
            // Splitting on '\r' only drops carriage returns: glShaderSource joins the pieces in
            // order, and the '\n' at the start of each piece still separates lines.
            return stringBuilder.ToString().Split('\r').ToArray();
        }

        /// <summary>
        /// Uploads the bitmap as a single-level RGB texture and returns its name, leaving it bound
        /// to GL_TEXTURE_2D.
        /// </summary>
        internal static int CreateTextureFromBitmap(Bitmap bitmap)
        {
            Rectangle rectangle = new Rectangle(0, 0, bitmap.Width, bitmap.Height);

            // Read as 24-bit pixels, which memory holds blue, green, red.
            BitmapData bitmapData = bitmap.LockBits(rectangle, ImageLockMode.ReadOnly, PixelFormat.Format24bppRgb);
            IntPtr scan0 = bitmapData.Scan0;
            // Stride counts row padding to a multiple of four bytes, so a 10-pixel row is 30 bytes
            // padded to 32 and a 10×10 bitmap copies 320 bytes. This matches OpenGL's default
            // unpack alignment of 4.
            int byteCount = Math.Abs(bitmapData.Stride) * bitmap.Height;

            byte[] pixels = new byte[byteCount];
            Marshal.Copy(scan0, pixels, 0, byteCount);
            bitmap.UnlockBits(bitmapData);

            int[] textureIds = new int[1];
            Gl.glGenTextures(1, textureIds);
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, textureIds[0]);

            // With the mipmap range limited to level 0, the texture is complete with only the base
            // image and can be sampled without generating mipmaps.
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_BASE_LEVEL, 0);
            Gl.glTexParameteri(Gl.GL_TEXTURE_2D, Gl.GL_TEXTURE_MAX_LEVEL, 0);
            Gl.glTexImage2D(Gl.GL_TEXTURE_2D, 0, Gl.GL_RGB, bitmap.Width, bitmap.Height, 0, Gl.GL_BGR, Gl.GL_UNSIGNED_BYTE, pixels);
            GlDiagnostics.CheckErrors();

            return textureIds[0];
        }

        /// <summary>
        /// Returns the linked program, or -1 if compiling, creating the program or linking fails.
        /// Once a program is returned, the out shader names are already deleted.
        /// </summary>
        internal static int CreateShaderProgram(string shaderName,
            out int vertexShader,
            out int fragmentShader)
        {
            vertexShader = CompileShader(shaderName, Gl.GL_VERTEX_SHADER);
            fragmentShader = CompileShader(shaderName, Gl.GL_FRAGMENT_SHADER);

            if (vertexShader == -1 || fragmentShader == -1)
                return -1;

            int program = Gl.glCreateProgram();

            if (program <= 0)
                return -1;

            Gl.glAttachShader(program, vertexShader);
            Gl.glAttachShader(program, fragmentShader);
            Gl.glLinkProgram(program);
            // The linked program keeps its executable, so the shader objects are detached and
            // deleted right after linking.
            Gl.glDetachShader(program, vertexShader);
            Gl.glDeleteShader(vertexShader);
            Gl.glDetachShader(program, fragmentShader);
            Gl.glDeleteShader(fragmentShader);

            if (CheckProgramLink(program) != 1)
                return -1;

            return program;
        }

        internal static void GenerateBuffers(int count, out int[] buffers)
        {
            buffers = new int[count];
            Gl.glGenBuffers(count, buffers);
        }

        internal static void ReleaseBuffers(int[] buffers)
        {

        }


        /// <summary>
        /// Picks the resource by appending the vertex or fragment suffix to the base name. Returns
        /// the shader name on success and -1 otherwise.
        /// </summary>
        private static int CompileShader(string shaderName, int shaderType)
        {
            shaderName += shaderType == Gl.GL_VERTEX_SHADER ? vertexSuffix : fragmentSuffix;
            int shader = Gl.glCreateShader(shaderType);

            string[] shaderContentFromResourcesFile = ReadShaderLines(shaderName);

            Gl.glShaderSource(shader, shaderContentFromResourcesFile.Length, shaderContentFromResourcesFile, null);

            Gl.glCompileShader(shader);

            if (CheckShaderCompile(shader) == 1)
                return shader;

            return -1;
        }
    }
}
