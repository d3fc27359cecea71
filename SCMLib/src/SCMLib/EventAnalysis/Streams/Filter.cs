/*
 * Base for stream filters that can sit on the input side or the output side of a conveyer chain.
 * CreateInputConveyer stores the inner input as Input and returns a conveyer whose Read calls the
 * subclass Read, which pulls from Input. CreateOutputConveyer stores Output and returns a conveyer
 * whose Write calls the subclass Write, which pushes results to Output. Reset on either wrapper
 * resets the inner conveyer, then the filter; Flush flushes the filter before the inner output so
 * that held items reach it first.
 */
namespace SCMLib.EventAnalysis.Streams
{
	public abstract class Filter<T>
	{
		private OutputConveyer<T> outputConv;
		private InputConveyer<T> inputConv;

		protected abstract T Read();

		protected abstract void Write(T t);

		protected abstract void Flush();

		protected abstract void Reset();

		protected virtual OutputConveyer<T> Output
		{
			get { return outputConv; }
			set { this.outputConv = value; }
		}

		protected virtual InputConveyer<T> Input
		{
			get { return inputConv; }
			set { this.inputConv = value; }
		}

		/// <summary>
		/// Each call replaces Input, so one filter instance serves one input chain at a time.
		/// </summary>
		public InputConveyer<T> CreateInputConveyer(InputConveyer<T> input)
		{
			inputConv = input;
			return new FilterInputConveyer<T>(this, input);
		}

		public OutputConveyer<T> CreateOutputConveyer(OutputConveyer<T> output)
		{
			this.outputConv = output;
			return new FilterOutputConveyer<T>(this, output);
		}

		private sealed class FilterInputConveyer<T1> : InputConveyer<T1>
		{
			private Filter<T1> parent;
			protected InputConveyer<T1> innerInput;
			public FilterInputConveyer(Filter<T1> parent, InputConveyer<T1> input)
			{
				this.innerInput = input;
				this.parent = parent;
			}

			public T1 Read()
			{
				return parent.Read();
			}

			public void Reset()
			{
				innerInput.Reset();
				parent.Reset();
			}

			/// <summary>
			/// Only the inner input is closed; the filter itself holds nothing to release.
			/// </summary>
			public void Close()
			{
				innerInput.Close();
			}
		}

		private sealed class FilterOutputConveyer<T1> : OutputConveyer<T1>
		{
			private Filter<T1> parent;
			protected OutputConveyer<T1> innerOutput;

			public FilterOutputConveyer(Filter<T1> parent, OutputConveyer<T1> output)
			{
				this.innerOutput = output;
				this.parent = parent;
			}

			/// <summary>
			/// The filter reaches the same inner output through its Output property and decides
			/// when items go on.
			/// </summary>
			public void Write(T1 t)
			{
				parent.Write(t);
			}

			public void Reset()
			{
				innerOutput.Reset();
				parent.Reset();
			}

			public void Flush()
			{
				parent.Flush();
				innerOutput.Flush();
			}
		}
	}
}
