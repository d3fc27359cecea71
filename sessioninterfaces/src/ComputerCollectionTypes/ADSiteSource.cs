/*
 * Describes the computers of one Active Directory site, filtered by computer role; names come from
 * AD_Utils.GetSiteComputers.
 */
using System.Collections.Generic;
using System.Text;
using EllaVanLib;

namespace sessioninterfaces.ComputerCollectionTypes
{
    public class ADSiteSource : ADSource
    {
        public ADSiteSource()
        {
        }

        public ADSiteSource(string siteName, ComputerType type)
        {
            Name = siteName;
            this.ComputerType = type;
        }

        public override string ToStringEx()
        {
            // For example, site "Branch" with Workstations gives "Workstations in site Branch".
            return ComputerTypeHelper.GetString(this.ComputerType) + " in site " + Name;
        }

        public override object Clone()
        {
            // The copy keeps the name and role flags, so it compares equal to the original.
            return new ADSiteSource(Name, this.ComputerType);
        }

        public override List<string> GetComputers()
        {
            return AD_Utils.GetSiteComputers(Name, this.ComputerType);
        }

        public override string SourceTypeName
        {
            get { return "Site"; }
        }
    }
}
