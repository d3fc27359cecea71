using System;
using SCMLib.DataCollecting.DNS_Api;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// A DNS record read from the server's RPC, as a node beneath the WMI object it was read for:
    /// its record carries every value of the DNS record.
    /// </summary>
    internal sealed class RecordAdapter : WmiObjectNode
    {
        private readonly DnsRecord record;

        public RecordAdapter(DnsRecord record, string parentPath, WmiQueryBase context)
            : base(context)
        {
            this.record = record;
            SetParentPath(parentPath);
        }

        public override string GetName()
        {
            return Convert.ToString(record["Name"]);
        }

        public override RecordBuilder SetUpRecordBuilder()
        {
            RecordBuilder builder = new RecordBuilder(GetParentPath(), @"root\MicrosoftDNS", "MicrosoftDNS_" + record["Type"] + "Type");
            builder.SetKeyProperty("ItemName", GetFullPath());
            foreach (string key in record.Keys)
            {
                builder.AddProperty(key, record[key]);
            }
            builder.IsFailed = isFailed;
            return builder;
        }
    }
}
