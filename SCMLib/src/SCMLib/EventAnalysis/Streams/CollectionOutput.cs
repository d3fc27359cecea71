/*
 * Ends an output chain by adding each written item to the given collection; Flush and Reset have
 * nothing to do.
 */
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
	public class CollectionOutput<T> : OutputConveyer<T>
	{
		private ICollection<T> output;

		public CollectionOutput(ICollection<T> output)
		{
			this.output = output;
		}

		public void Write(T t)
		{
			output.Add(t);
		}

		public void Flush()
		{
		}

		public void Reset()
		{
		}
	}
}
