using Gumballs;

namespace Clay4Rhino.App
{
    /// <summary>
    /// the clay status is the class holding the current state of the clay command
    /// </summary>
    public static class ClayStatus
    {
        /// <summary>
        /// Gets whether the selection callback is active.
        /// </summary>
        public static bool IsSubDEnabled()
        {
            // This reads IsActive, which is not the IsSelectionActive flag that PickObjects
            // toggles.
            return SelectionCallback.Instance.IsActive;
        }
    }
}
