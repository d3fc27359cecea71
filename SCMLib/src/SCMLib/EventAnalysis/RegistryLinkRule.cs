/*
 * A Rule that also carries a list of RegistryRecord entries; copying from another RegistryLinkRule
 * deep-copies that list, while copying from a plain Rule leaves it empty.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.SC;
using EllaVanLib.DataBase.FS;

namespace SCMLib.EventAnalysis
{
    [Serializable]
    public class RegistryLinkRule : SCMLib.EventAnalysis.Rule
    {
        public List<RegistryRecord> registryRecords = new List<RegistryRecord>();

        public RegistryLinkRule()
            : base()
        {
        }

        public RegistryLinkRule(Rule rule)
            : base(rule)
        {
        }

        public RegistryLinkRule(RegistryLinkRule rule)
            : base(rule)
        {
            registryRecords = Funcs.DeepCopy(rule.registryRecords);
        }
    }
}
