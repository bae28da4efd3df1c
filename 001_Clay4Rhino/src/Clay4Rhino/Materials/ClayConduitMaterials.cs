using System.Drawing;
using Rhino.Display;

namespace Clay4Rhino.Materials
{
    /// <summary>
    /// The materials the display draws faces with: selected faces in the selection colour, the other
    /// faces of a selection in the pre-selection colour, each with its transparency.
    /// </summary>
    public class ClayConduitMaterials
    {
        public ClayConduitMaterials(Color colorOver, Color colorSelected, double transparencyOver, double transparencySelection)
        {
            Selected = new DisplayMaterial(colorSelected, transparencySelection);
            UnSelected = new DisplayMaterial(colorOver, transparencyOver);
        }

        public DisplayMaterial Selected { get; }

        public DisplayMaterial UnSelected { get; }
    }
}
