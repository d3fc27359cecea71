/*
 * Combines a list of filters into one filter whose items pass through the filters in list order,
 * both when read and when written. The wrapped conveyers are built lazily at the first Read, Write
 * or Flush and rebuilt after Input or Output is replaced.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;

namespace SCMLib.EventAnalysis.Filters
{
    public class FilterChain<T> : Filter<T>
    {
        private List<Filter<T>> filterList = new List<Filter<T>>();
        private InputConveyer<T> newInput;
        private OutputConveyer<T> newOutput;
        private bool setNext;

        public FilterChain(ICollection<Filter<T>> filters)
        {
            filterList.AddRange(filters);
        }

        public FilterChain(Filter<T> filter)
        {
            filterList.Add(filter);
        }

        protected override InputConveyer<T> Input
        {
            get { return base.Input; }
            set
            {
                base.Input = value;
                setNext = false;
            }
        }

        protected override OutputConveyer<T> Output
        {
            get { return base.Output; }
            set
            {
                base.Output = value;
                setNext = false;
            }
        }

        /// <summary>
        /// On input, the first filter wraps the source and each later one wraps the previous, so
        /// reading pulls through the first filter first. On output, the list is reversed so the
        /// last filter wraps the real output and the first filter is the outermost writer. The
        /// second Reverse restores the list order.
        /// </summary>
        private void LazyBuildUp()
        {
            if (setNext)
            {
                return;
            }
            newInput = base.Input;
            foreach (Filter<T> filter in filterList)
            {
                newInput = filter.CreateInputConveyer(newInput);
            }
            filterList.Reverse();
            newOutput = base.Output;
            foreach (Filter<T> filter in filterList)
            {
                newOutput = filter.CreateOutputConveyer(newOutput);
            }
            filterList.Reverse();
            setNext = true;
        }

        protected override T Read()
        {
            LazyBuildUp();
            return newInput.Read();
        }

        protected override void Write(T t)
        {
            LazyBuildUp();
            newOutput.Write(t);
        }

        protected override void Flush()
        {
            LazyBuildUp();
            newOutput.Flush();
        }

        /// <summary>
        /// Reset does nothing here.
        /// </summary>
        protected override void Reset() { }
    }
}
