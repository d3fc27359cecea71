namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// State of a long operation.
    /// </summary>
    public enum OperationStatusType
    {
        Running,
        Finished
    }
}
