using System.Collections.Generic;

namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// Reads an enumerator as an input conveyer: Read gives the next item, default at the end.
    /// </summary>
    public class ReaderToConveyer<T> : InputConveyer<T>
    {
        private IEnumerator<T> reader;

        public ReaderToConveyer(IEnumerator<T> reader)
        {
            this.reader = reader;
        }

        public T Read()
        {
            if (reader.MoveNext())
                return reader.Current;
            return default(T);
        }

        public void Reset()
        {
            reader.Reset();
        }

        public void Close()
        {
            reader.Dispose();
        }
    }
}
