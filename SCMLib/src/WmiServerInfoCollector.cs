/*
 * Supplies records for one WMI class in a backup agent namespace. GetData either yields a single
 * failed record when that class matches the omit rules, or yields the records enumerated from the
 * server's task scheduler and marks as failed each one that the omit rules match.
 */
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

using SCMLib;
using SCMLib.DataCollecting;


sealed class WmiServerInfoCollector : ServerInfoProvider
{
    public WmiServerInfoCollector(SCMLib.ServerAnalysis.ServerData serverData, ErrorHandler errorHandler, IOmitStore omitStore)
        : base(serverData, errorHandler, omitStore)
    {
    }

    public override void Init()
    {
    }

    public override string NameSpace
    {
        get
        {
            return "/root/WindowsBackupAgent";
        }
    }
    public override string[] WMIClassList
    {
        get
        {
            string[] strClasses = { "BcpAgent_BackupLocationInfo"};
            return strClasses;
        }
    }

    public override string ToString()
    {
        return "BackupServerInfoProvider";
    }

    public override IEnumerable<RecordBuilder> GetData()
    {
        String itemFullName = "BcpAgent_BackupLocationInfo";
        // A matched class yields one record flagged as failed, and nothing is read from the
        // server.
        if (IsObjMatchToOmit(itemFullName))
        {
                RecordBuilder itemRecord = new RecordBuilder(serverData.ServerName, itemFullName, NameSpace);
                itemRecord.IsFailed = true;
                yield return itemRecord;
        }                
        else
        {
            foreach (RecordBuilder itemRecord in TaskSchedulerReader.EnumerateTaskRecords(serverData.ServerName, errorHandler))
            {
                // Records that are already failed keep that state; the others become failed only
                // if they match the omit rules.
                if (!itemRecord.IsFailed)
                {
                    itemRecord.IsFailed = IsObjMatchToOmit(itemRecord);
                }
                yield return itemRecord;
            }
        }
    }
}
