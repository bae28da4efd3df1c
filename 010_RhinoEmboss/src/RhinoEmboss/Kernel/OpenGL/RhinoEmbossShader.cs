namespace RhinoEmboss.Kernel.OpenGL
{
  using System.Collections.Generic;
  using System.Drawing;
  using EmbossOptions;
  using Rhino.Display;
  using Rhino.Geometry;

  /// <summary>
  /// Draws the relief preview from its height map: a grid mesh of the heights, moved by the
  /// project translation, shaded with the chosen material. The host draws it; the shader keeps what
  /// it is given and rebuilds the mesh when the heights or the size change.
  /// </summary>
  public class RhinoEmbossShader
  {
    private float[] heights;
    private HashSet<int> blackList = new HashSet<int>();
    private uint countX;
    private uint countY;
    private double sizeX;
    private double sizeY;
    private Vector3d translation;
    private Mesh mesh;

    /// <summary>Height of the lights above the relief.</summary>
    public float ZLights { get; private set; }

    /// <summary>Prepares drawing; nothing is needed before the first height map.</summary>
    public void PreOpenGL()
    {
    }

    public void SetTranslation(float x, float y, float z)
    {
      translation = new Vector3d(x, y, z);
      mesh = null;
    }

    public void SetZlights(float z)
    {
      ZLights = z;
    }

    public void SetHeightMap(float[] data)
    {
      heights = data;
      mesh = null;
    }

    /// <summary>Samples left out of the preview.</summary>
    public void SetBlackList(List<int> samples)
    {
      blackList = new HashSet<int>(samples ?? new List<int>());
      mesh = null;
    }

    /// <summary>Grid of the samples of a bitmapX x bitmapY bitmap, one more on each axis, over a sizeX x sizeY area.</summary>
    public void ChangeSize(uint bitmapX, uint bitmapY, double x, double y, float maxZ, int step)
    {
      countX = bitmapX + 1;
      countY = bitmapY + 1;
      sizeX = x;
      sizeY = y;
      ZLights = maxZ;
      mesh = null;
    }

    /// <summary>The preview mesh, built again after a change.</summary>
    internal Mesh GetMesh()
    {
      if (mesh != null || heights == null || countX < 2 || countY < 2 || heights.Length != countX * countY)
        return mesh;
      mesh = new Mesh();
      int[] index = new int[heights.Length];
      for (int j = 0; j < countY; j++)
      {
        for (int i = 0; i < countX; i++)
        {
          int k = (int)(j * countX + i);
          index[k] = float.IsNaN(heights[k]) || blackList.Contains(k) ? -1 : mesh.Vertices.Add(translation.X + i * sizeX / (countX - 1), translation.Y + j * sizeY / (countY - 1), heights[k]);
        }
      }
      for (int j = 0; j + 1 < countY; j++)
      {
        for (int i = 0; i + 1 < countX; i++)
        {
          int k = (int)(j * countX + i);
          int a = index[k], b = index[k + 1], c = index[k + 1 + countX], d = index[k + countX];
          if (a >= 0 && b >= 0 && c >= 0 && d >= 0)
            mesh.Faces.AddFace(a, b, c, d);
        }
      }
      mesh.Normals.ComputeNormals();
      return mesh;
    }

    /// <summary>Draws the relief for this frame with the project's material.</summary>
    public void UploadForFrameAndDraw(DrawEventArgs e)
    {
      Mesh preview = GetMesh();
      if (preview == null || preview.Faces.Count == 0)
        return;
      OpenGLMaterial material = EmbossContext.Instance.OpenGLMaterial ?? new OpenGLMaterial();
      DisplayMaterial display = new DisplayMaterial(Color.FromArgb((int)(material.DiffuseR * 255), (int)(material.DiffuseG * 255), (int)(material.DiffuseB * 255)))
      {
        Specular = Color.FromArgb((int)(material.SpecularR * 255), (int)(material.SpecularG * 255), (int)(material.SpecularB * 255))
      };
      e.Display.DrawMeshShaded(preview, display);
    }
  }
}
