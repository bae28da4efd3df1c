using System.Windows;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using ClayMetrics;
using Rhino.Display;

namespace Gumballs
{  
  class ObjectDisplay
  { 

    MeshDisplayStyle properties;
    MaterialSet materials;

    /// <summary>
    /// Keeps the given style and set by reference, so later edits to them show here.
    /// </summary>
    internal ObjectDisplay(MeshDisplayStyle style, MaterialSet materialSet)
	  { Properties = style;
      Materials = materialSet;      
	  }

    /// <summary>
    /// Style values are duplicated but materials stay shared. source and both its parts must be
    /// non-null.
    /// </summary>
    internal ObjectDisplay(ObjectDisplay source)
    {  
      Properties = new MeshDisplayStyle(source.Properties);
      Materials = new MaterialSet(source.Materials);
    }

    internal MeshDisplayStyle Properties
    {
      get { return properties; }
      set { properties = value; }
    }
    internal MaterialSet Materials
    {
      get { return materials; }
      set { materials = value; }
    }
  }
}
