namespace SCMLib.EventAnalysis.Streams
{
    /// <summary>
    /// A filter that passes on only the items for which Filter is true, whether it is read
    /// from or written to.
    /// </summary>
    public abstract class SimpleFilter<T> : Filter<T>
    {
        protected abstract bool Filter(T t);

        protected override T Read()
        {
            T t;
            while ((t = Input.Read()) != null)
            {
                if (Filter(t))
                    return t;
            }
            return default(T);
        }

        protected override void Write(T t)
        {
            if (Filter(t))
                Output.Write(t);
        }
    }
}
