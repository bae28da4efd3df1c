/*
 * Records one picked component as its ComponentIndex, the PickContext used for the pick, and
 * whether it was selected. All three are set once in the constructor and are read-only afterwards.
 */
using Rhino.Geometry;
using Rhino.Input.Custom;

namespace Gumballs
{
    class PickedComponent
    {
        ComponentIndex componentIndex;
        PickContext picker;
        bool isSelected;
        /// <summary>
        /// Save the pick for rendering
        /// </summary>
        /// <param name="index"></param>
        /// <param name="picker"></param>
        /// <param name="isSelected"></param>
        internal PickedComponent(ComponentIndex index, PickContext picker, bool isSelected)
        {
            // The setters are private, so a changed pick needs a new PickedComponent.
            ComponentIndex = index;
            Picker = picker;
            IsSelected = isSelected;
        }

        internal ComponentIndex ComponentIndex
        {
            get { return componentIndex; }
            private set
            {
                componentIndex = value;
            }
        }

        internal PickContext Picker
        {
            get { return picker; }
            private set
            {
                picker = value;
            }
        }

        /// <summary>
        /// Returns the flag passed at construction; nothing here updates it if the selection
        /// changes later.
        /// </summary>
        internal bool IsSelected
        {
            get { return isSelected; }
            private set
            {
                isSelected = value;
            }
        }
    }
}
