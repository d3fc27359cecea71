using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// An operation the agent performs for a session.
    /// </summary>
    public interface IOperation
    {
        Guid SessionId { get; }
        Guid OperationId { get; }
        void Perform(object param);
        ReturnedValueType GetReturnedValueType();
        OperationResult GetOperationResult();
    }
}
