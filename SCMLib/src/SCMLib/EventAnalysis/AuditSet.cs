/*
 * Holds a serializable list of report categories, each pairing ReportFlags with a list of
 * ObjectMask entries, and exposes the audit settings text stored in the project resources.
 */
using SCMLib.Properties;
using SCMLib.TaskInfo.Version2;
using System;
using System.Collections.Generic;

namespace SCMLib.EventAnalysis
{
    [Serializable]
    public class AuditSet
    {
        public static string GetAuditString()
        {
            return Resources.auditset.ToString();
        }
        [Serializable]
        public class Category
        {
            public ReportFlags flags;
            public List<ObjectMask> masks;
        }
        /// <summary>
        /// Starts as an empty list, but the setter stores whatever list the caller passes,
        /// including null, without copying it.
        /// </summary>
        private List<Category> categories = new List<Category>();
        public List<Category> Categories
        {
            get
            {
                return categories;
            }
            set
            {
                categories = value;
            }
        }
    }
}
