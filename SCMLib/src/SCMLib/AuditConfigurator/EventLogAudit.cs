namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// Registry places of the event-log settings: the key roots under HKLM of the classic logs and of
    /// the event-tracing channels, and the names of the values a log's key holds.
    /// </summary>
    public static class EventLogAudit
    {
        public const string REG_EVENTLOG_KEY_ROOT = @"SYSTEM\CurrentControlSet\Services\EventLog";
        public const string REG_ETW_KEY_ROOT = @"SOFTWARE\Microsoft\Windows\CurrentVersion\WINEVT\Channels";

        public const string REG_VALUE_MAXSIZE = "MaxSize";
        public const string REG_VALUE_MAXSIZE_HIGHDWORD = "MaxSizeUpper";
        public const string REG_VALUE_RETENTION = "Retention";
        public const string REG_VALUE_AUTOBACKUP = "AutoBackupLogFiles";
        public const string REG_VALUE_ENABLED = "Enabled";
    }
}
