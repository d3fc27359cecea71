namespace SCMLib.AuditConfigurator
{
    /// <summary>
    /// Kind of event log: a classic log (EventLog service key) or an event-tracing channel.
    /// </summary>
    public enum LogType
    {
        Classic,
        Etw
    }
}
