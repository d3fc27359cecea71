namespace EllaVanLib.DataBase.FS
{
    /// <summary>
    /// The kind of event an event-log entry reports.
    /// </summary>
    public enum EventLogType
    {
        eltNone = 0,
        logOn,
        logOff,
        localuserandgroup,
        msiinstaller
    }
}
