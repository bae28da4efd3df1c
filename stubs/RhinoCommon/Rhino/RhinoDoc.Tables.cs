// Stand-in for RhinoCommon (Rhino's SDK, not served): the document's layer and material tables and
// its default object attributes.
using Rhino.DocObjects;
using Rhino.DocObjects.Tables;

namespace Rhino
{
  public sealed partial class RhinoDoc
  {
    public LayerTable Layers { get; } = new LayerTable();
    public MaterialTable Materials { get; } = new MaterialTable();
    /// <summary>True when the document has changed since it was last saved; the host asks before closing.</summary>
    public bool Modified { get; set; }
    /// <summary>Attributes for a new object: on the current layer, the first one here.</summary>
    public ObjectAttributes CreateDefaultAttributes() => new ObjectAttributes { LayerIndex = 0 };
  }
}
