namespace RhinoEmboss.Kernel.Tools
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.IO;
  using System.Linq;
  using Rhino;
  using Rhino.DocObjects;
  using Rhino.Geometry;

  /// <summary>Images of the emboss tools: gray levels, height images and previews.</summary>
  public static class Graphical
  {
    /// <summary>Key of the user dictionary entry that marks an emboss project.</summary>
    public static string AssemblyGuid => Properties.Resources.DictionaryProjectEmboss;

    /// <summary>The image as PNG bytes.</summary>
    public static byte[] BitmapToByteArray(Bitmap bitmap)
    {
      if (bitmap == null)
        return null;
      using (MemoryStream stream = new MemoryStream())
      {
        bitmap.Save(stream, ImageFormat.Png);
        return stream.ToArray();
      }
    }

    public static Bitmap ByteArrayToBitmap(byte[] data)
    {
      if (data == null || data.Length == 0)
        return null;
      using (MemoryStream stream = new MemoryStream(data))
      using (Bitmap bitmap = new Bitmap(stream))
        return new Bitmap(bitmap);
    }

    /// <summary>Size of the image in millimetres, from its resolution.</summary>
    public static SizeF GetImagePhysicalSize(Image image)
    {
      if (image == null || image.HorizontalResolution <= 0 || image.VerticalResolution <= 0)
        return new SizeF(0f, 0f);
      return new SizeF(image.Width / image.HorizontalResolution * 25.4f, image.Height / image.VerticalResolution * 25.4f);
    }

    /// <summary>The image as 32-bit pixels, so each row is width x 4 bytes.</summary>
    private static Bitmap To32Bit(Bitmap bitmap)
    {
      Bitmap copy = new Bitmap(bitmap.Width, bitmap.Height, PixelFormat.Format32bppArgb);
      using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(copy))
        graphics.DrawImage(bitmap, new Rectangle(0, 0, bitmap.Width, bitmap.Height));
      return copy;
    }

    /// <summary>Gray level of each pixel from 0 to 1, by column and row, row 0 at the top.</summary>
    public static float[,] GetGrayValues(Bitmap bitmap)
    {
      using (Bitmap copy = To32Bit(bitmap))
      {
        LockBitmap locked = new LockBitmap(copy);
        locked.LockBits();
        float[,] gray = new float[copy.Width, copy.Height];
        for (int y = 0; y < copy.Height; y++)
        {
          for (int x = 0; x < copy.Width; x++)
          {
            Color c = locked.GetPixel(x, y);
            gray[x, y] = (0.299f * c.R + 0.587f * c.G + 0.114f * c.B) / 255f * (c.A / 255f);
          }
        }
        locked.UnlockBits();
        return gray;
      }
    }

    /// <summary>Gray levels as 16-bit heights.</summary>
    public static ushort[,] BitmapToHeights(Bitmap bitmap)
    {
      float[,] gray = GetGrayValues(bitmap);
      ushort[,] data = new ushort[gray.GetLength(0), gray.GetLength(1)];
      for (int x = 0; x < gray.GetLength(0); x++)
        for (int y = 0; y < gray.GetLength(1); y++)
          data[x, y] = (ushort)Math.Round(gray[x, y] * ushort.MaxValue);
      return data;
    }

    /// <summary>16-bit heights as a gray image.</summary>
    public static Bitmap HeightsToBitmap(ushort[,] data)
    {
      if (data == null || data.GetLength(0) == 0 || data.GetLength(1) == 0)
        return null;
      Bitmap bitmap = new Bitmap(data.GetLength(0), data.GetLength(1), PixelFormat.Format32bppArgb);
      LockBitmap locked = new LockBitmap(bitmap);
      locked.LockBits();
      for (int x = 0; x < bitmap.Width; x++)
      {
        for (int y = 0; y < bitmap.Height; y++)
        {
          int level = data[x, y] >> 8;
          locked.SetPixel(x, y, Color.FromArgb(255, level, level, level));
        }
      }
      locked.UnlockBits();
      return bitmap;
    }

    /// <summary>
    /// Writes heights, indexed by column and row, as a gray image: the lowest black, the highest
    /// white, samples without height (NaN or infinite) black. Progress runs from start to end.
    /// </summary>
    public static bool GenerateBitmapGrayScale(string fileName, float[,] coord, BackgroundWorker bw, int progressStart, int progressEnd)
    {
      if (string.IsNullOrEmpty(fileName) || coord == null)
        return false;
      int width = coord.GetLength(0), height = coord.GetLength(1);
      float min = float.MaxValue, max = float.MinValue;
      foreach (float v in coord)
      {
        if (float.IsNaN(v) || float.IsInfinity(v))
          continue;
        min = Math.Min(min, v);
        max = Math.Max(max, v);
      }
      float range = max > min ? max - min : 1f;
      using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
      {
        LockBitmap locked = new LockBitmap(bitmap);
        locked.LockBits();
        for (int y = 0; y < height; y++)
        {
          if (bw != null)
          {
            if (bw.CancellationPending)
            {
              locked.UnlockBits();
              return false;
            }
            if (bw.WorkerReportsProgress)
              bw.ReportProgress(progressStart + (progressEnd - progressStart) * y / height);
          }
          for (int x = 0; x < width; x++)
          {
            float v = coord[x, y];
            int level = float.IsNaN(v) || float.IsInfinity(v) ? 0 : (int)Math.Round((v - min) / range * 255);
            locked.SetPixel(x, y, Color.FromArgb(255, level, level, level));
          }
        }
        locked.UnlockBits();
        string extension = Path.GetExtension(fileName).ToLowerInvariant();
        ImageFormat format = extension == ".tif" || extension == ".tiff" ? ImageFormat.Tiff : extension == ".bmp" ? ImageFormat.Bmp : extension == ".jpg" ? ImageFormat.Jpeg : ImageFormat.Png;
        bitmap.Save(fileName, format);
      }
      return true;
    }

    /// <summary>
    /// A preview of a document object seen from above: its mesh vertices, shaded from dark (low) to
    /// light (high), fitted into the image.
    /// </summary>
    public static bool GetPreviewImage(Guid id, int width, int height, out Bitmap preview)
    {
      preview = new Bitmap(width, height);
      RhinoObject obj = RhinoDoc.ActiveDoc?.Objects.Find(id);
      Mesh mesh = obj?.Geometry as Mesh;
      if (mesh == null || mesh.Vertices.Count == 0)
        return false;
      BoundingBox box = mesh.GetBoundingBox(true);
      double scale = Math.Min((width - 2) / Math.Max(box.Max.X - box.Min.X, 1e-9), (height - 2) / Math.Max(box.Max.Y - box.Min.Y, 1e-9));
      double range = Math.Max(box.Max.Z - box.Min.Z, 1e-9);
      using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(preview))
      {
        graphics.Clear(Color.Black);
        foreach (Point3f p in mesh.Vertices.OrderBy(v => v.Z))
        {
          int level = (int)(55 + 200 * (p.Z - box.Min.Z) / range);
          float x = (float)(1 + (p.X - box.Min.X) * scale);
          float y = (float)(height - 1 - (p.Y - box.Min.Y) * scale);
          using (SolidBrush brush = new SolidBrush(Color.FromArgb(level, level, level)))
            graphics.FillRectangle(brush, x - 1, y - 1, 2, 2);
        }
      }
      return true;
    }
  }
}
