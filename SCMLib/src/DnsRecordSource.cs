/*
 * Presents the DNS records of a WMI source as WmiObjectNode items and adds one record builder,
 * over the machine and DNS-suffix properties, to the builders of the base class.
 */
using System.Collections.Generic;
using SCMLib.DataCollecting;
using SCMLib.DataCollecting.DNS_Api;
using System.Management;

internal sealed class DnsRecordSource : DnsRecordSourceBase
{
    public DnsRecordSource(string wmiClassPath, WmiQueryBase query) : base(wmiClassPath, query)
    {
    }

    public static string[] GetRecordNames()
    {
        return new string[]
        {
            ProtocolStrings.RBPropertyMachine,
            ProtocolStrings.RBPropertyUsageRole,
            ProtocolStrings.RBPropertyDnsSuffix
        };
    }

    protected override IEnumerable<WmiObjectNode> EnumerateDnsRecords(WmiQueryBase context)
    {
        // A lazy iterator: records are fetched only when the sequence is enumerated, and the
        // parent path is read again for each record.
        foreach (DnsRecord record in DnsRecord.GetRecords(GetParentPath(), GetPropertyValue(), null))
            yield return new RecordAdapter(record, GetParentPath(), context);
    }

    public override RecordBuilder[] CreateRecordBuilders()
    {
        // The base builders come first and the new builder is appended last.
        List<RecordBuilder> builders = new List<RecordBuilder>(base.CreateRecordBuilders());
        builders.Add(new RecordBuilder(GetParentPath(), 
            ProtocolStrings.RBPropertyMachine, 
            ProtocolStrings.RBPropertyDnsSuffix,
            true));
        return builders.ToArray();
    }
}
