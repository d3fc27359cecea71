/*
 * Set built on a Dictionary that maps each value to itself, so Get returns the stored instance
 * equal to a probe under the comparer. For an existing key Put replaces only the stored value, and
 * the dictionary keeps the first key object, which GetCollection returns. Replace removes the
 * entry first, so both key and value become the new instance.
 */
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
	public class HashSet<T>
	{
		protected Dictionary<T, T> table = new Dictionary<T, T>();

		public HashSet()
		{
		}

		public HashSet(IEqualityComparer<T> comparer)
		{
			table = new Dictionary<T, T>(comparer);
		}

		public int Count
		{
			get { return table.Keys.Count; }
		}

		public ICollection<T> GetCollection()
		{
			return table.Keys;
		}

		public void Put(T value)
		{
			table[value] = value;
		}

		public void Put(IEnumerable<T> valueList)
		{
			foreach (T value in valueList)
			{
				Put(value);
			}
		}

		public void Replace(T value)
		{
			table.Remove(value);
			table[value] = value;
		}

		public void Replace(IEnumerable<T> valueList)
		{
			foreach (T value in valueList)
			{
				Replace(value);
			}
		}

		public bool Remove(T value)
		{
			return table.Remove(value);
		}

		public bool Contains(T value)
		{
			// The looked-up value is discarded; only presence matters.
			T t = default(T);
			return table.TryGetValue(value, out t);
		}

		public T Get(T key)
		{
			T t = default(T);
			// A missing key returns default(T).
			table.TryGetValue(key, out t);
			return t;
		}

		public void Clear()
		{
			table.Clear();
		}
	}
}
