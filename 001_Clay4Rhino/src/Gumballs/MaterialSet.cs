#pragma warning disable

using System.Windows;
using System.Windows.Forms;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using ClayMetrics;
using Rhino.Display;

namespace Gumballs
{
  /// <summary>
  /// The display materials for one object's main, hovered, selected and ghosted states.
  /// </summary>
  class MaterialSet
  {

    DisplayMaterial overMaterial;
    DisplayMaterial selectedMaterial;
    DisplayMaterial ghostedMaterial;
    DisplayMaterial mainMaterial;

    public MaterialSet(DisplayMaterial main, DisplayMaterial over, DisplayMaterial selected
      , DisplayMaterial ghosted)
		{
      OverMaterial = over;
      SelectedMaterial = selected;
      GhostedMaterial = ghosted;
      MainMaterial = main;
		}

    /// <summary>
    /// Shallow copy: both sets refer to the same DisplayMaterial objects, so editing a material's
    /// properties through one set changes the other. source must not be null.
    /// </summary>
    public MaterialSet(MaterialSet source)
    {
      OverMaterial = source.OverMaterial;
      SelectedMaterial = source.SelectedMaterial;
      GhostedMaterial = source.GhostedMaterial;
      MainMaterial = source.MainMaterial;
    }

    public DisplayMaterial OverMaterial
    {
      get { return overMaterial; }
      set { overMaterial = value; }
    }

    public DisplayMaterial SelectedMaterial
    {
      get { return selectedMaterial; }
      set { selectedMaterial = value; }
    }

    public DisplayMaterial GhostedMaterial
    {
      get { return ghostedMaterial; }
      set { ghostedMaterial = value; }
    }

    public DisplayMaterial MainMaterial
    {
      get { return mainMaterial; }
      set { mainMaterial = value; }
    }

  }
}
