using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// An output conveyer that stores what is written to it in a file.
    /// </summary>
    public interface IAccumulator<T> : OutputConveyer<T>, IDisposable
    {
        void Init();
        string FileName { get; }
        string FullFileName { get; }
        int Count { get; }
        void WriteRange(IEnumerable<T> list);
        void Close();
    }
}
