/*
 * Holds a list of rules; GetRuleString returns the ruleset text stored in the project resources.
 */
using System;
using System.Collections.Generic;
using SCMLib.Properties;

namespace SCMLib.EventAnalysis
{
    [Serializable]
    public class RuleSet
    {
        public List<Rule> rules = new List<Rule>();

        public RuleSet()
        {
        }

        public static string GetRuleString()
        {
            return Resources.ruleset.ToString();
        }
    }
}
