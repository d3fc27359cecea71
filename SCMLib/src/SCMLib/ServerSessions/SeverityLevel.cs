namespace SCMLib.ServerSessions
{
    /// <summary>
    /// How serious a session error is.
    /// </summary>
    public enum SeverityLevel
    {
        Warning,
        Error
    }
}
