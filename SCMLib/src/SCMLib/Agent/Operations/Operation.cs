/*
 * Base of every agent operation. Each instance gets a fresh operation id and keeps the session id
 * it was created for. Derived classes implement Perform, the returned value type and result
 * retrieval. GetStringFromType and GetInstanceFromTypeName let an operation be named by a type
 * string and then built by reflection.
 */
using System;

namespace SCMLib.Agent.Operations
{
    public abstract class Operation: IOperation
    {
        protected Guid sessionId;
        protected Guid operationId;

        abstract public void Perform(object param);

        abstract public ReturnedValueType GetReturnedValueType();

        abstract public OperationResult GetOperationResult();


        public Operation(Guid sessionId) 
        {
            this.operationId = Guid.NewGuid();
            this.sessionId = sessionId; 
        }

        public Guid SessionId
        {
            get
            {
                return sessionId;             
            }
        }

        public Guid OperationId
        {
            get
            {
                return operationId;             
            }
        }

        /// <summary>
        /// Type.GetType returns null for an unknown name, and CreateInstance then throws. The args
        /// must match a public constructor; for example,
        /// GetInstanceFromTypeName(GetStringFromType&lt;ComputerName&gt;(), sessionId) passes a
        /// Guid to that constructor. A type that is not an Operation makes the cast throw.
        /// </summary>
        static public Operation GetInstanceFromTypeName(string typeName, params object[] args)
        {
            Type type = Type.GetType(typeName); 
            Operation op = (Operation) Activator.CreateInstance(type, args);
            return op; 
        }

        static public string GetStringFromType<T>()
        {
            // FullName has no assembly part, so Type.GetType resolves it only for types in the
            // calling assembly or mscorlib.
            return typeof(T).FullName;
        }

    }

}
