using IXVANOR.UI;

namespace Gumballs
{
    /// <summary>The selection callback's pick settings: the licence the clay tools run under.</summary>
    internal struct SelectionState2
    {
        /// <summary>True only when the subdivision tools are licensed without restriction.</summary>
        internal bool CheckLicenseString()
        {
            return !LicenseChecks.SubdivisionChecks.IsRestricted();
        }
    }
}
