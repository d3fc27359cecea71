namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A stream of items read one at a time; Read gives null (default) at the end.
    /// </summary>
    public interface InputConveyer<T>
    {
        T Read();
        void Reset();
        void Close();
    }
}
