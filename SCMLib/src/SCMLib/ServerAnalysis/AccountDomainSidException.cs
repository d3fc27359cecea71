using System;

namespace SCMLib.ServerAnalysis
{
    /// <summary>
    /// Thrown when nodes are compared by SID and a node's account domain SID is not known.
    /// </summary>
    [Serializable]
    public class AccountDomainSidException : Exception
    {
        public AccountDomainSidException()
            : base("The account domain SID of the server is not known.")
        {
        }
    }
}
