using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A source of items read by enumeration.
    /// </summary>
    public interface IReader<T> : IEnumerator<T>
    {
    }
}
