/*
 * Bounded wrapper around HashedQueue that keeps keys in insertion order and limits their number to
 * maxBufferSize. Push makes room for a new key by evicting the oldest one, while Set throws
 * instead when the buffer is full. Updating a key already held never evicts anything and leaves
 * its position unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
	public class HashedBuffer<T, K>
	{
		protected HashedQueue<T, K> queue;

		protected int maxBufferSize;


		public HashedBuffer(int maxBufferSize)
		{
			this.maxBufferSize = maxBufferSize;
			queue = new HashedQueue<T, K>();
		}

		public HashedBuffer(int maxBufferSize, IEqualityComparer<T> comparer)
		{
			this.maxBufferSize = maxBufferSize;
			queue = new HashedQueue<T, K>(comparer);
		}


		public void Push(T key, K value)
		{

			if (!queue.Contains(key) && queue.Count == maxBufferSize)
			{

				// Trims from the front down to maxBufferSize - 1 entries: with a limit of 3
				// holding a, b, c, pushing d drops a and leaves b, c, d.
				ClearByIndex(maxBufferSize - 1);

			}

			queue.Set(key, value);
		}

		public void Set(T key, K value)
		{
			if (!queue.Contains(key) && queue.Count == MaxSize)
			{
				throw new ArgumentException(String.Format(
						"Buffer size {0} is bigger than {1}",
						queue.Count, MaxSize));
			}
			else
			{
				queue.Set(key, value);
			}
		}

		public void Remove(T key)
		{
			queue.Remove(key);
		}

		/// <summary>
		/// Removes the oldest entries until Count is at most newsize.
		/// </summary>
		private void ClearByIndex(int newsize)
		{
			while (queue.Count > newsize)
			{
				queue.Remove(queue.GetFirst());
			}
		}

		public bool Contains(T key)
		{
			return queue.Contains(key);
		}

		public K Get(T key)
		{
			return queue.Get(key);
		}

		public T GetKeyAt(int index)
		{
			return queue.GetKeyAt(index);
		}

		public T GetFirst()
		{
			return queue.GetFirst();
		}

		public T GetLast()
		{
			return queue.GetLast();
		}

		public int Size
		{
			get { return queue.Count; }
		}

		public int MaxSize
		{
			get { return maxBufferSize; }
		}


		/// <summary>
		/// Returns the list built by HashedQueue.GetKeys, with its ordering.
		/// </summary>
		public IEnumerable<T> GetBuffer()
		{
			return queue.GetKeys();
		}

		public void Clear()
		{
			queue.Clear();
		}
	}
}
