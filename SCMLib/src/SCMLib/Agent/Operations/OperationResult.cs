/*
 * Serializable base for results. It holds the operation id, fixed at construction, plus a status
 * and an exception text that operations fill in. The status keeps ResultType's default value until
 * an operation sets it, and the exception text stays null unless a failure records one.
 */
using System;

namespace SCMLib.Agent.Operations
{
    [Serializable]
    public abstract class OperationResult : IOperationResult
    {
        private Guid operationId;
        private ResultType resultStatus;
        private string resultExceptionString;
      
        /// <summary>
        /// Derived classes supply the value; the generic form returns its typed value here.
        /// </summary>
        public abstract object ReturnedValue
        {
          get;
        }

        public OperationResult(Guid operationId)
        {
           this.operationId = operationId; 
        }

        public Guid OperationId
        {
            get
            {
                return operationId; 
            }
        }

        public ResultType ResultStatus
        {
            get 
            { 
                return resultStatus; 
            }
            set
            {
                resultStatus = value; 
            }
        }

        public string ResultExceptionString
        {
            get 
            { 
                return resultExceptionString;
            }

            set 
            { 
                resultExceptionString = value; 
            }
        }        
    }
}
