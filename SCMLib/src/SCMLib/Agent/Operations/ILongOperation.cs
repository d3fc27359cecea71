namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// An operation that runs on after it was started; its status and result are asked for later.
    /// </summary>
    public interface ILongOperation : IOperation
    {
        OperationStatusType GetOperationStatus();
        void Abort();
    }
}
