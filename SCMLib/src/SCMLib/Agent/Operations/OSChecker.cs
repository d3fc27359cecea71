/*
 * Returns the Environment.OSVersion object, with its platform and version, as a successful result;
 * it needs no input.
 */
using System;
namespace SCMLib.Agent.Operations
{
    public class OSChecker : QuickOperation<NotRequired, OperatingSystem>
    {
        public OSChecker(System.Guid sessionId)
            : base(sessionId)
        {
        }

        protected override OperationResult<OperatingSystem> GetOperationResultInternal()
        {
            return operationResult;
        }

        protected override void PerformInternal(NotRequired param)
        {
            this.operationResult.ResultStatus = ResultType.Success;
            operationResult.ReturnedValueInternal = Environment.OSVersion; 
        }
    }
}
