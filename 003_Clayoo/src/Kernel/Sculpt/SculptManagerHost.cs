using IXVANOR.UI;

namespace Clayoo.Kernel.Sculpt
{
    /// <summary>
    /// Holds the licence manager of the sculpt tools, set once when the plug-in loads.
    /// </summary>
    internal class SculptManagerHost
    {
        internal static SculptManagerHost Instance { get; } = new SculptManagerHost();

        internal LicenseManager Manager { get; set; }
    }
}
