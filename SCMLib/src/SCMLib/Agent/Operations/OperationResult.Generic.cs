/*
 * Typed result whose value is also exposed untyped through ReturnedValue, for callers that only
 * hold the base OperationResult. Because it is Serializable, the whole result serializes only if
 * TResult can.
 */
using System;

namespace SCMLib.Agent.Operations
{
    [Serializable]
    public class OperationResult<TResult> : OperationResult
    {
        private TResult returnedValue;  

        public OperationResult(Guid operationId) : base(operationId)
        {
        }

        public TResult ReturnedValueInternal  
        { 
            get
            {
                return returnedValue; 
            }
           
            set
            {           
                returnedValue = value;
            }
        }

        public override object ReturnedValue
        {
            get
            {
                return ReturnedValueInternal;  
            }
        }
    }
}
