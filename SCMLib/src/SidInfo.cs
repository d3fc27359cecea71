/*
 * Builds a SecurityIdentifier from a SidRecord and copies its use and referenced domain name, the
 * latter as AccountName.
 */
using System.Security.Principal;
using SCMLib.ServerAnalysis;

internal struct SidInfo
{
    public SecurityIdentifier Sid;
    public SID_NAME_USE NameUse;
    public string AccountName;

    public SidInfo(SidRecord r)
    {
        Sid = new SecurityIdentifier(r.pSID);
        NameUse = r.use;
        AccountName = r.referencedDomainName;
    }
}
