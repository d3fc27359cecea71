using System;
using System.Collections.Generic;
using System.IO;

namespace SCMLib
{
    /// <summary>
    /// The older form of the WMI parser, read from a text rule file (WMIOmitParameters.ini,
    /// the BEGIN_OBJECT ... END_OBJECT format of RuleFileParser): which WMI classes the snapshot
    /// reads and how each class's changes are audited.
    /// </summary>
    public partial class WMIParser
    {
        private RuleSetContext ruleFile;

        public WMIParser(StreamReader streamReader)
        {
            ruleFile = RuleFileParser.LoadRuleSet(streamReader);
        }

        /// <summary>The classes the rule file describes.</summary>
        public IEnumerable<string> GetClassNames()
        {
            List<string> names = new List<string>();
            if (ruleFile != null)
                names.AddRange(ruleFile.categoriesDict.Keys);
            return names;
        }

        /// <summary>The audit line (AUDITWMI:, else AUDIT:) given for the class's properties; null when none is.</summary>
        internal WMIAuditParser FindAudit(string className)
        {
            NamedEntryCollection entries;
            if (ruleFile == null || className == null || !ruleFile.categoriesDict.TryGetValue(className, out entries))
                return null;
            foreach (AuditRuleSet property in entries.GetEntries().Values)
            {
                AuditItem item;
                if (ruleFile.eventsDict.TryGetValue(property, out item) && (item.GetParser() ?? item.Parser) != null)
                    return item.GetParser() ?? item.Parser;
            }
            return null;
        }
    }
}
