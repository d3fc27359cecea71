namespace SCMLib
{
    /// <summary>
    /// Files and settings paths of the change database.
    /// </summary>
    public static class FileCollectingConsts
    {
        /// <summary>The script creating the change database's tables and procedures, beside the library.</summary>
        public const string EXECUTED_FILES_LIST_FOR_SCMDB_SCHEMA = "SCMDBSchema.sql";

        /// <summary>Settings key (under the maker's key) that holds each managed object's database settings.</summary>
        public const string OFFICE_REGISTRY_SETTING_PATH = @"SCM\Profiles";
    }
}
