/*
 * Ends an agent session on request by looking up the session under this operation's session id
 * through the assigned message handler and disposing it. When no session has that id, it records a
 * failure instead. MessageHandler must be set before Perform runs.
 */
using System;

namespace SCMLib.Agent.Operations
{
    public class ClosingSession : QuickOperation<NotRequired, NotRequired>, IOpManagement
    {
        public ClosingSession(System.Guid sessionId)
            : base(sessionId)
        {
        }

        private Impl.MessageHandler MessageHandlerinternal;

        public Impl.MessageHandler MessageHandler
        {
            get => this.MessageHandlerinternal;

            set => this.MessageHandlerinternal = value;
        }

        protected override OperationResult<NotRequired> GetOperationResultInternal()
        {
            return operationResult;
        }

        protected override void PerformInternal(NotRequired param)
        {
            // If the handler was never assigned, this line throws, and the base Perform catches
            // that and records Failure with the exception text.
            var session = this.MessageHandlerinternal.GetAgentSessionById(this.sessionId);
            if (session == null)
            {
                this.operationResult.ResultStatus = ResultType.Failure;
                this.operationResult.ResultExceptionString = (new Exception(Localization.Messages.SessionNotExists)).ToString(); 
                return;
            }
            else
            {
                session.Dispose();
            }
        }
    }
}
