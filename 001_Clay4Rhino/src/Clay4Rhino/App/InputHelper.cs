using System.Windows.Forms;

namespace Clay4Rhino.App
{
    /// <summary>
    /// Facts about the user's input devices.
    /// </summary>
    internal static class InputHelper
    {
        /// <summary>
        /// A wheel mouse points to modelling; without one (a pen or a touch pad) drawing fits better.
        /// </summary>
        internal static bool IsMouseWheelPresent()
        {
            return SystemInformation.MouseWheelPresent;
        }
    }
}
