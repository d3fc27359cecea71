using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A source of items read by enumeration; enumerating it again starts a new pass.
    /// </summary>
    public interface IReader<T> : IEnumerator<T>, IEnumerable<T>
    {
    }
}
