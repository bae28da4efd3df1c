/*
 * Keeps an ordered in-memory list of selection sets. Index-based access either ignores an
 * out-of-range index or returns null for it instead of throwing. The Changed event fires only when
 * RaiseChanged is called, so callers must raise it themselves after editing.
 */
using ClayKernel;
using System;
using System.Collections.Generic;
using System.Linq;
using Clay4Rhino.DocObjects;
using Rhino;
using Rhino.Geometry;
using Rhino.DocObjects;

namespace Gumballs
{
    internal class SelectionCollection
    {
        private List<SelectionSetData> items;

        internal SelectionCollection()
            => items = new List<SelectionSetData>();

        internal event EventHandler Changed;

        /// <summary>
        /// With an empty list IndexOf gives -1 and Count - 1 is also -1, so any set counts as last.
        /// </summary>
        internal bool IsLast(SelectionSetData selectionSet)
            => items.IndexOf(selectionSet) ==
               GetCount() - 1;

        /// <summary>
        /// Counts from one past the current size, so with three sets the placeholder receives 4.
        /// </summary>
        internal string NextDefaultName()
            => string.Format(LocalizationGlobal.Localization.Localize.sSet_0_,
                             items.Count + 1);

        /// <summary>
        /// The index is not used, and subscribers receive null event args.
        /// </summary>
        internal void RaiseChanged(int index)
            => Changed?.Invoke(this, null);

        internal SelectionSetData
            GetAt(int index)
            => index < items.Count &&
               index >= 0
                   ? items.ElementAt(index)
                   : null;

        internal int GetCount()
            => items.Count;

        internal void Clear()
        {
            items.Clear();
        }

        internal void AddItem(
            SelectionSetData item)
            => items.Add(item);

        internal void RemoveAt(int index)
        {
            if (index < items.Count &&
                index >= 0)
                items.RemoveAt(index);
        }

        /// <summary>
        /// Removes only the first matching entry and does nothing if none matches.
        /// </summary>
        internal void Remove(SelectionSetData selectionSet)
            => items.Remove(selectionSet);

        /// <summary>Adds the set unless the collection already holds it.</summary>
        internal void AddSelectionSetMaybe(SelectionSetData selectionSet)
        {
            // Contains uses the type's equality, so a set already present is neither duplicated
            // nor moved.
            if (!items.Contains(selectionSet))
                items.Add(selectionSet);
        }

        /// <summary>
        /// Keeps the recorded set; true when it is the last one, so a new empty set should follow.
        /// </summary>
        internal bool TryToAddSelection(SelectionSetData selectionSet)
        {
            // A set that was already present keeps its position, so this returns false unless it
            // already sat at the end.
            AddSelectionSetMaybe(selectionSet);
            return IsLast(selectionSet);
        }

        internal void SetAt(int index,
                            SelectionSetData item)
        {
            if (index < items.Count &&
                index >= 0) items[index] = item;
        }

        internal void RenameAt(int index,
                               string name)
        {
            if (index < items.Count &&
                index >= 0)
                items[index].Name = name;
        }
    }
}
