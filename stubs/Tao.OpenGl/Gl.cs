// Stand-in for Tao.OpenGl (OpenGL bindings for .NET, not served): the OpenGL calls the viewport
// renderers make. Drawing is the host's: every call does nothing, creations give no object (0),
// lookups give "not found" (-1) and queries give 0.
using System;
using System.Text;

namespace Tao.OpenGl
{
  public static class Gl
  {
    public const int GL_NO_ERROR = 0;
    public const int GL_LINES = 0x0001;
    public const int GL_TRIANGLES = 0x0004;
    public const int GL_SRC_ALPHA = 0x0302;
    public const int GL_ONE_MINUS_SRC_ALPHA = 0x0303;
    public const int GL_CULL_FACE = 0x0B44;
    public const int GL_BLEND = 0x0BE2;
    public const int GL_TEXTURE_2D = 0x0DE1;
    public const int GL_UNSIGNED_BYTE = 0x1401;
    public const int GL_UNSIGNED_INT = 0x1405;
    public const int GL_FLOAT = 0x1406;
    public const int GL_RGB = 0x1907;
    public const int GL_BGR = 0x80E0;
    public const int GL_TEXTURE_BASE_LEVEL = 0x813C;
    public const int GL_TEXTURE_MAX_LEVEL = 0x813D;
    public const int GL_ARRAY_BUFFER = 0x8892;
    public const int GL_ELEMENT_ARRAY_BUFFER = 0x8893;
    public const int GL_ARRAY_BUFFER_BINDING = 0x8894;
    public const int GL_ELEMENT_ARRAY_BUFFER_BINDING = 0x8895;
    public const int GL_DYNAMIC_DRAW = 0x88E8;
    public const int GL_FRAGMENT_SHADER = 0x8B30;
    public const int GL_VERTEX_SHADER = 0x8B31;
    public const int GL_COMPILE_STATUS = 0x8B81;
    public const int GL_LINK_STATUS = 0x8B82;
    public const int GL_INFO_LOG_LENGTH = 0x8B84;
    public const int GL_CURRENT_PROGRAM = 0x8B8D;

    /// <summary>Nothing was drawn, so nothing went wrong.</summary>
    public static int glGetError() => GL_NO_ERROR;
    public static void glEnable(int cap) { }
    public static void glDisable(int cap) { }
    public static void glBlendFunc(int sfactor, int dfactor) { }
    public static void glLineWidth(float width) { }
    public static void glFlush() { }
    public static void glGetIntegerv(int pname, out int @params) { @params = 0; }

    public static void glGenBuffers(int n, int[] buffers) { }
    public static void glDeleteBuffers(int n, int[] buffers) { }
    public static void glBindBuffer(int target, int buffer) { }
    public static void glBufferData(int target, IntPtr size, float[] data, int usage) { }
    public static void glDrawElements(int mode, int count, int type, int[] indices) { }
    public static void glEnableVertexAttribArray(int index) { }
    public static void glDisableVertexAttribArray(int index) { }
    public static void glVertexAttribPointer(int index, int size, int type, bool normalized, int stride, IntPtr pointer) { }

    public static void glGenTextures(int n, int[] textures) { }
    public static void glBindTexture(int target, int texture) { }
    public static void glTexParameteri(int target, int pname, int param) { }
    public static void glTexImage2D(int target, int level, int internalformat, int width, int height, int border, int format, int type, byte[] pixels) { }

    public static int glCreateShader(int type) => 0;
    public static void glShaderSource(int shader, int count, string[] @string, int[] length) { }
    public static void glCompileShader(int shader) { }
    public static void glGetShaderiv(int shader, int pname, int[] @params) { }
    public static void glGetShaderInfoLog(int shader, int bufSize, int[] length, StringBuilder infoLog) { }
    public static void glDeleteShader(int shader) { }
    public static int glCreateProgram() => 0;
    public static void glAttachShader(int program, int shader) { }
    public static void glDetachShader(int program, int shader) { }
    public static void glLinkProgram(int program) { }
    public static void glGetProgramiv(int program, int pname, int[] @params) { }
    public static void glGetProgramInfoLog(int program, int bufSize, out int length, StringBuilder infoLog) { length = 0; }
    public static void glUseProgram(int program) { }
    public static void glDeleteProgram(int program) { }

    public static int glGetUniformLocation(int program, string name) => -1;
    public static void glUniform1f(int location, float v0) { }
    public static void glUniform1i(int location, int v0) { }
    public static void glUniform3fv(int location, int count, float[] value) { }
    public static void glUniform4fv(int location, int count, float[] value) { }
    public static void glUniformMatrix4fv(int location, int count, bool transpose, float[] value) { }
  }
}
