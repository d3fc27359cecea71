/*
 * Returns the local computer's NetBIOS name from Environment.MachineName as a successful result;
 * it takes no input.
 */
using System;
namespace SCMLib.Agent.Operations
{
    public class ComputerName : QuickOperation<NotRequired, String>
    {
        public ComputerName(System.Guid sessionId)
            : base(sessionId)
        {
        }

        protected override OperationResult<String> GetOperationResultInternal()
        {
            return operationResult;
        }

        protected override void PerformInternal(NotRequired param)
        {
            operationResult.ResultStatus = ResultType.Success;
            operationResult.ReturnedValueInternal = Environment.MachineName; 
        }
    }
}
