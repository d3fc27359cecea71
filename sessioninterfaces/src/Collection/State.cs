namespace sessioninterfaces.Collection
{
    /// <summary>
    /// This enum represents current item state.
    /// </summary>
    public enum State
    {
        /// <summary>
        /// Item has been loaded.
        /// </summary>
        Loaded = 0,
        /// <summary>
        /// Item has been changed.
        /// </summary>
        Changed = 1,
        /// <summary>
        /// Item has been removed.
        /// </summary>
        Removed = 2,
        /// <summary>
        /// Item has been added.
        /// </summary>
        Added = 3
    }
}
