namespace SCMLib.Win32Api
{
    /// <summary>
    /// Names of the privileges the registry access enables.
    /// </summary>
    public static class Privileges
    {
        public const string SE_BACKUP_NAME = "SeBackupPrivilege";
        public const string SE_RESTORE_NAME = "SeRestorePrivilege";
    }
}
