/*
 * Turns security identifiers into account names through a SidResolver, which is either passed in
 * or built from a list of account servers, and finds a global catalog for a domain.
 */
using System.Collections.Generic;
using System.DirectoryServices.ActiveDirectory;
using System.Security.Principal;
using SCMLib.DataCollecting;

namespace SCMLib.Impl
{
    public class SidTranslator : IIdentityTranslator
    {
        SidResolver sr;
        public SidTranslator(SidResolver sr)
        {
            this.sr = sr;
        }
        public SidTranslator(ICollection<string> accountServers)
        {
            sr = new SidResolver(accountServers);
        }
        public ICollection<string> AccountServers
        {
            get
            {
                // Returns a new list, so changing it does not change the resolver's computers.
                return new List<string>(sr.Computers);
            }
        }
        public SidResolver Resolver
        {
            get
            {
                return sr;
            }
        }
        public string Sid2Name(SecurityIdentifier sid)
        {
            string name;
            // When the resolver cannot name the SID, its string form such as "S-1-5-32-544" is
            // returned instead.
            if (sr.ResolveSid(sid, out name))
                return name;
            return sid.Value;
        }

        public static GlobalCatalog GetGcByDomain(string domainDnsName)
        {
            DirectoryContext ctx = new DirectoryContext(DirectoryContextType.Domain, domainDnsName);
            // The Domain and Forest objects are disposed on return; only the GlobalCatalog found
            // in the domain's forest goes back to the caller.
            using (Domain domain = Domain.GetDomain(ctx))
            using (Forest forest = domain.Forest)
            {
                return forest.FindGlobalCatalog();
            }

        }//GetGcByDomain
    }//public class SidTranslator

}//namespace SCMLib.Impl
