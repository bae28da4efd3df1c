namespace RhinoEmboss.Kernel.Libraries
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.IO;
  using System.Linq;
  using EmbossOptions;

  /// <summary>
  /// The brush profiles: the .gh files of the user's profile folder and of the shared one, the
  /// user's first.
  /// </summary>
  public class BrushLibrary
  {
    public BrushLibrary()
    {
      Brushes = new List<BrushTemplate>();
      foreach (string folder in new[] { EmbossContext.Instance.ProfilesFolder, EmbossContext.Instance.sharedProfilesFolder })
      {
        if (folder == null || !Directory.Exists(folder))
          continue;
        foreach (string file in Directory.GetFiles(folder, "*" + Definitions.GH_Extension))
        {
          BrushTemplate brush = new BrushTemplate(file);
          if (brush.Curve != null && !ExistByName(brush.Name))
            Brushes.Add(brush);
        }
      }
    }

    public List<BrushTemplate> Brushes { get; private set; }

    public bool ExistByName(string name)
    {
      return FindByName(name) != null;
    }

    public BrushTemplate FindByName(string name)
    {
      return Brushes.FirstOrDefault(b => string.Equals(b.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>The first of "Brush 1", "Brush 2"... that no brush has.</summary>
    public string GetNewBrushName()
    {
      int n = 1;
      while (ExistByName(Definitions.BrushTemplateName + " " + n))
        n++;
      return Definitions.BrushTemplateName + " " + n;
    }

    /// <summary>Saves the brush in the user's profile folder, replacing one of the same name.</summary>
    public bool SaveOrReplace(BrushTemplate brush)
    {
      if (brush == null || string.IsNullOrEmpty(brush.Name))
        return false;
      Directory.CreateDirectory(EmbossContext.Instance.ProfilesFolder);
      brush.FilePath = Path.Combine(EmbossContext.Instance.ProfilesFolder, brush.Name + Definitions.GH_Extension);
      BrushTemplate old = FindByName(brush.Name);
      if (old != null)
        Brushes.Remove(old);
      Brushes.Add(brush);
      return brush.Save();
    }
  }

  /// <summary>The texture images of the user's texture folder.</summary>
  public class TexturesLibrary
  {
    private static readonly string[] Extensions = { ".png", ".jpg", ".jpeg", ".bmp", ".gif", ".tif", ".tiff" };

    public TexturesLibrary()
    {
      Textures = new List<Texture>();
      string folder = EmbossContext.Instance.TexturesFolder;
      if (folder == null || !Directory.Exists(folder))
        return;
      foreach (string file in Directory.GetFiles(folder).Where(IsImage).OrderBy(f => f))
      {
        try
        {
          Textures.Add(new Texture(file));
        }
        catch (ArgumentException)
        {
          // Not a readable image: left out of the library.
        }
      }
    }

    public List<Texture> Textures { get; private set; }

    private static bool IsImage(string file)
    {
      return Extensions.Contains(Path.GetExtension(file).ToLowerInvariant());
    }

    public bool ExistByName(string name)
    {
      return Textures.Any(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>Copies the image into the texture folder and adds it; false for a file that is no image.</summary>
    public bool AddNewTexture(string fileName)
    {
      if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName) || !IsImage(fileName))
        return false;
      string name = Path.GetFileNameWithoutExtension(fileName);
      if (ExistByName(name))
        return false;
      try
      {
        string folder = EmbossContext.Instance.TexturesFolder;
        Directory.CreateDirectory(folder);
        string target = Path.Combine(folder, Path.GetFileName(fileName));
        if (!string.Equals(Path.GetFullPath(target), Path.GetFullPath(fileName), StringComparison.OrdinalIgnoreCase))
          File.Copy(fileName, target, true);
        Textures.Add(new Texture(target));
        return true;
      }
      catch (ArgumentException)
      {
        return false;
      }
      catch (IOException)
      {
        return false;
      }
    }

    /// <summary>Removes the texture and deletes its file.</summary>
    public bool DeleteByName(string name)
    {
      Texture texture = Textures.FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));
      if (texture == null)
        return false;
      Textures.Remove(texture);
      texture.Bitmap?.Dispose();
      if (File.Exists(texture.FileName))
        File.Delete(texture.FileName);
      return true;
    }
  }

  /// <summary>The stamps: the gray images of the user's stamp folder, read as 16-bit heights.</summary>
  public class StampLibrary
  {
    public StampLibrary()
    {
      Stamps = new List<StampData>();
      foreach (string folder in new[] { EmbossContext.Instance.StampsFolder, EmbossContext.Instance.sharedStampsFolder })
      {
        if (folder == null || !Directory.Exists(folder))
          continue;
        foreach (string file in Directory.GetFiles(folder, "*.png"))
        {
          string name = Path.GetFileNameWithoutExtension(file);
          if (ExistByName(name))
            continue;
          using (Bitmap bitmap = new Bitmap(file))
            Stamps.Add(new StampData(name, file, Tools.Graphical.BitmapToHeights(bitmap)));
        }
      }
    }

    public List<StampData> Stamps { get; private set; }

    public bool ExistByName(string name)
    {
      return FindByName(name) != null;
    }

    public StampData FindByName(string name)
    {
      return Stamps.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>A stamp from heights kept in a project, added to the library.</summary>
    public StampData CreateStampDataByData(ushort[,] data, string name)
    {
      StampData stamp = new StampData(name, string.Empty, data);
      if (!ExistByName(name))
        Stamps.Add(stamp);
      return stamp;
    }
  }
}
