namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A stream of items written one at a time.
    /// </summary>
    public interface OutputConveyer<T>
    {
        void Write(T t);
        void Reset();
        void Flush();
    }
}
