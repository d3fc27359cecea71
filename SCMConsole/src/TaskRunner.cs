/*
 * Runs one audit job from start to finish. The command line is parsed into the shared TaskInfo.
 * Agent-based modes then start one RunSCMAgent thread per server and wait for all of them to end.
 * Agent error files written during this run are gathered next. After that the job either reads
 * each server's result archive (ProcessServerResults) or takes a local snapshot, builds a report
 * and mails it with any errors attached. State is shared through the TaskInfo instance, the static
 * CTaskInfo.strError that every error step appends to, and the static CurrentMode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Diagnostics;

using EllaVanLib;
using SCMLib;
using SCMLib.DataCollecting;
using RepositoryLib;
using EllaVanLib.DataBase.SC;
using System.Runtime.InteropServices;
using sessioninterfaces;
using sessioninterfaces.ChangesManager;
using System.Collections.Concurrent;
using System.Security;

/// <summary>
/// Holds the task settings and drives a run through Execute. The other methods are helpers called
/// from Execute or from the agent threads it starts.
/// </summary>
internal sealed class TaskRunner
{
    /// <summary>
    /// Task settings shared by every method and every agent thread. ParseCommandLine fills it by
    /// reference, and Execute later resets ServerList and mi_changes on it.
    /// </summary>
    public CTaskInfo TaskInfo;

    public TaskRunner(CTaskInfo taskInfo)
    {
        TaskInfo = taskInfo;
    }

    /// <summary>
    /// Static, so it is shared by all instances. Execute switches it to ArchiveOnly just before the
    /// report engine is created.
    /// </summary>
    public static MonitorMode CurrentMode = MonitorMode.None;


    #region Method comparing datetimes in FILE NAMES
    /// <summary>
    /// Orders two file-name timestamps. Two nulls are equal and a null sorts before any non-null
    /// string. Otherwise both strings are parsed with SCSnapshot.ParseDateTime and the dates are
    /// compared, so the earlier parsed date gives a negative result.
    /// </summary>
    static private int CmpFNTime(string s1, string s2)
    {
        if (s1 == null)
        {
            if (s2 == null)
                return 0;
            else
                return -1;
        }
        else
        {
            if (s2 == null)
                return 1;
            else
            {
                DateTime d1 = SCSnapshot.ParseDateTime(s1);
                DateTime d2 = SCSnapshot.ParseDateTime(s2);

                int res = d1.CompareTo(d2);

                if (res != 0)
                    return res;

                return d1.CompareTo(d2);
            }

        }
    }
    #endregion

    /// <summary>
    /// If parsing fails, only the command-line hint is traced and logged. Otherwise the final
    /// message depends on whether CTaskInfo.strError is empty: text appended to it anywhere during
    /// the run turns the outcome into an error entry.
    /// </summary>
    public void Execute(string[] args)
    {
        Trace.TraceInformation("CONFIGURATION TOOL STARTED");
        // Logged before parsing, so a failed parse still leaves a start entry.
        CEventLog.GetInstance().LogEvent(StringResolver.ResolveString(-1268139904), MessageStrings.ToolStarted());

        if (ParseCommandLine(args))
        {
            //start the tool !

            // 
            // Check and construct IPs and FQDNs for ServerList
            //
            SCMLib.CmdLineParser.ParseIPsAndFQND(TaskInfo);

            // Taken before any agent runs. Only error files whose file-name time is at or after
            // this moment count as this run's, and the networked report also receives this time.
            DateTime snapStartTime = DateTime.UtcNow;
            // Outside the full version both agent-based modes are switched off, so the run falls
            // through to taking a local snapshot.
            if (!AppStartup.IsFullVersion)
            {
                TaskInfo.ConfigureAuditOnServers = TaskInfo.bMinimizeNetworkTraffic = false;
            }

            if (TaskInfo.ConfigureAuditOnServers || TaskInfo.bMinimizeNetworkTraffic)
            {
                if (TaskInfo.bMinimizeNetworkTraffic)
                {
                    EventCollector collector = new EventCollector();
                    collector.CollectEvents(TaskInfo);
                }

                // One thread per ServerList entry runs RunSCMAgent with the server string as its
                // argument. Every thread is joined before going on, so the error files and
                // archives read below are complete. An empty ServerList starts no threads.
                List<Thread> processThreads = new List<Thread>();
                foreach (string serverIP in TaskInfo.ServerList)
                {
                    Thread th = new Thread(new ParameterizedThreadStart(RunSCMAgent));
                    th.Start(serverIP);
                    processThreads.Add(th);
                }

                Trace.TraceInformation("Waiting for all dependent processes to finish...");
                foreach (Thread th in processThreads)
                {
                    th.Join();
                }
            }

            Trace.TraceInformation("All dependent processes finished");

            // Stays null unless an agent error file is found below or a later step creates it.
            // Later code checks for null before using it.
            WMISnapShot snapshot = null;

            if (TaskInfo.ConfigureAuditOnServers || TaskInfo.bMinimizeNetworkTraffic)
            {

                foreach (string serverIP in TaskInfo.ServerList)
                {
                    try
                    {
                        // Agent error files sit in a folder named after the server under
                        // strLocalSavePath. A missing folder throws, and the catch turns that into
                        // a trace so the remaining servers are still checked.
                        string serverPath = Path.Combine(TaskInfo.strLocalSavePath, serverIP);
                        string pattern = StringResolver.ResolveString(-1268139745) + SCSnapshot.GetSnapshotFileExt() + StringResolver.ResolveString(-1268139770);
                        string[] errorFiles = Directory.GetFiles(serverPath, pattern);

                        foreach (string curErrFile in errorFiles)
                        {
                            // The time is parsed from the file name with the snapshot extension
                            // and error suffix removed, which skips files left by earlier runs.
                            if (AD_Utils.ParseDateTime(curErrFile, SCSnapshot.GetSnapshotFileExt() + StringResolver.ResolveString(-1268139770)) >= snapStartTime)
                            {
                                if (snapshot == null)
                                {
                                    snapshot = new WMISnapShot(TaskInfo);
                                }

                                string serr = System.IO.File.ReadAllText(curErrFile);
                                // Each error text goes into the snapshot's list, indexed by the
                                // current count, and onto the static CTaskInfo.strError, which
                                // decides the final log message.
                                snapshot.snapErrors.Add(new WMISnapShot.WMISnapError(serr, false, snapshot.snapErrors.Count));

                                CTaskInfo.strError += serr;

                            }


                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.TraceInformation("Cannot read Agent Error on server: " + serverIP + "; Message: " + ex.ToString());

                    }

                }
            }

            CurrentMode = MonitorMode.ArchiveOnly;
            WMINotifier wmiEngine = new WMINotifier();
            EllaVanLib.DataBase.SC.SCChanges changes = null;

            string report = string.Empty;
            string sdumplink = string.Empty;
            // With network traffic minimized, results come from the archives the agents left for
            // each server, and the report covers changes since snapStartTime. Otherwise a snapshot
            // is taken locally.
            if (TaskInfo.bMinimizeNetworkTraffic)
            {
                // May create the snapshot through the ref parameter. The returned database-step
                // text becomes sdumplink.
                sdumplink = ProcessServerResults(ref snapshot, TaskInfo);

                try
                {
                    report = wmiEngine.BuildReportWithChanges(snapshot, TaskInfo, snapStartTime);
                }
                catch (Exception ex)
                {
                    // A failed build is only traced and leaves report empty, so the mail is still
                    // sent.
                    Trace.TraceError("BuildReport: " + ex.ToString());
                }
            }

            else
            {
                // The agent error entries gathered above are kept aside because
                // CreateAndSaveSnapshot replaces the reference. They are appended to the new
                // snapshot only if both exist.
                WMISnapShot agentErrSnapshot = snapshot;
                snapshot = CreateAndSaveSnapshot();
                if (agentErrSnapshot != null && snapshot != null)
                    snapshot.snapErrors.AddRange(agentErrSnapshot.snapErrors);
                report = wmiEngine.BuildReport(snapshot, TaskInfo);
                // The engine's change set from BuildReport is what PrepareErrors saves to the
                // database.
                changes = wmiEngine.m_fsc;

                if (AppStartup.IsFullVersion)
                    PrepareErrors(snapshot, ref sdumplink, changes);
            }

            // A non-empty value is wrapped in an HTML anchor. Empty or not, it then replaces a
            // marker string in the report.
            if (!string.IsNullOrEmpty(sdumplink))
            {

                sdumplink = "<a href=\"" + sdumplink + "\"  title=\"" + "" + "\">" + "Download Snapshot" + "</a>";
            }
            report = report.Replace(StringResolver.ResolveString(-1268139641), sdumplink);

            // ServerList is restored from backupListServers before the command line is
            // regenerated.
            TaskInfo.ServerList = TaskInfo.backupListServers;

            //
            // Build result
            //


            CreateErrorsFile(snapshot, report);
            // Reset before GenerateCmdLine, so the regenerated command line is built with
            // Mon_Info.none.
            TaskInfo.mi_changes = Mon_Info.none;
            CmdLineParser.GenerateCmdLine(TaskInfo);

            if (!string.IsNullOrEmpty(CTaskInfo.strError))
            {
                Trace.TraceError(string.Format(MessageStrings.OneOrMoreProblems(), CTaskInfo.strError));
                CEventLog.GetInstance().LogEvent(StringResolver.ResolveString(-1268139596), string.Format(MessageStrings.OneOrMoreProblems(), CTaskInfo.strError));

            }
            else
            {
                Trace.TraceInformation(MessageStrings.SuccessfullyCompleted());
                CEventLog.GetInstance().LogEvent(StringResolver.ResolveString(-1268139904), MessageStrings.SuccessfullyCompleted());
            }
        }
        else
        {
            Trace.TraceError(MessageStrings.CheckCommandLine());
            CEventLog.GetInstance().LogEvent(StringResolver.ResolveString(-1268139596), MessageStrings.CheckCommandLine());
        }

        Trace.TraceInformation("CONFIGURATION TOOL FINISHED");


    }

    /// <summary>
    /// With no stored snapshots for the server, saveTime becomes DateTime.MinValue, which
    /// RunSCMAgent reads as nothing to copy. Otherwise the last list entry is used, and its file is
    /// copied from the dump directory into strSnapshotDir unless a file of that name is already
    /// there.
    /// </summary>
    private void CheckArchives(string strSnapshotDir, string serverIP, out DateTime saveTime)
    {
        List<DateTime> snapshots = SCMLib.SCSnapshot.GetAvailableSnapshots(serverIP);

        if (snapshots.Count == 0)
        {
            Trace.TraceInformation(StringResolver.ResolveString(-1268139430), serverIP);
            saveTime = DateTime.MinValue;
        }
        else
        {
            saveTime = snapshots[snapshots.Count - 1];

            string strSnapshotName = AD_Utils.ConstructFileName(saveTime) + StringResolver.ResolveString(-1268139423) + SCSnapshot.GetSnapshotFileExt();
            string strRefSnapshotDir = SCMLib.SCSnapshot.GetDumpDir(serverIP);
            string strPath = System.IO.Path.Combine(strRefSnapshotDir, strSnapshotName);
            string strNewPath = System.IO.Path.Combine(strSnapshotDir, strSnapshotName);

            if (!System.IO.Directory.Exists(strSnapshotDir))
                System.IO.Directory.CreateDirectory(strSnapshotDir);

            if (!System.IO.File.Exists(strNewPath))
            {
                System.IO.File.Copy(strPath, strNewPath);
            }

            Trace.TraceInformation(StringResolver.ResolveString(-1268139415), serverIP);
        }
    }

    /// <summary>
    /// Copies each event log that Repository lists for the dump directory between snSaveTime and
    /// now into strNewSnapDir, keeping its file name. File.Copy without overwrite throws if the
    /// name already exists, and that exception reaches the catch in RunSCMAgent.
    /// </summary>
    private void CopyEventLogs(string strNewSnapDir, string serverIP, DateTime snSaveTime)
    {
        string strRefSnapshotDir = SCMLib.SCSnapshot.GetDumpDir(serverIP);
        var listLogNames = RepositoryLib.Repository.GetEventLogNames(strRefSnapshotDir, snSaveTime, DateTime.UtcNow);

        //Double check the destination folder
        if (!System.IO.Directory.Exists(strNewSnapDir))
            System.IO.Directory.CreateDirectory(strNewSnapDir);

        foreach (string oneLog in listLogNames)
        {
            string dest = System.IO.Path.Combine(strNewSnapDir, System.IO.Path.GetFileName(oneLog));
            System.IO.File.Copy(oneLog, dest);
        }

        Trace.TraceInformation(StringResolver.ResolveString(-1268139461), serverIP);
    }


    /// <summary>
    /// Thread body for one server. If the server has no dump file, the latest archived snapshot and
    /// the event logs since then are copied first, and failures there are only traced. Then the
    /// agent runs, and any warning it returns is appended to a timestamped error file that Execute
    /// picks up.
    /// </summary>
    private void RunSCMAgent(object obj_serverIP)
    {
        string serverIP = (string)obj_serverIP;

        try
        {
            string strNewSnapDir = string.Format(StringResolver.ResolveString(-1268139277), serverIP, StringResolver.ResolveString(-1268139288));
            System.IO.Directory.CreateDirectory(strNewSnapDir);
            // A fresh Guid subfolder per run keeps each run's copied event logs apart.
            strNewSnapDir = System.IO.Path.Combine(strNewSnapDir, Guid.NewGuid().ToString());
            System.IO.Directory.CreateDirectory(strNewSnapDir);

            string strSnapshotDir = string.Format(StringResolver.ResolveString(-1268139277), serverIP, StringResolver.ResolveString(-1268139363));
            bool bNewFileUndeR66 = System.IO.Directory.Exists(strSnapshotDir);

            if (!bNewFileUndeR66) System.IO.Directory.CreateDirectory(strSnapshotDir);

            // The dump folder checked is the snapshot folder, plus a resolved subfolder, plus the
            // server name.
            strSnapshotDir = System.IO.Path.Combine(strSnapshotDir, StringResolver.ResolveString(-1268139348));
            strSnapshotDir = System.IO.Path.Combine(strSnapshotDir, serverIP);
            string[] filesInDir = null;
            if (Directory.Exists(strSnapshotDir))
                filesInDir = System.IO.Directory.GetFiles(strSnapshotDir, StringResolver.ResolveString(-1268139745) + SCSnapshot.GetSnapshotFileExt());

            // Archives are used only when that folder is missing or holds no file matching the
            // snapshot pattern.
            if (null == filesInDir || (0 == filesInDir.Length))
            {
                Trace.TraceInformation("No dump for server - {0}", serverIP);
                DateTime saveTime = DateTime.MinValue;

                CheckArchives(strSnapshotDir, serverIP, out saveTime);

                if (saveTime != DateTime.MinValue)
                {
                    CopyEventLogs(strNewSnapDir, serverIP, saveTime);
                }
            }

        }
        catch (Exception ex)
        {
            Trace.TraceError("Failure during check of archive and available dump for server: {0}; Message: {1}", serverIP, ex.Message);
        }

        // The agent runs outside the try, so an exception from it ends this thread without being
        // caught here.
        WMIAgent agent = new WMIAgent(serverIP, TaskInfo.profileName);
        agent.Run(); // got to wait

        if (!string.IsNullOrEmpty(agent.Warning))
        {

            string warnFilePath = System.IO.Path.Combine(TaskInfo.strLocalSavePath, serverIP);
            System.IO.Directory.CreateDirectory(warnFilePath);

            // Server folder, UTC timestamp and snapshot extension make the name, and the writer
            // appends the error suffix. This matches the pattern and time check Execute uses to
            // find this run's error files.
            warnFilePath = warnFilePath + StringResolver.ResolveString(-1268139072) + AD_Utils.ConstructFileName(DateTime.UtcNow) + StringResolver.ResolveString(-1268139423) + SCSnapshot.GetSnapshotFileExt();
            System.IO.StreamWriter objWriter = new System.IO.StreamWriter(warnFilePath + StringResolver.ResolveString(-1268139770), true, SCMLib.Globals.EncodingDumpErrorFile);
            objWriter.WriteLine(agent.Warning);
            objWriter.Flush();
            objWriter.Close();
        }
    }

    /// <summary>
    /// For each server this reads the agent's info file and copies it, and the archive it names, to
    /// temp files. It then opens the archive and reads the agent report. Errors and dump paths are
    /// merged into snapshot, which is created on first need. Changes are stored per server key,
    /// saved under strLocalSavePath and passed to dbChanges. Only the last server's database text
    /// is returned.
    /// </summary>
    public string ProcessServerResults(ref WMISnapShot snapshot, CTaskInfo taskInfo)
    {
        string sReturn = string.Empty;

        foreach (string serverIP in taskInfo.ServerList)
        {
            string strDBResult = string.Empty;

            try
            {
                string dumpDir = string.Format(StringResolver.ResolveString(-1268139064), serverIP);
                dumpDir = System.IO.Path.Combine(dumpDir, StringResolver.ResolveString(-1268139348));
                string infoFile = System.IO.Path.Combine(dumpDir, StringResolver.ResolveString(-1268139130));

                if (System.IO.File.Exists(infoFile))
                {
                    // GetTempFileName creates empty files. The suffixed names are the ones
                    // actually used, so both the bases and the suffixed copies are deleted at the
                    // end.
                    string tempBaseInfo = System.IO.Path.GetTempFileName();
                    string tempBaseArchive = System.IO.Path.GetTempFileName();
                    string tempFileNameInfo = tempBaseInfo + StringResolver.ResolveString(-1268139077);
                    string tempFileNameArchive = tempBaseArchive + StringResolver.ResolveString(-1268139102);

                    System.IO.File.Copy(infoFile, tempFileNameInfo);
                    Trace.TraceInformation(StringResolver.ResolveString(-1268139091), serverIP);

                    SCMAgentResultInfo dumpInfo = XmlUtility.XmlStr2Obj<SCMAgentResultInfo>(XmlUtility.ReadFromFile(tempFileNameInfo));
                    string archivePath = System.IO.Path.Combine(dumpDir, dumpInfo.ArchiveName);

                    if (System.IO.File.Exists(archivePath))
                    {
                        System.IO.File.Copy(archivePath, tempFileNameArchive);
                        Trace.TraceInformation(StringResolver.ResolveString(-1268140929), serverIP);
                    }
                    else
                    {
                        Trace.TraceWarning(StringResolver.ResolveString(-1268141049), serverIP);
                    }

                    // Checked on the temp copy, so a missing source archive skips reading but
                    // still reaches the cleanup below.
                    if (System.IO.File.Exists(tempFileNameArchive))
                    {
                        RepositoryLib.CompressedFile zArchive = new CompressedFile(tempFileNameArchive);

                        string snapshotPath = zArchive.BeginUsing();

                        ChangesManager cm = new ChangesManager(snapshotPath, sessioninterfaces.eSessionProvider.Directory);

                        SCMAgentReturnClass agentReport = cm.ReadChanges<SCMAgentReturnClass>(snapshotPath, string.Empty);

                        Trace.TraceInformation("Server dump read {0}", serverIP);

                        // The report is read while the archive is in use, and StopUsing is called
                        // right after.
                        zArchive.StopUsing();

                        if (null == snapshot)
                        {
                            snapshot = new WMISnapShot(TaskInfo);
                        }

                        if (null != agentReport)
                        {
                            snapshot.snapErrors.AddRange(agentReport.snapLite.snapErrors);

                            snapshot.lstPathDumps.AddRange(agentReport.snapLite.lstPathDumps);

                            if (null != agentReport.changes)
                            {
                                string curChange_SaveLinkPath = System.IO.Path.Combine(taskInfo.strLocalSavePath + StringResolver.ResolveString(-1268139072) + serverIP, dumpInfo.DumpInternalName + StringResolver.ResolveString(-1268140928));

                                string curServerKey = WMINotifier.GetServerIpBy(serverIP);

                                // Keyed by the lowercased result of GetServerIpBy, so two servers
                                // that map to the same key leave only the later change set.
                                snapshot.list_changes[curServerKey.ToLower()] = agentReport.changes;

                                cm.SaveChanges(agentReport.changes, curChange_SaveLinkPath, string.Empty, true);

                                Trace.TraceInformation("Server dump changes saved {0}", serverIP);

                                dbChanges(dumpInfo.DumpInternalName, ref strDBResult, agentReport.changes);

                                // Overwritten for each server that has changes, not accumulated.
                                sReturn = strDBResult;
                            }
                        }
                        else
                        {
                            Trace.TraceInformation("Server dump read failed {0}", serverIP);
                        }
                    }

                    // Source files and temp copies are all removed, so a later run will not read
                    // this result again. File.Delete on a missing path does not throw.
                    System.IO.File.Delete(archivePath);
                    System.IO.File.Delete(infoFile);
                    System.IO.File.Delete(tempFileNameInfo);
                    System.IO.File.Delete(tempFileNameArchive);
                    System.IO.File.Delete(tempBaseInfo);
                    System.IO.File.Delete(tempBaseArchive);

                    Trace.TraceInformation(StringResolver.ResolveString(-1268140694), serverIP);
                }
                else
                {
                    Trace.TraceWarning(StringResolver.ResolveString(-1268140756), serverIP, infoFile);

                    if (null == snapshot)
                    {
                        snapshot = new WMISnapShot(TaskInfo);
                    }

                    // A missing info file is recorded as a snapshot error with index count + 1.
                    snapshot.snapErrors.Add(
                        new WMISnapShot.WMISnapError(string.Format(StringResolver.ResolveString(-1268140650), serverIP), false, snapshot.snapErrors.Count + 1));
                }
            }
            catch (Exception ex)
            {
                // A failure for one server is traced, and the loop moves on to the next server.
                Trace.TraceError(StringResolver.ResolveString(-1268140477) + serverIP + StringResolver.ResolveString(-1268140417) + ex.ToString());
            }
        }

        return sReturn;
    }


    #region SAVE to DB 
    /// <summary>
    /// Writes the change set with the product id and code under the server name in csd. The save
    /// time is parsed from the file path. Returns empty on success or when csd is null. On failure
    /// it returns the error wrapped with resolved strings and a database hint.
    /// </summary>
    private string SaveChangesToDB(WMISnapShot snapshot, string strSnapshotFilePath, SCChanges csd)
    {
        // Parsed outside the try, so a path without a readable time throws to the caller instead
        // of producing an error string.
        DateTime time2 = WMISnapShot.ParseDateTime(strSnapshotFilePath);

        string strRet = string.Empty;
        DBSaver oSmall = new DBSaver();

        try
        {
            if (null != csd)
            {
                oSmall.SaveToDB(csd, time2, AppStartup.ProductId, AppStartup.ProductCode, csd.strServerName);

                Trace.TraceInformation("Save for changes for sever {0} is {1}", csd.strServerName, csd.changes.Count);
            }
        }
        catch (Exception ex)
        {
            string strErr = MessageStrings.ErrorOccurred() + ex.Message;
            System.Diagnostics.Trace.TraceInformation(strErr);
            System.Diagnostics.Trace.TraceInformation(StringResolver.ResolveString(-1268140481) + ex.StackTrace);

            strRet = StringResolver.ResolveString(-1268140325) + strErr + StringResolver.ResolveString(-1268140299)
                     + MessageStrings.DatabaseHint() + StringResolver.ResolveString(-1268140290);
        }

        return strRet;
    }
    #endregion


    #region DataBase methods - save changes to DB-------------------------------
    /// <summary>
    /// Checks db verion and evaluates if we can use db-related features - error report or save changes to DB
    /// </summary>
    void dbChanges(string dumpName, ref string ReturnStr, SCChanges csd)
    {
        // An incompatible database version sets ReturnStr to the warning text and skips saving.
        // Otherwise changes are saved only in the full version with AR enabled and a non-empty
        // change set, and any error text is appended to ReturnStr.
        bool bDoARProcessing = DB_Utils.GetAREnabled(StringResolver.ResolveString(-1268140392), AppStartup.ProductName);
        bool bCorrectVersion = false;//ok to request DS for this baseline
        {
            //We should check if the DB has appropriate DB version for storing changes requested by session browser (NOT for 1.2.3.)

            bCorrectVersion = DB_Utils.CheckDBVersionBeforeSaveProductChanges(StringResolver.ResolveString(-1268140392), AppStartup.ProductName, AppStartup.ProductId);
        }

        if (!bCorrectVersion)
        {
            Trace.TraceWarning(DB_Utils.UncompatibleDB);

            ReturnStr = DB_Utils.UncompatibleDB;
        }

        if (bCorrectVersion)
        {
            if (AppStartup.IsFullVersion && bDoARProcessing && (csd != null) && (csd.changes != null) && (csd.changes.Count > 0))
            {
                ReturnStr = ReturnStr + SaveChangesToDB(null, dumpName, csd);
            }
        }
    }

    /// <summary>
    /// Uses the same version and AR checks as dbChanges, but for the local-snapshot path. The save
    /// time comes from the snapshot's first dump path, so lstPathDumps must hold at least one entry
    /// when saving runs.
    /// </summary>
    void PrepareErrors(WMISnapShot snapshot, ref string ReturnStr, SCChanges csd)
    {
        bool bVerCorrect = DB_Utils.CheckDBVersionBeforeSaveProductChanges(StringResolver.ResolveString(-1268140392), AppStartup.ProductName, AppStartup.ProductId);

        if (!bVerCorrect)
        {
            Trace.TraceWarning(DB_Utils.UncompatibleDB);
        }

        string sDBSave = string.Empty;
        if (bVerCorrect)
        {
            if (AppStartup.IsFullVersion && DB_Utils.GetAREnabled(StringResolver.ResolveString(-1268140392), AppStartup.ProductName))
            {
                sDBSave = SaveChangesToDB(snapshot, snapshot.lstPathDumps[0], csd);
            }
        }
    }
    #endregion


    /// <summary>
    /// CmdLineParser.ParseParams fills TaskInfo by reference. Its result decides whether Execute
    /// does any work.
    /// </summary>
    protected bool ParseCommandLine(string[] args)
    {
        bool res = false;

        string[] newargs = args;

        res = CmdLineParser.ParseParams(newargs, ref TaskInfo);

        return res;
    }

    /// <summary>
    /// Takes and saves a snapshot with a new WMINotifier. In the full version, when traffic is not
    /// minimized, events are also collected into that snapshot.
    /// </summary>
    WMISnapShot CreateAndSaveSnapshot()
    {
        WMINotifier wmiEngine = new WMINotifier();
        WMISnapShot snapshot = null;
        snapshot = wmiEngine.CreateAndSaveSnapshot(TaskInfo);
        if (!TaskInfo.bMinimizeNetworkTraffic && AppStartup.IsFullVersion)
        {
            wmiEngine.PerformEventCollection(snapshot, TaskInfo);
        }

        return snapshot;
    }

    /// <summary>
    /// Get snapshots [after a certain datetime], sorted. Return full path name for each snapshot
    /// </summary>
    public List<string> GetSnapshotPaths(DateTime time, string serverPath, string snapPath)
    {
        List<string> List = new List<string>();
        List<DateTime> Allfiles = SCMLib.SCSnapshot.GetAvailableSnapshots(snapPath);
        // Walks the list from its end and keeps only times strictly after time, building full
        // paths under serverPath. The final Sort orders the path strings, not the DateTime values.
        for (int i = Allfiles.Count - 1; i > -1; i--)
            if (Allfiles[i] > time)
                List.Add(Path.Combine(serverPath, SCMLib.SCSnapshot.ConstructFileName(Allfiles[i])));
        List.Sort();
        return List;
    }

    /// <summary>
    /// Builds the admin mail from the report. When the snapshot has errors, each non-empty error
    /// text is written on its own line to a file in the user's Personal folder, and that file is
    /// attached. The mail is sent in every case, including a null snapshot.
    /// </summary>
    void CreateErrorsFile(WMISnapShot snapshot, string report)
    {
        string r_pst;

        AdminMailer ReportGenerator = new AdminMailer(TaskInfo, report);

        if (snapshot != null && snapshot.snapErrors.Count > 0)
        {
            r_pst = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + StringResolver.ResolveString(-1268140368);

            Trace.TraceInformation("Save warnings to file " + r_pst);

            System.IO.StreamWriter objWriter = new System.IO.StreamWriter(r_pst);

            for (int i = 0; i < snapshot.snapErrors.Count; i++)
            {
                if (!string.IsNullOrEmpty(snapshot.snapErrors[i].m_serr))
                {
                    objWriter.WriteLine(snapshot.snapErrors[i].m_serr);

                    objWriter.Flush();
                }
            }

            objWriter.Close();

            ReportGenerator.SetAttachmentPath(r_pst);
        }

        ReportGenerator.SendToAdmins();

    }

    /// <summary>
    /// Day and month are printed without zero padding, so day 5 of month 3 appears as 5.3 before
    /// the year. Fifteen non-breaking spaces follow, then the long time string in the current
    /// culture.
    /// </summary>
    public static string FormatDateTime(DateTime ClickedTime)
    {
        string DispMessage = String.Format(
            "Here is your report |on {0}.{1}.{2}",
            ClickedTime.Day, ClickedTime.Month, ClickedTime.Year);

        string DispTime = ClickedTime.ToLongTimeString();

        string strDispMessage = "&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;&nbsp;";

        return DispMessage + strDispMessage + DispTime;
    }
}
