/*
 * Treats two rules as equal when ObjectName and PropertyName match ignoring case, so rules that
 * differ only in letter case collide in a set or dictionary.
 */
using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis
{
    public class RuleComparer : IEqualityComparer<Rule>
    {
        public bool Equals(Rule x, Rule y)
        {
            return StringComparer.OrdinalIgnoreCase.Equals(x.ObjectName, y.ObjectName) && StringComparer.OrdinalIgnoreCase.Equals(x.PropertyName, y.PropertyName);
        }

        public int GetHashCode(Rule obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj.ObjectName) ^ StringComparer.OrdinalIgnoreCase.GetHashCode(obj.PropertyName);
        }
    }
}
