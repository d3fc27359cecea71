namespace SCMLib.EventAnalysis
{
    /// <summary>
    /// What the security log writes in an event's user or domain field when it has none.
    /// </summary>
    public static class GenericEvent
    {
        public const string DefaultUnknownUser = "-";
    }
}
