// Stand-in for the Grasshopper SDK (not served): data trees, lists of goo kept under sorted paths.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Grasshopper.Kernel.Types;

namespace Grasshopper.Kernel.Data
{
  public interface IGH_Structure
  {
    int PathCount { get; }
    int DataCount { get; }
    bool IsEmpty { get; }
    IList<GH_Path> Paths { get; }
    IList get_Branch(int index);
    IEnumerable<IGH_Goo> AllData(bool skipNulls);
    void Clear();
  }

  public class GH_Structure<T> : IGH_Structure where T : IGH_Goo
  {
    private readonly SortedList<GH_Path, List<T>> m_data = new SortedList<GH_Path, List<T>>();

    public int PathCount => m_data.Count;
    public int DataCount => m_data.Values.Sum(b => b.Count);
    /// <summary>True when the tree holds no item, even if it has empty branches.</summary>
    public bool IsEmpty => DataCount == 0;
    public IList<GH_Path> Paths => m_data.Keys;

    public List<T> get_DataList(int index) => m_data.Values[index];
    public List<T> get_Branch(GH_Path path) => m_data.TryGetValue(path, out var branch) ? branch : null;
    IList IGH_Structure.get_Branch(int index) => m_data.Values[index];

    public List<T> EnsurePath(GH_Path path)
    {
      if (!m_data.TryGetValue(path, out var branch)) m_data.Add(path, branch = new List<T>());
      return branch;
    }
    public void Append(T data, GH_Path path) => EnsurePath(path).Add(data);
    public void AppendRange(IEnumerable<T> data, GH_Path path) => EnsurePath(path).AddRange(data);
    public IEnumerable<IGH_Goo> AllData(bool skipNulls) =>
      m_data.Values.SelectMany(b => b).Where(g => !skipNulls || g != null).Cast<IGH_Goo>();
    public void Clear() => m_data.Clear();
  }
}
