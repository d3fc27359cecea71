/*
 * Runs one local WMI snapshot for a snapshot task. The task's configuration, audit flag and
 * managed-object name are copied into a new CTaskInfo that has agents turned on. That task info is
 * then passed to a WMISnapShot.
 */
using SCMLib;
using SCMLib.Agent.Operations;
using SCMLib.DataCollecting;
using SCMLib.Impl;
using SCMLib.ServerAnalysis;
using SCMLib.TaskInfo.Version2;
using System;
using System.Collections.Generic;
using CTaskInfo = SCMLib.TaskInfo.Version2.CTaskInfo;

internal sealed class SnapshotRunner
{
    private CTaskInfo taskInfo = new CTaskInfo();

    public SnapshotRunner()
    {
    }

    public void RunSnapshot(SCMLib.DataSaver dataSaver, SnapshotTask task)
    {
        CTaskInfo taskInfo = null;
        new ServerHelper();
        try
        {
            taskInfo = new CTaskInfo();
            taskInfo.Configuration = task.Conf;
            taskInfo.ConfigureAuditOnServers = task.ConfigureAuditOnServers;
            taskInfo.profileName = task.ManagedObjectName;
            taskInfo.bUseAgents = true;
            WMISnapShot shot = new WMISnapShot(dataSaver, taskInfo, task.OmitStoreList);
            // The snapshot is taken locally and maps security identifiers through the task's
            // account servers.
            shot.Options.IsLocal = true;
            shot.Options.IdentityTranslator = new SidTranslator(task.AccountServers);
            // SeSecurityPrivilege is the Windows privilege needed to read security audit settings.
            shot.Options.Privileges = new List<string> { "SeSecurityPrivilege" };
            shot.SaveSnapshot();
            Tracer.TraceFormatInfo("Snapshot task is finished successfully.", new object[0]);
        }
        catch (Exception exception)
        {
            // The failure is logged and then rethrown unchanged to the caller.
            Tracer.TraceFormatInfo("Snapshot task failed, {0}.", new object[] { exception });
            throw;
        }
    }
}
