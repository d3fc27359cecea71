namespace SCMLib.Agent
{
    /// <summary>
    /// How an operation ended.
    /// </summary>
    public enum ResultType
    {
        Success,
        Failure
    }
}
