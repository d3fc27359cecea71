using System;

namespace SCMLib.Agent.Operations
{
    /// <summary>
    /// The parameter or result type of an operation that takes or gives nothing.
    /// </summary>
    [Serializable]
    public sealed class NotRequired
    {
    }
}
