namespace SCMLib.Impl
{
    /// <summary>
    /// Where the list of collection errors to omit is kept (a file beside the library).
    /// </summary>
    public static class RegCollectentError
    {
        public const string OmitErrors = OmitErrorFilter.OmitErrorListName;
    }
}
