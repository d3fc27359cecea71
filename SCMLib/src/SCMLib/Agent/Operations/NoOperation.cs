/*
 * Does nothing and reports Success without a returned value.
 */
namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// PerformInternal only marks the inherited result as Success and leaves its returned value
    /// unset, and GetOperationResultInternal hands back that same result object.
    /// </summary>
    public class NoOperation : QuickOperation<NotRequired, NotRequired>
    {
        public NoOperation(System.Guid sessionId)
            : base(sessionId)
        {
        }

        protected override OperationResult<NotRequired> GetOperationResultInternal()
        {
            // No status check is needed here, because all the work is done inside PerformInternal.
            return operationResult; 
        }

        protected override void PerformInternal(NotRequired param)
        {
            // No operation.
            this.operationResult.ResultStatus = ResultType.Success;
        }
    }
}
