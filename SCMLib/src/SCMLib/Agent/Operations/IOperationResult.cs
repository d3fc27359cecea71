using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// The outcome of an operation.
    /// </summary>
    public interface IOperationResult
    {
        Guid OperationId { get; }
        ResultType ResultStatus { get; }
        string ResultExceptionString { get; }
        object ReturnedValue { get; }
    }
}
