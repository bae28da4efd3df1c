using System;
using System.Collections.Generic;

namespace Utils
{
	/// <summary>
	/// Doubly linked ring where "last" is the head node (flagged First) and "lastNode" the tail
	/// (flagged Last); traversal stops on those flags, not on null.
	/// </summary>
	public class CircularList<T>
	{

		public CircularList()
		{
			this.last = null;
			this.lastNode = null;
			this.count = 0;
			
		}
		public CircularList(IEnumerable<T> list)
		{
			IEnumerator<T> enumerator = list.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					CircularList<T>.Node<T> circularNode = new CircularList<T>.Node<T>(enumerator.Current);
					bool flag = this.last == null;
					if (flag)
					{
						// The first node is both head and tail until a second item arrives.
						this.last = (this.lastNode = circularNode);
						this.last.First = true;
						this.last.Last = true;
						this.last.Next = this.last;
						this.actual = this.last;
					}
					else
					{
						this.lastNode.Next = circularNode;
						circularNode.Previous = this.lastNode;
						// Each new tail points forward to the head so the ring stays closed while
						// building.
						circularNode.Next = this.last;
						this.lastNode.Last = false;
						this.lastNode = circularNode;
						circularNode.Last = true;
					}
					this.count = this.count + 1;
				}
			}
			finally
			{
				if (enumerator != null)
				{
					enumerator.Dispose();
				}
			}
			if (this.last != null)
			{
				// Closes the backward link from head to tail once all items are added; an empty
				// source leaves both null.
				this.last.Previous = this.lastNode;
			}
		}
		public int Count
		{
			get
			{
				return count;
			}
			set
			{
				count = value;
			}
		}
		/// <summary>
		/// Returns the cursor item, resetting to the head when the cursor is clear; throws on an
		/// empty list.
		/// </summary>
		public T Actual()
		{
			if (actual == null)
			{
				actual = last;
			}
			return actual.item;
		}
		
		/// <summary>
		/// Reverses links in place keeping the same head, so order A,B,C becomes A,C,B;
		/// head.Previous is cleared first so the walk stops at the node after the head.
		/// </summary>
		public void ReverseDirection()
		{
			lastNode.Last = false;
			actual = last;
			last.Next = last.Previous;
			last.Previous = null;
			actual = last.Next;
			while (actual.Previous.First == false)
			{
				CircularList<T>.Node<T> next = actual.Previous;
				actual.Previous = actual.Next;
				actual.Next = next;
				actual = actual.Next;
			}
			last.Previous = actual;
			actual.Previous = actual.Next;
			actual.Next = last;
			lastNode = actual;
			actual.Last = true;
			// Clears the cursor so the next Actual starts from the head.
			actual = null;
		}
		public  List<T> ToList()
		{
			if (count == 0)
			{
				return new List<T>();
			}
			List<T> list = new List<T>();
			actual = last;
			// Walks from head to the node flagged Last, so the result has exactly one entry per
			// node.
			while (!actual.Last)
			{
				list.Add(actual.item);
				actual = actual.Next;
			}
			list.Add(actual.item);
			return list;
		}
		/// <summary>
		/// Rotates the ring so the first item equal to val becomes the head, with its previous node
		/// as the new tail; returns false and leaves order unchanged if not found.
		/// </summary>
		public bool SetFirst(T val)
		{
			bool result = false;
			actual = last;
			do
			{
				bool flag = actual.item.Equals(val);
				if (flag)
				{
					last.First = false;
					lastNode.Last = false;
					last = actual;
					actual.First = true;
					lastNode = actual.Previous;
					lastNode.Last = true;
					result = true;
					break;
				}
				actual = actual.Next;
			}
			while (!actual.First);
			actual = null;
			return result;
		}
		public bool FindByIndex(int p, out T val)
		{
			val = default(T);
			bool result;
			// Negative p is not rejected and would loop past the count.
			if (p >= this.count)
			{
				result = false;
			}
			else
			{
				int num = 0;
				actual = last;
				while (num != p)
				{
					num++;
					actual = actual.Next;
				}
				val = actual.item;
				actual = null;
				result = true;
			}
			return result;
		}
		public T GetFirstValue()
		{
			return last.item;
		}
		class Node<T1>
		{
			public Node(T1 d)
			{
				item = d;
				First = false;
				Last = false;
				Next = null;
				Previous = null;
			}
			public  T1 item { get; }

			public bool First
			{
				get;
				set;
			}

			public bool Last
			{
				get;
				set;
			}

			public  Node<T1> Next
			{
				get;
				set;
			}

			public  Node<T1> Previous
			{
				get;
				set;
			}
		}
		int count;

		
		Node<T> last;	
		Node<T> lastNode;
		Node<T> actual;
		
	}
}
