/*
 * Declares private delegate signatures for the main emboss user control; as private nested types,
 * they can be named only by code inside this partial class, including its other partial files.
 */
using System.Drawing;
using System.Windows.Forms;
using DevComponents.DotNetBar;
using RhinoEmboss.UI.Controls;

namespace RhinoEmboss.Commands.Emboss
{
    #region RhinoEmbossMainUserControl

    /// <summary>
    /// RhinoEmboss main user control
    /// </summary>
    public partial class RhinoEmbossMainUserControl : RhinoEmbossUserControl
    {
        #region dialog delegates

        private delegate void EnableMeshVisualizationHandler();
        private delegate void IntValueHandler(int value);
        private delegate void StringValueHandler(string value);
        private delegate void BoolPairHandler(bool value, bool value2);
        /// <summary>
        /// The Color parameter is fully qualified, which matches the System.Drawing using above and
        /// changes nothing.
        /// </summary>
        private delegate void ButtonColorHandler(Button button, System.Drawing.Color color);
        private delegate void BoolValueHandler(bool value);
        /// <summary>
        /// Typed to the DotNetBar ButtonX rather than the Windows Forms Button taken by
        /// ButtonColorHandler.
        /// </summary>
        private delegate void ButtonFlagHandler(ButtonX button, bool value);
        private delegate void BoolTripleHandler(bool enabled, bool undoSelectable, bool redoSelectable);
        #endregion
    }
    #endregion
}
