namespace SCMLib
{
    /// <summary>
    /// Value names of a managed object's database settings.
    /// </summary>
    public static class RegistryConsts
    {
        public const string REG_VALUE_DB_CONN_STRING = "ConnectionString";
        public const string REG_VALUE_CLEANUP_ENABLED = "CleanupEnabled";
        public const string REG_VALUE_CLEANUP_DAYSNUM = "CleanupDays";
        public const string REG_VALUE_CLEANUP_ROWLIMIT = "CleanupRowLimit";
    }
}
