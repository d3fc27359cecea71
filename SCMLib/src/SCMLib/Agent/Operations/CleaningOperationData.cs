/*
 * Frees what a finished operation left on the agent: the handler forgets the operation and the
 * session deletes the operation's data folder. An id the agent does not know (the client sends an
 * empty id when the start failed) leaves nothing to free and still succeeds.
 */
using System;

namespace SCMLib.Agent.Operations
{
    public class CleaningOperationData : QuickOperation<Guid, NotRequired>, IOpManagement
    {
        private Impl.MessageHandler msgHandler;

        public CleaningOperationData(Guid sessionId)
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
            msgHandler.RemoveOperation(param);
            AgentSession session = msgHandler.GetAgentSessionById(sessionId);
            if (session == null)
            {
                operationResult.ResultStatus = ResultType.Failure;
                operationResult.ResultExceptionString = (new Exception(Localization.Messages.SessionNotExists)).ToString();
                return;
            }
            session.DeleteOperationResult(param);
            operationResult.ResultStatus = ResultType.Success;
        }
    }
}
