/*
 * Filter that holds up to bufferSize items in a HashedBuffer, in arrival order, before passing
 * them on. Subclasses decide in Put how an item enters the buffer, for example by merging it with
 * an equal item already held. On the input side Read refills the buffer from Input and returns the
 * oldest item. On the output side Write sends the oldest item to Output once the buffer is full,
 * and Flush drains the rest.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
	public abstract class FilterWithHashedBuffer<T, K> : Filter<T>
	{
		private readonly HashedBuffer<T, K> buffer;
		readonly protected int bufferSize;
		private IEqualityComparer<T> keycomparer;
		protected IReader<T> source;

		public FilterWithHashedBuffer(int bufferSize)
		{
			this.bufferSize = bufferSize;
			buffer = new HashedBuffer<T, K>(bufferSize);
		}

		public FilterWithHashedBuffer(int bufferSize, IEqualityComparer<T> comparer)
		{
			this.bufferSize = bufferSize;
			this.keycomparer = comparer;
			buffer = new HashedBuffer<T, K>(bufferSize, comparer);
		}

		protected abstract void Put(T t);

		public HashedBuffer<T, K> Buffer
		{
			get { return buffer; }
		}

		public int MaxSize
		{
			get { return bufferSize; }
		}

		protected override T Read()
		{
			FillBuffer();
			// An empty buffer after refilling means the input has ended; default(T) passes that
			// end on.
			if (buffer.Size == 0)
				return default(T);
			T key = buffer.GetFirst();
			buffer.Remove(key);
			return key;
		}

		protected override void Write(T t)
		{
			// Example: bufferSize 2 holding a and b; writing c sends a to Output, then Put(c) adds
			// c.
			if (buffer.Size == MaxSize)
			{
				T key = buffer.GetFirst();
				buffer.Remove(key);
				Output.Write(key);
			}
			Put(t);
		}


		private void FillBuffer()
		{

			// Stops when the buffer is full or Input returns null; if Put merges an item without
			// growing the buffer, reading simply continues.
			while (buffer.Size != buffer.MaxSize)
			{
				T t = Input.Read();
				if (null == t)
					break;
				Put(t);
			}
		}

		protected override void Flush()
		{
			while (buffer.Size != 0)
			{
				T key = buffer.GetFirst();
				buffer.Remove(key);
				Output.Write(key);
			}
			Output.Flush();
		}

		protected override void Reset()
		{
			buffer.Clear();
		}

	}
}
