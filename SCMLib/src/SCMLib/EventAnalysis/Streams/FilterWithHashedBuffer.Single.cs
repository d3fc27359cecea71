using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A hashed-buffer filter whose items are their own keys.
    /// </summary>
    public abstract class FilterWithHashedBuffer<T> : FilterWithHashedBuffer<T, T>
    {
        protected FilterWithHashedBuffer(int bufferSize)
            : base(bufferSize)
        {
        }

        protected FilterWithHashedBuffer(int bufferSize, IEqualityComparer<T> comparer)
            : base(bufferSize, comparer)
        {
        }
    }
}
