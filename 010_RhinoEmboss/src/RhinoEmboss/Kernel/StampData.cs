namespace RhinoEmboss.Kernel
{
  using System.Drawing;

  /// <summary>A stamp: its heights, one 16-bit value per pixel, and the image they were read from.</summary>
  public class StampData
  {
    public StampData(string name, string path, ushort[,] data)
    {
      Name = name;
      Path = path;
      Data = data;
      Image = Tools.Graphical.HeightsToBitmap(data);
    }

    public string Name { get; set; }

    /// <summary>The image file in the stamp library, or empty.</summary>
    public string Path { get; set; }

    /// <summary>Heights by column and row, row 0 at the top.</summary>
    public ushort[,] Data { get; set; }

    public Bitmap Image { get; set; }

    public bool IsValid()
    {
      return Data != null && Data.GetLength(0) > 0 && Data.GetLength(1) > 0 && Image != null;
    }
  }
}
