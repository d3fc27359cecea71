/*
 * Describes the computers of one Active Directory domain, filtered by computer role, and fetches
 * their names through AD_Utils.GetDomainComputers.
 */
using System.Collections.Generic;
using System.Text;
using EllaVanLib;

namespace sessioninterfaces.ComputerCollectionTypes
{
    public class ADDomainSource : ADSource
    {
        public ADDomainSource()
        {
        }

        public ADDomainSource(string domainName, ComputerType type)
        {
            Name = domainName;
            this.ComputerType = type;
        }

        public override string ToStringEx()
        {
            // For example, domain "corp" with MemberServers gives "Member servers in domain corp".
            return ComputerTypeHelper.GetString(this.ComputerType) + " in domain " + Name;
        }

        public override string SourceTypeName
        {
            get { return "Domain"; }
        }

        public override object Clone()
        {
            // Builds a new instance from the name and role flags, giving an independent copy.
            return new ADDomainSource(Name, this.ComputerType);
        }

        public override List<string> GetComputers()
        {
            return AD_Utils.GetDomainComputers(Name, this.ComputerType);
        }
    }
}
