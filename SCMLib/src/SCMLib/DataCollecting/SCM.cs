namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Names shared by the snapshot records.
    /// </summary>
    public static class SCM
    {
        /// <summary>
        /// Key property of a registry record: the key's path.
        /// </summary>
        public const string PRIMARY_KEY_PROPERTY = "Path";
    }
}
