/*
 * Omits properties from changes according to the rules for the product version the data was
 * upgraded from. The rules come from the embedded omitupgrade XML resource and are indexed by
 * every version each action lists. The constructor picks the action for the given version.
 */
using System;
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using EllaVanLib.DataBase.SC;

namespace SCMLib.Impl
{
    public class OmitUpgradeFilter : AlteringFilter<ExtChange>
    {
        UpgradeAction upgradeFilters;

        public OmitUpgradeFilter(Version from)
        {
            InitFilters();
            upgradeFilters = new UpgradeAction();
            // TryGetValue sets upgradeFilters to null when the version has no action, and Mangle
            // then passes every change through.
            upgradeFiltersMap.TryGetValue(from, out upgradeFilters);
        }

        Dictionary<Version, UpgradeAction> upgradeFiltersMap = new Dictionary<Version, UpgradeAction>();
        private void InitFilters()
        {
            UpgradeOmits omits = Funcs.XmlDeserialize<UpgradeOmits>(SCMLib.Properties.Resources.omitupgrade.ToString());
            // A version listed by more than one action keeps the last one.
            foreach (UpgradeAction list in omits.upgradeList)
                foreach (Version v in list.FromVersion)
                    upgradeFiltersMap[v] = list;
        }


        protected override bool Mangle(ref ExtChange t)
        {
            if (upgradeFilters == null)
                return true;

            // Returns false at the first entry that leaves the change with no details.
            foreach (UpgradeAction.OmitEntry ue in upgradeFilters.Entries)
            {
                SCChangeElem scceToMangle = t.Change;
                if (!ue.Mangle(ref scceToMangle))
                {
                    return false;
                }
            }
            return true;
        }

        protected override void Reset()
        {

        }
    }
}
