/*
 * Keeps items in a doubly linked ring with a movable head. This lets the sequence start at a
 * chosen item, or be reversed, without copying the items. Every walk starts at head and stops on
 * the First or Last flag, and uses the shared current cursor. Most walks reset that cursor to
 * null, so Actual falls back to head; ToList instead leaves it on the last item.
 */
using System;
using System.Collections.Generic;

namespace Utils
{
	/// <summary>
	/// Doubly linked ring whose head node is flagged First and its tail node Last; traversal
	/// stops on those flags, not on null.
	/// </summary>
	public class CircularList<T>
	{

		public CircularList()
		{
			this.head = null;
			this.tail = null;
			this.count = 0;
			
		}
		public CircularList(IEnumerable<T> list)
		{
			IEnumerator<T> enumerator = list.GetEnumerator();
			try
			{
				while (enumerator.MoveNext())
				{
					CircularList<T>.Node<T> node = new CircularList<T>.Node<T>(enumerator.Current);
					if (this.head == null)
					{
						this.head = (this.tail = node);
						this.head.First = true;
						this.head.Last = true;
						this.head.Next = this.head;
						this.current = this.head;
					}
					else
					{
						this.tail.Next = node;
						node.Previous = this.tail;
						node.Next = this.head;
						this.tail.Last = false;
						this.tail = node;
						node.Last = true;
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
			if (this.head != null)
			{
				// The head's back link is set only after the loop, once the final tail is known;
				// with a single item the head links to itself in both directions.
				this.head.Previous = this.tail;
			}
		}
		public int Count
		{
			get
			{
				return count;
			}
			// The setter changes only the stored number, not the nodes, and both ToList and
			// FindByIndex rely on that number.
			set
			{
				count = value;
			}
		}
		public T Actual()
		{
			if (current == null)
			{
				current = head;
			}
			return current.item;
		}
		
		/// <summary>
		/// The head stays first while the nodes after it are reversed by swapping each node's
		/// links. Traced for A, B, C: the order becomes A, C, B, and B is the new tail.
		/// </summary>
		public void ReverseDirection()
		{
			tail.Last = false;
			current = head;
			head.Next = head.Previous;
			head.Previous = null;
			current = head.Next;
			while (current.Previous.First == false)
			{
				CircularList<T>.Node<T> next = current.Previous;
				current.Previous = current.Next;
				current.Next = next;
				current = current.Next;
			}
			head.Previous = current;
			current.Previous = current.Next;
			current.Next = head;
			tail = current;
			current.Last = true;
			current = null;
		}
		public  List<T> ToList()
		{
			if (count == 0)
			{
				return new List<T>();
			}
			List<T> list = new List<T>();
			current = head;
			while (!current.Last)
			{
				list.Add(current.item);
				current = current.Next;
			}
			list.Add(current.item);
			return list;
		}
		public bool SetFirst(T val)
		{
			bool result = false;
			current = head;
			do
			{
				if (current.item.Equals(val))
				{
					head.First = false;
					tail.Last = false;
					// Rotation needs no relinking: the first node equal to val becomes head and
					// its predecessor becomes tail. With no match the ring is unchanged and false
					// is returned.
					head = current;
					current.First = true;
					tail = current.Previous;
					tail.Last = true;
					result = true;
					break;
				}
				current = current.Next;
			}
			while (!current.First);
			current = null;
			return result;
		}
		public bool FindByIndex(int index, out T val)
		{
			val = default(T);
			bool result;
			// A negative index is not rejected and would loop past the count.
			if (index >= this.count)
			{
				result = false;
			}
			else
			{
				int position = 0;
				current = head;
				// Follows index Next links from head, so index 2 yields the third item.
				while (position != index)
				{
					position++;
					current = current.Next;
				}
				val = current.item;
				current = null;
				result = true;
			}
			return result;
		}
		public T GetFirstValue()
		{
			return head.item;
		}
		class Node<T1>
		{
			public Node(T1 item)
			{
				this.item = item;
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

		
		Node<T> head;	
		Node<T> tail;
		Node<T> current;
		
	}
}
