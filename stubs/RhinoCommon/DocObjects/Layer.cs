// Stand-in for RhinoCommon (Rhino's SDK, not served): the document's layers, materials and named
// construction planes. A document opens with one layer, "Default".
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using Rhino.Geometry;

namespace Rhino.DocObjects
{
  public class Layer
  {
    public string Name { get; set; }
    public int Index { get; internal set; } = -1;
    public Color Color { get; set; } = Color.Black;
    public bool IsVisible { get; set; } = true;
    public bool IsLocked { get; set; }
    /// <summary>Layers are kept by reference, so a changed layer is already in its table.</summary>
    public bool CommitChanges() => Index >= 0;
  }

  public class Material
  {
    public int Index { get; internal set; } = -1;
    public double Transparency { get; set; }
    /// <summary>Only the host renders the texture; false when the file does not exist.</summary>
    public bool SetBitmapTexture(string filename) => System.IO.File.Exists(filename);
    public bool CommitChanges() => Index >= 0;
  }

  /// <summary>A named construction plane.</summary>
  public class ConstructionPlane
  {
    public Plane Plane { get; set; } = Plane.WorldXY;
    internal ConstructionPlane Duplicate() => (ConstructionPlane)MemberwiseClone();
  }
}

namespace Rhino.DocObjects.Tables
{
  public sealed class LayerTable : IEnumerable<Layer>
  {
    private readonly List<Layer> m_layers = new List<Layer>();
    internal LayerTable() { m_layers.Add(new Layer { Name = "Default", Index = 0 }); }
    public int Count => m_layers.Count;
    public Layer this[int index] => m_layers[index];
    public IEnumerator<Layer> GetEnumerator() => m_layers.GetEnumerator();
    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }

  public sealed class MaterialTable
  {
    private readonly List<Material> m_materials = new List<Material>();
    public Material this[int index] => m_materials[index];
    /// <summary>Adds a default material; its index.</summary>
    public int Add()
    {
      var material = new Material { Index = m_materials.Count };
      m_materials.Add(material);
      return material.Index;
    }
  }
}
