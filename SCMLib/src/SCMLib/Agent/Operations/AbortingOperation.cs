/*
 * Aborts a long operation, found by its id through the message handler, that the client gave up
 * waiting for. An unknown id is a Failure.
 */
using System;

namespace SCMLib.Agent.Operations
{
    public class AbortingOperation : QuickOperation<Guid, NotRequired>, IOpManagement
    {
        private Impl.MessageHandler msgHandler;

        public AbortingOperation(Guid sessionId)
            : base(sessionId)
        {
        }

        public Impl.MessageHandler MessageHandler
        {
            get { return msgHandler; }
            set { msgHandler = value; }
        }

        protected override OperationResult<NotRequired> GetOperationResultInternal()
        {
            return operationResult;
        }

        protected override void PerformInternal(Guid param)
        {
            ILongOperation op = msgHandler.GetOperation(param);
            if (op == null)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultExceptionString = (new ArgumentOutOfRangeException("There's no operation with the id " + param)).ToString();
                return;
            }
            if (op.GetOperationStatus() != OperationStatusType.Finished)
            {
                op.Abort();
            }
            operationResult.ResultStatus = ResultType.Success;
        }
    }
}
