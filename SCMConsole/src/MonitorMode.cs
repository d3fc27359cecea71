/// <summary>
/// How the scheduled run monitors the servers: not yet started, the full run (snapshot, compare,
/// report) or keeping the archive only.
/// </summary>
public enum MonitorMode
{
    None,
    F,
    ArchiveOnly
}
