namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Names of the privileges a snapshot may enable on the audited server.
    /// </summary>
    public static class WellKnownPrivileges
    {
        public const string SeBackupPrivilege = "SeBackupPrivilege";
    }
}
