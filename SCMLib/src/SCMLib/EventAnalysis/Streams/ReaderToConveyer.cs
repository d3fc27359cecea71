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

        /// <summary>
        /// Starts a new pass: a reader that is enumerable (IReader) is enumerated again, since
        /// readers such as ChangesFileReader do not rewind on Reset; any other is reset.
        /// </summary>
        public void Reset()
        {
            IEnumerable<T> source = reader as IEnumerable<T>;
            if (source != null)
                reader = source.GetEnumerator();
            else
                reader.Reset();
        }

        public void Close()
        {
            reader.Dispose();
        }
    }
}
