/*
 * Snapshots the component selection of clay objects for gumball operations. Each
 * ObjectSelectionState pairs a clay object with two index lists, the document selection from
 * GetSelectionData and the operation selection from GetSelectionSnapshot. The static factories
 * build a dictionary keyed by object Id from a list or from ObjRefs, skipping duplicates and
 * non-clay objects. GetClayObjects turns that dictionary back into a list, and MergeSelectionFrom
 * unions another state's indices into this one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Rhino;
using Rhino.Commands;
using Rhino.Geometry;
using Rhino.DocObjects;
using Rhino.Collections;
using Rhino.Display;
using Clay4Rhino.App;
using Clay4Rhino.DocObjects;
using LocalizationGlobal;
using Clay4Rhino.Commands;
using ClayKernel;

namespace Gumballs
{
    internal class ObjectSelectionState
    {
        internal ObjectSelectionState(ClayObjectBase clayObject)
        {
            this.ClayObjectSelected = clayObject;
            // Only the index lists (Item1) are kept from both selection tuples.
            this.DocumentSelection = clayObject.GetSelectionData().Item1;
            this.OperationSelection = clayObject.GetSelectionSnapshot().Item1;
        }

        internal ClayObjectBase ClayObjectSelected { get; private set; }
        internal List<int> DocumentSelection { get; private set; }
        internal List<int> OperationSelection { get; private set; }

        internal static List<ClayObjectBase> GetClayObjects(Dictionary<Guid, ObjectSelectionState> clayObjectSelections)
        {
            List<ClayObjectBase> clayObjects = new List<ClayObjectBase>();
            // Objects come out in the dictionary's enumeration order.
            foreach (KeyValuePair<Guid, ObjectSelectionState> item in clayObjectSelections)
            {
                clayObjects.Add(item.Value.ClayObjectSelected);
            }
            return clayObjects;
        }

        internal static Dictionary<Guid, ObjectSelectionState> CreateSelectionStates(List<ClayObjectBase> clayObjects)
        {
            Dictionary<Guid, ObjectSelectionState> dict = new Dictionary<Guid, ObjectSelectionState>();
            // A null list yields an empty dictionary rather than failing.
            if (clayObjects != null)
            {
                foreach (ClayObjectBase clayObject in clayObjects)
                {
                    // The first entry for an Id wins; later objects with the same Id are skipped.
                    if (!dict.ContainsKey(clayObject.Id))
                    {
                        ObjectSelectionState sel = new ObjectSelectionState(clayObject);
                        dict.Add(clayObject.Id, sel);
                    }
                }
            }
            return dict;
        }

        internal static Dictionary<Guid, ObjectSelectionState> CreateSelectionStates(ObjRef[] objRefs)
        {
            List<ClayObjectBase> clayObjectBases = new List<ClayObjectBase>();
            HashSet<Guid> guidDict = new HashSet<Guid>();
            // A null array also yields an empty dictionary via the list overload.
            if (objRefs != null)
            {
                foreach (ObjRef item in objRefs)
                {
                    if (!guidDict.Contains(item.ObjectId))
                    {
                        // References to objects that are not clay objects are dropped without
                        // being recorded.
                        if (item.Object() is ClayObjectBase)
                        {
                            guidDict.Add(item.ObjectId);
                            clayObjectBases.Add(item.Object() as ClayObjectBase);
                        }
                    }
                }
            }
            return CreateSelectionStates(clayObjectBases);
        }

        /// <summary>
        /// Unions indices without a check that both states belong to the same object; existing
        /// indices keep their order and new ones are appended, e.g. [1,2] merged with [2,3] becomes
        /// [1,2,3].
        /// </summary>
        internal void MergeSelectionFrom(ObjectSelectionState cos)
        {
            foreach (int i in cos.DocumentSelection)
            {
                if (!DocumentSelection.Contains(i))
                {
                    DocumentSelection.Add(i);
                }
            }
            foreach (int i in cos.OperationSelection)
            {
                if (!OperationSelection.Contains(i))
                {
                    OperationSelection.Add(i);
                }
            }
        }
    }
}
