using IXVANOR.UI;

namespace Clayoo.Definition
{
    public static class ClayObjectProperties
    {
        /// <summary>
        /// The components' licence: valid only when the subdivision tools are not restricted, the
        /// same check the plug-in makes.
        /// </summary>
        public static class LicenseProperties
        {
            public static bool CheckLicense()
            {
                return !LicenseChecks.SubdivisionChecks.IsRestricted();
            }
        }
    }
}
