using System;
using System.Collections.Generic;
using System.Diagnostics;
using SCMLib.Properties;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// A DNS object of the server's WMI (a zone or a record type): gives its own record and the DNS
    /// records beneath it; a failure to enumerate them goes to the error handler and marks it failed.
    /// </summary>
    internal class DnsRecordSourceBase : WmiQueryBase
    {
        public DnsRecordSourceBase(string wmiClassPath, WmiQueryBase query)
            : base(wmiClassPath, query)
        {
        }

        public override WmiObjectNode[] GetChildren()
        {
            List<WmiObjectNode> children = new List<WmiObjectNode>();
            try
            {
                children.AddRange(EnumerateItems<WmiObjectNode>(EnumerateDnsRecords(this)));
            }
            catch (Exception e)
            {
                SetIsFailed(true);
                if (errorHandler(string.Format(Resources.DNSItemsEnumeratorFailed, this, e.Message), ServerInfoProvider.GetVaildErrorCodeFromException(e)))
                {
                    Trace.TraceError("{0}DNS record enumeration failed for {1}: {2}", Environment.NewLine, this, e);
                }
            }
            return children.ToArray();
        }

        public override RecordBuilder[] GetRecordBuilders()
        {
            return CreateRecordBuilders();
        }

        public virtual RecordBuilder[] CreateRecordBuilders()
        {
            return new RecordBuilder[] { SetUpRecordBuilder() };
        }

        /// <summary>
        /// The DNS records beneath this object: none for a record type of its own.
        /// </summary>
        protected virtual IEnumerable<WmiObjectNode> EnumerateDnsRecords(WmiQueryBase context)
        {
            return new WmiObjectNode[0];
        }
    }
}
