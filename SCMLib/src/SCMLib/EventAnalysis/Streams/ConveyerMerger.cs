/*
 * Merges several input conveyers into one stream that returns the smallest pending element each
 * time. Init reads one head element from each input, maps it to its source in currents, and sorts
 * the heads with the comparer or the default ordering. Each Read removes the smallest head and
 * reads that source's next element to take its place. The merged output is fully ordered only if
 * each input is itself ordered.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
	public class ConveyerMerger<T> : InputConveyer<T>
	{
		private ICollection<InputConveyer<T>> inputs;
		private Dictionary<T, InputConveyer<T>> currents;
		private List<T> currentKeys;
		private IComparer<T> comparer;
		private T current;
		private bool ready = false;

		public ConveyerMerger(ICollection<InputConveyer<T>> inputList, IComparer<T> comparer)
			: this(inputList)
		{
			this.comparer = comparer;
		}

		public ConveyerMerger(ICollection<InputConveyer<T>> inputList)
		{
			this.inputs = inputList;
			currents = new Dictionary<T, InputConveyer<T>>(inputList.Count);
			currentKeys = new List<T>(inputList.Count);
		}

		public void Init()
		{
			if (ready)
				return;
			T t;
			InputConveyer<T> in_conv = null;
			foreach (InputConveyer<T> input in inputs)
			{
				in_conv = input;
				t = in_conv.Read();
				// A null head means the input is already empty, so it takes no part in the merge.
				if (null == t)
					continue;
				currentKeys.Add(t);
				// Heads are dictionary keys, so two inputs whose current heads are equal make Add
				// throw ArgumentException.
				currents.Add(t, in_conv);
			}
			if (null != comparer)
				currentKeys.Sort(comparer);
			else
				currentKeys.Sort();

			ready = true;
		}

		public T Read()
		{
			Init();

			current = default(T);
			if (currentKeys.Count > 0)
			{
				current = currentKeys[0];
				// Example: heads 3 from A and 7 from B; Read returns 3, reads A's next value 5,
				// and the keys become 5, 7.
				currentKeys.RemoveAt(0);

				InputConveyer<T> conv = currents[current];
				T t = conv.Read();
				if (null != t)
				{
					currentKeys.Add(t);
					if (null != comparer)
						currentKeys.Sort(comparer);
					else
						currentKeys.Sort();
					currents.Remove(current);
					currents.Add(t, conv);
				}
			}
			// Once all inputs are drained this returns default(T), which downstream readers take
			// as the end of the stream.
			return current;
		}

		public void Reset()
		{
			foreach (InputConveyer<T> input in inputs)
			{
				input.Reset();
			}

			currents.Clear();
			currentKeys.Clear();
			ready = false;
		}

		public virtual void Close()
		{
		}

		/// <summary>
		/// Close does nothing by itself; this helper closes every input and lets Init read fresh
		/// heads afterwards.
		/// </summary>
		protected void CloseInputCoveyers()
		{
			foreach (InputConveyer<T> input in inputs)
			{
				input.Close();
			}

			ready = false;
		}
	}
}
