namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// An operation that works on the agent's own state (sessions, other operations) and so is
    /// given the message handler before it is performed.
    /// </summary>
    public interface IOpManagement
    {
        Impl.MessageHandler MessageHandler { get; set; }
    }
}
