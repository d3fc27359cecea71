using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// Base of the operations that run on a worker after Perform returns.
    /// </summary>
    public abstract class LongOperation<TParam, TResult> : Operation<TParam, TResult>, ILongOperation
    {
        protected LongOperation(Guid sessionId)
            : base(sessionId)
        {
        }

        public abstract OperationStatusType GetOperationStatus();

        public abstract void Abort();
    }
}
