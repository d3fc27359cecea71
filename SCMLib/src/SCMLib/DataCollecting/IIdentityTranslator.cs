using System.Security.Principal;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// Turns a security identifier into an account name (for showing access lists).
    /// </summary>
    public interface IIdentityTranslator
    {
        string Sid2Name(SecurityIdentifier sid);
    }
}
