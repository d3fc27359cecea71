namespace SCMLib.Impl
{
    /// <summary>
    /// The stages of a server's collection whose concurrency and time are limited.
    /// </summary>
    public enum Section
    {
        AgentMode,
        Validation,
        EventCollection,
        ShapshotCollection,
        DataAnalysis
    }

    /// <summary>
    /// Is told when a collection thread enters and leaves a stage.
    /// </summary>
    public interface ISectionTracker
    {
        void EnterSection(Section s);
        void ExitSection(Section s);
    }
}
