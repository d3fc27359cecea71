/*
 * Typed layer over Operation. It holds the typed parameter and a result object created with this
 * operation's id. Perform casts the untyped argument to TParam, runs PerformInternal, and turns
 * any exception, a bad cast included, into a Failure result with the exception text.
 */
using System;

namespace SCMLib.Agent.Operations
{
    public abstract class Operation<TParam, TResult> : Operation
    {
        protected TParam param;
        protected OperationResult<TResult> operationResult;

        public Operation(Guid sessionId) : base(sessionId)
        {
            // Perform does not store the parameter here; long operations store it themselves in
            // PerformInternal for their worker.
            param = default(TParam); 
            this.operationResult = new OperationResult<TResult>(operationId);
        }

        protected abstract OperationResult<TResult> GetOperationResultInternal();
  
        abstract protected void PerformInternal(TParam param);

        public override OperationResult GetOperationResult()
        {
            return this.GetOperationResultInternal();
        }

        public TParam Param
        {
            get
            {
                return param;
            }
        }

        public override void Perform(object param)
        {
            try
            {
                this.PerformInternal((TParam)param);
            } 
            catch(Exception ex)
            {
              // Quick operations rely on this catch to report errors they do not handle
              // themselves.
              operationResult.ResultStatus = ResultType.Failure; 
              operationResult.ResultExceptionString = (ex).ToString(); 
            } 
       }
    }
    
}
