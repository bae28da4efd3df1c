// Stand-in for the Grasshopper SDK (not served): the path of a branch in a data tree, {0;1;2}.
using System;
using System.Linq;

namespace Grasshopper.Kernel.Data
{
  public sealed class GH_Path : IComparable<GH_Path>, IEquatable<GH_Path>
  {
    private readonly int[] m_indices;

    public GH_Path(params int[] args) { m_indices = args == null || args.Length == 0 ? new[] { 0 } : (int[])args.Clone(); }
    public GH_Path(GH_Path other) : this(other.m_indices) { }

    public int[] Indices => (int[])m_indices.Clone();
    public int Length => m_indices.Length;
    public int this[int index] => m_indices[index];
    public GH_Path AppendElement(int element) => new GH_Path(m_indices.Concat(new[] { element }).ToArray());

    public int CompareTo(GH_Path other)
    {
      for (int i = 0; i < Math.Min(Length, other.Length); i++)
        if (m_indices[i] != other.m_indices[i]) return m_indices[i].CompareTo(other.m_indices[i]);
      return Length.CompareTo(other.Length);
    }
    public bool Equals(GH_Path other) => other != null && CompareTo(other) == 0;
    public override bool Equals(object obj) => Equals(obj as GH_Path);
    public override int GetHashCode() => m_indices.Aggregate(17, (h, i) => h * 31 + i);
    public override string ToString() => "{" + string.Join(";", m_indices) + "}";
  }
}
