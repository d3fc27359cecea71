/*
 * Keeps a change only if its audit flags share a bit with the audits enabled in the configuration.
 * If the change has a rule with flags other than None, that bit must also be in the rule's flags.
 * For example, config {A,B}, change {B,C} and rule {C} leave no common bit, so the change is
 * dropped.
 */
using System.Collections.Generic;
using SCMLib.EventAnalysis.Streams;
using SCMLib.TaskInfo.Version2;

namespace SCMLib.EventAnalysis.Filters
{
    public class AuditFilter2 : SimpleFilter<ExtChange>
    {
        private readonly AuditSet auditSet;
        private readonly Configuration _configuration;
        private readonly List<ObjectMask> objFilterList = new List<ObjectMask>();

        public AuditFilter2(Configuration conf)
        {
            _configuration = conf;
        }

        protected override bool Filter(ExtChange t)
        {
            ExtChange extChange = t;
            if (extChange.Rule != null && t.Rule.flags != null && t.Rule.flags != ReportFlags.None)
            {
                return (_configuration.Audit & t.Audit & (AuditType)t.Rule.flags) != AuditType.None;
            }
            return (_configuration.Audit & t.Audit) != AuditType.None;
        }

        protected override void Flush() { }

        protected override void Reset() { }
    }
}
