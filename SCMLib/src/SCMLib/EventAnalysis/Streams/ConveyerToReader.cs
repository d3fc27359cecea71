/*
 * Presents an InputConveyer as an IReader, where MoveNext succeeds while Read returns non-null
 * values. GetEnumerator resets the shared source and wraps it again, so every enumerator drains
 * the same conveyer from its start.
 */
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
	public class ConveyerToReader<T> : IReader<T>
	{
		private InputConveyer<T> source;
		private T current;

		public ConveyerToReader(InputConveyer<T> input)
		{
			this.source = input;
		}

		public IEnumerator<T> GetEnumerator()
		{
			source.Reset();
			return new ConveyerToReader<T>(source);
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			source.Reset();
			return new ConveyerToReader<T>(source);
		}

		public T Current
		{
			get { return current; }
		}

		public void Dispose()
		{
		}

		object IEnumerator.Current
		{
			get { return current; }
		}

		public bool MoveNext()
		{
			T t = source.Read();
			// After the end, Current still holds the last element that was read.
			if (null != t)
			{
				current = t;
				return true;
			}
			return false;
		}

		public void Reset()
		{
		}
	}
}
