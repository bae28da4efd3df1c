/*
 * Grows or combines arrays. The copying helpers build and return a new array and leave the
 * caller's reference unchanged.
 */
using System;

namespace Utils
{
	public static class ArrayTools
	{
		public static void AddItemToArrayAlloc2<T>(ref T[] array, T item)
		{
			int n = array.Length;
			// Doubling keeps the old items and stores the new one at the old length. For example,
			// a 4-item array becomes 8 long, the item goes to index 4, and indices 5 to 7 hold
			// default values.
			Array.Resize(ref array, array.Length * 2);
			array[n] = item;
		}
		public static T[] AddItemArray<T>(ref T[] array, T[] newItems) // takes array as referense and the items, returns newly created array of array + new items
		{
			// A null array returns newItems itself rather than a copy of it.
			T[] result = ((array == null) ?  newItems : new T[array.Length + newItems.Length]);
			
			if (array != null)
			{
				int i = 0;
				for (; i < array.Length; i++)
				{
					result[i] = array[i]; 
				}
				for (int j = 0; j < newItems.Length; j++) 
				{
					result[i] = newItems[j];
					i++;
				}
			}
			return result;
		}
		internal static T[] AppendItem<T>(ref T[] array, T item)
		{
			T[] result;
			if (array == null)
			{
				result = new T[] { item };
			}
			else
			{
				result = new T[array.Length + 1];
				int i = 0;
				for (; i < array.Length; i++)
				{
					result[i] = array[i];
				}
				result[i] = item;
			}
			return result;
		}
	}
}
