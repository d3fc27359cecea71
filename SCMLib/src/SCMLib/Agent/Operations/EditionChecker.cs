/*
 * Returns the agent edition held in Globals.AgentEdition as a successful result; it needs no
 * input.
 */
namespace SCMLib.Agent.Operations
{
    public class EditionChecker : QuickOperation<NotRequired, EditionType>
    {
        public EditionChecker(System.Guid sessionId)
            : base(sessionId)
        {
        }

        protected override OperationResult<EditionType> GetOperationResultInternal()
        {
            return operationResult;
        }

        protected override void PerformInternal(NotRequired param)
        {
            operationResult.ResultStatus = ResultType.Success;
            operationResult.ReturnedValueInternal = Globals.AgentEdition;
        }
    }
}
