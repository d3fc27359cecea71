using System;
using System.Collections.Generic;
using System.Windows.Forms;

using SCCR.ConfigurationMonitor;
using EllaVanLib.DataBase.SC;
using EllaVanLib;
using SCMLib;
using System.Diagnostics;

sealed class ProgressController
{
    public ProgressBarF ProgressBar;
    public int CurrentValue;
    public int MaxValue;

    private bool m_cancelMediatePoint = false;
    public string errorMessage = "Canceled";

    public ProgressController()
    {
    }

    public bool IsAborted() { return m_cancelMediatePoint; }

    public void SetAborted(bool value) { m_cancelMediatePoint = value; }

    private void CancelDone()
    {
        if (ProgressBar != null)
        {
            if (IsAborted() ||
                ProgressBar.doCancel)
            {
                SetAborted(true);
                Trace.TraceInformation("cancel mq exception");
                throw new ApplicationException(this.errorMessage);
            }
        }
    }
}
public sealed class ConfigurationCollector: IConfigurationMonitor
{
	#region IConfigurationMonitor Members
	public void CollectInformation(List<TaskServer> Servers, List<ConfigurationSettings> settings, string BasePath)
	{
        try
        {
			CTaskInfo Info = new CTaskInfo();
            for (int i = 0; i < Servers.Count; i++)
            {
                Info.ServerList.Add(Servers[i].Name);
            }

			CTaskInfo.strSavePath = BasePath;
			SCSnapshot MySnap = new SCSnapshot(Info);
			MySnap.SaveSnapshot();
        }
        catch (Exception MyEx)
        {
            Trace.TraceError("Task Server Change Collect exception: " + MyEx.ToString());
            throw MyEx;
        }
	}

    public SCChanges CollectInformation(TaskServer Server, List<ConfigurationSettings> settings, string BasePath, DateTime ScanTime, DateTime CompareTime)
    {
        throw new Exception("Version changed");
    }

    public SCChanges CollectInformation(TaskServer Server, List<ConfigurationSettings> settings, string BasePath)
    {
        throw new Exception("Version changed");
    }

    public void SaveToDB(SCChanges Changes, DateTime ScanTime, string Prefix, string WriteSqlServer)
    {
        throw new Exception("Version changed");
    }

    public List<ConfigurationSettings> ShowSettingsDialog(List<ConfigurationSettings> settings)
    {
        throw new Exception("Version changed");
    }

    public List<ConfigurationSettings> ShowSettingsDialog()
    {
		throw new Exception("Version changed");
    }
	#endregion

}
