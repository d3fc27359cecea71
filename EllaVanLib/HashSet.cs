namespace EllaVanLib
{
    /// <summary>
    /// Set of distinct items (the library's name for the framework set).
    /// </summary>
    public class HashSet<T> : System.Collections.Generic.HashSet<T>
    {
        public HashSet()
        {
        }

        public HashSet(System.Collections.Generic.IEqualityComparer<T> comparer)
            : base(comparer)
        {
        }
    }
}
