/*
 * Ordered map in which a Dictionary finds each key's node directly and the nodes form a doubly
 * linked list from first, the oldest insertion, to last. Set appends a node for a new key, or
 * updates the value of an existing node in place, so setting a key again never moves it. Remove
 * unlinks a node by joining its neighbours, or moves first or last when the node sits at an end.
 * GetKeyAt walks the list from the front, so its cost grows with the index.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace SCMLib.EventAnalysis.Streams
{
	public class HashedQueue<T, K>
	{
		protected Dictionary<T, LinkedKeyValue> buffer;

		protected LinkedKeyValue first;

		protected LinkedKeyValue last;

		public HashedQueue()
		{
			buffer = new Dictionary<T, LinkedKeyValue>();
		}

		public HashedQueue(IEqualityComparer<T> comparer)
		{
			buffer = new Dictionary<T, LinkedKeyValue>(comparer);
		}

		public void Set(T key, K value)
		{
			LinkedKeyValue t;
			if (buffer.TryGetValue(key, out t))
			{
				t.Value = value;
			}
			else
			{
				t = new LinkedKeyValue(key, value);
				if (null == last)
				{
					first = t;
					last = t;
				}
				else
				{
					last.Next = t;
					t.Previous = last;
					last = t;
				}
			}
			// For an existing key this stores the same node again; for a new key it registers the
			// appended node.
			buffer[key] = t;
		}

		public void Remove(T key)
		{
			LinkedKeyValue kvp;
			if (buffer.TryGetValue(key, out kvp))
			{
				// Example: with a, b, c, removing b sets c.Previous to a and a.Next to c; removing
				// a, which has no Previous, makes b the new first.
				if (kvp.Next == null)
					last = kvp.Previous;
				else
					kvp.Next.Previous = kvp.Previous;
				if (kvp.Previous == null)
					first = kvp.Next;
				else
					kvp.Previous.Next = kvp.Next;
				buffer.Remove(key);
			}
		}

		public bool Contains(T key)
		{
			return buffer.ContainsKey(key);
		}

		/// <summary>
		/// A missing key throws IndexOutOfRangeException rather than returning a default.
		/// </summary>
		public K Get(T key)
		{
			LinkedKeyValue fkvp;
			if (buffer.TryGetValue(key, out fkvp))
				return fkvp.Value;
			else
				throw new IndexOutOfRangeException();
		}


		public T GetKeyAt(int index)
		{
			if (index >= buffer.Count)
			{
				throw new IndexOutOfRangeException();
			}
			// Index 0 is the oldest key; index Count - 1 is the newest.
			LinkedKeyValue l = first;
			for (int i = 0; i != index; i++)
				l = l.Next;
			return l.Key;
		}



		/// <summary>
		/// On an empty queue first is null, so this throws NullReferenceException; GetLast behaves
		/// the same.
		/// </summary>
		public T GetFirst()
		{
			return first.Key;
		}

		public T GetLast()
		{
			return last.Key;
		}

		public int Count
		{
			get { return buffer.Count; }
		}

		public IEnumerable<T> GetKeys()
		{
			// Copies the keys so the queue can change while the caller iterates. The list follows
			// the dictionary's key order, not a walk of the linked list.
			return new List<T>(buffer.Keys);
		}

		public void Clear()
		{
			buffer.Clear();
			first = null;
			last = null;
		}

		/// <summary>
		/// Node of the linked list; its key is fixed at creation, while its value and links can
		/// change.
		/// </summary>
		protected class LinkedKeyValue
		{
			private K value;
			private T key;
			private LinkedKeyValue previous = null;
			private LinkedKeyValue next = null;

			public LinkedKeyValue(T key, K value)
			{
				this.key = key;
				this.value = value;
			}

			public K Value
			{
				get { return value; }
				set { this.value = value; }
			}

			public T Key
			{
				get { return key; }
			}

			public LinkedKeyValue Previous
			{
				get { return previous; }
				set { previous = value; }
			}

			public LinkedKeyValue Next
			{
				get { return next; }
				set { next = value; }
			}
		}
	}
}
