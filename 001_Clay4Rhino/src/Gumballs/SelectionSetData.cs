/*
 * A selection state that also carries a settable name, so it can be stored and shown as a named
 * selection set.
 */
using ClayKernel;

namespace Gumballs
{
    internal class SelectionSetData : SelectionState
    {
        private string _name;

        internal SelectionSetData(string name, SelectionMode mode) : base(mode)
        {
            Name = name;
        }

        internal string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// Returns true when every entry in indicesById has a zero count, and also when there are
        /// no entries at all.
        /// </summary>
        internal bool IsEmpty()
        {
            foreach (var entry in indicesById)
            {
                if (entry.Value.Count > 0)
                    return false;
            }

            return true;
        }
    }
}
