// Stand-in for RhinoCommon (Rhino's SDK, not served): the host's toolbar (.rui) files. The host shows
// no toolbars here: it keeps the list of files opened.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rhino.UI
{
  public class ToolbarFile
  {
    private readonly ToolbarFileCollection m_owner;
    internal ToolbarFile(ToolbarFileCollection owner, string path) { m_owner = owner; Path = path; }
    public string Path { get; }
    public string Name => System.IO.Path.GetFileNameWithoutExtension(Path);
    public bool Close(bool prompt) => m_owner.m_files.Remove(this);
  }

  public class ToolbarFileCollection : IEnumerable<ToolbarFile>
  {
    internal readonly List<ToolbarFile> m_files = new List<ToolbarFile>();
    internal ToolbarFileCollection() { }
    /// <summary>Opens the file, or gives the one already open with that path; null when it does not exist.</summary>
    public ToolbarFile Open(string path)
    {
      if (!File.Exists(path)) return null;
      var full = System.IO.Path.GetFullPath(path);
      var file = m_files.Find(f => string.Equals(f.Path, full, System.StringComparison.OrdinalIgnoreCase));
      if (file == null) m_files.Add(file = new ToolbarFile(this, full));
      return file;
    }
    public IEnumerator<ToolbarFile> GetEnumerator() => m_files.ToList().GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
