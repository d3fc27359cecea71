/*
 * Writes an HTML report of one server's changes between two saved snapshots, checking for a user
 * cancel before and after the comparison, and saves snapshots for a list of servers.
 * ProgressController shares its progress bar with the comparison and keeps an abort flag plus a
 * message that callers read after WriteReport returns. ConfigurationCollector implements
 * IConfigurationMonitor. Of its members, only the list-based CollectInformation does work; every
 * other member throws.
 */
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

    /// <summary>
    /// Abort flag. It is set by SetAborted, by CancelDone when the bar's doCancel is set, and by
    /// WriteReport on errors. Once true, every later CancelDone with a bar attached throws, until
    /// SetAborted(false).
    /// </summary>
    private bool m_cancelMediatePoint = false;
    /// <summary>
    /// Becomes the exception message in CancelDone; WriteReport replaces it with the comparison's
    /// error lines.
    /// </summary>
    public string errorMessage = "Canceled";

    public ProgressController()
    {
    }

    public bool IsAborted() { return m_cancelMediatePoint; }

    public void SetAborted(bool value) { m_cancelMediatePoint = value; }

    /// <summary>The report file the last WriteReport wrote.</summary>
    public string ReportPath = string.Empty;

    /// <summary>
    /// Builds the report of the server's changes between the chosen snapshots (ReportTask over
    /// WMIReportPuzzle) and writes it as an HTML file beside the server's snapshots; on failure or
    /// cancel the controller is left aborted.
    /// </summary>
    public void WriteReport(int first, int second, List<DateTime> dates, CTaskInfo taskInfo, string objectName)
    {
        try
        {
            // Stops before any work if already cancelled; the throw lands in the catch below,
            // which keeps the aborted state.
            CancelDone();
            string dir = SCSnapshot.GetDumpDir(objectName);
            WMIReportPuzzle puzzle = new WMIReportPuzzle(System.IO.Path.Combine(dir, SCSnapshot.ConstructFileName(dates[first])),
                System.IO.Path.Combine(dir, SCSnapshot.ConstructFileName(dates[second])), taskInfo);
            puzzle.serverName = objectName;
            puzzle.m_pbar = ProgressBar;
            new ReportTask(null, puzzle).RunTask();
            // A cancel made during the comparison skips building and writing the file.
            CancelDone();

            // The error lines follow the header. The body is either the no-changes text, or the
            // body header, column names, rows and footer, in that order.
            string report = puzzle.reportHeader + string.Join(Constants.endl, puzzle.reportErrors.ToArray())
                + (puzzle.isNoChanges ? puzzle.reportNoChanges : puzzle.reportBodyHeader + puzzle.reportBodyColumnNames + puzzle.reportBodyRows + puzzle.reportBodyFooter)
                + puzzle.reportFooter;
            // The name combines both snapshot dates, so the same pair always maps to one file,
            // which WriteAllText overwrites.
            ReportPath = System.IO.Path.Combine(dir, "Report_" + AD_Utils.ConstructFileName(dates[first]) + "_" + AD_Utils.ConstructFileName(dates[second]) + ".html");
            System.IO.File.WriteAllText(ReportPath, report, System.Text.Encoding.UTF8);
            Trace.TraceInformation("Report written: " + ReportPath);
            // The report is still written when errors exist; the caller then sees an abort with
            // those errors as the message.
            if (puzzle.reportErrors.Count > 0)
            {
                errorMessage = string.Join(Environment.NewLine, puzzle.reportErrors.ToArray());
                SetAborted(true);
            }
        }
        catch (Exception ex)
        {
            SetAborted(true);
            Trace.TraceError("Report between snapshots of " + objectName + " failed: " + ex.Message);
        }
    }

    private void CancelDone()
    {
        // With no progress bar attached, no cancel check happens, even if the flag is already set.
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

			// strSavePath is reached through the type, so it is static and shared. It is set
			// before the snapshot is built and saved.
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

    /// <summary>
    /// Throws "Version changed" on every call, as do the members below.
    /// </summary>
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
