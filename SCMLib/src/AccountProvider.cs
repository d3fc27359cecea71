using System;
using System.Collections.Generic;
using System.Management;
using SCMLib.DataCollecting;
using SCMLib.ServerAnalysis;

/// <summary>
/// Snapshot provider of the accounts WMI knows on the server (Win32_SystemAccount and the
/// server's own Win32_Account instances).
/// </summary>
internal sealed class AccountProvider : WmiClassListProvider
{
    public AccountProvider(ServerData serverData, ErrorHandler errorHandler, IOmitStore omitStore)
        : base(serverData, errorHandler, "Win32_SystemAccount", omitStore, String.Empty)
    {
    }

    public override void Init()
    {
        base.Init();
        Searchers.AddLast(new ManagementObjectSearcher(Session,
            new SelectQuery("Win32_Account", string.Format("LocalAccount = TRUE and Domain = '{0}'", serverData.NetBiosName))));
    }

    public override string ToString()
    {
        return "AccountProvider";
    }
}
