/*
 * Resolves a SecurityIdentifier to its NTAccount name string through SecurityIdentifier.Translate.
 */
using System.Security.Principal;
using SCMLib.DataCollecting;

internal sealed class SidNameResolver : IIdentityTranslator
{
    public string Sid2Name(SecurityIdentifier sid)
    {
        return sid.Translate(typeof(NTAccount)).Value;
    }
}
