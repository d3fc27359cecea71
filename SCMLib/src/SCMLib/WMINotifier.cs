/*
 * Builds the per-server change report for a task and creates and saves the snapshot that the
 * report reads. CreateAndSaveSnapshot captures and saves a WMISnapShot, runs event collection in
 * the full version and prunes old dumps. BuildReport or BuildReportWithChanges then walks the
 * snapshot's dump paths and makes one WMIReportPuzzle per server. Each puzzle goes through
 * AppendPuzzleToReport, which carries the header, error text, body and counters between servers
 * through ref parameters and closes the report at the last index. The shared summary is reset
 * before each build, and m_fsc ends up holding the changes of the last server processed.
 */
using System;
using System.IO;
using System.Text;
using System.Diagnostics;
using System.Security.Principal;
using System.Management;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using EllaVanLib;
using EllaVanLib.DataBase.SC;
using SCMLib.DataCollecting;

namespace SCMLib
{
    /// <summary>
    /// Summary description for WMINotifier.
    /// </summary>
	public class WMINotifier
    {
        /// <summary>
        /// Holds the SCChanges of the most recently processed server; BuildReport fills it through
        /// puzzle.CreateReport and BuildReportWithChanges assigns it directly, then both stamp the
        /// server name and first-snapshot time on it.
        /// </summary>
        public SCChanges m_fsc = null;
        public static WMIParser m_Parser;
        public static WMIErrorParser m_ErrorParser;
        public static Hashtable m_OmitWMIPaths;
        public static Hashtable m_OmitWMIObjects;
	    public static Hashtable m_WMIPropNames;
	    public static WMIClassVirtualizer m_ClassVirtualizer = null;
		private bool bSaveFailedSnapshots;
        public WMINotifier()
		{
		}

        /// <summary>
        /// Resolves in two steps: a host name is resolved to its first address, and the method
        /// calls itself with that address, which then takes the reverse-lookup branch. The result
        /// is the short host name rather than an IP, e.g. "srv01.corp.local" or its address both
        /// end as "srv01"; a name with no addresses comes back unchanged.
        /// </summary>
        public static string GetServerIpBy(string m_server)
        {
            IPAddress ip = null;
            if (!IPAddress.TryParse(m_server, out ip))
            {
                IPAddress[] addr = Dns.GetHostEntry(m_server).AddressList;
                if (addr.Length > 0)
                {
                    m_server = addr[0].ToString();
                    return GetServerIpBy(m_server);
                }
            }
            else
            {
                m_server = Dns.GetHostByAddress(m_server).HostName;
                // Keeps only the part before the first dot; an index of 0 (leading dot) or -1 (no
                // dot) leaves the full name.
                int firstComponentIndex = m_server.IndexOf(".");
                if (firstComponentIndex > 0)
                    m_server = m_server.Substring(0, firstComponentIndex);
            }
            return m_server;
        }

        /// <summary>
        /// Runs an EventCollector over the task; the returned text is what PerformEventCollection
        /// records as a snapshot error when it is non-empty.
        /// </summary>
        public string RunCollectEvents(CTaskInfo m_TaskInfo)
        {
            string errors = string.Empty;
            EventCollector collector = new EventCollector();
            collector.CollectEvents(m_TaskInfo);
            return errors;
        }

        public void PerformEventCollection(WMISnapShot snap, CTaskInfo m_TaskInfo)
        {
            string errors = RunCollectEvents(m_TaskInfo);
            if (string.IsNullOrEmpty(errors) == false)
            {
                if (snap != null && snap.snapErrors != null)
                    snap.snapErrors.Add(new WMISnapShot.WMISnapError(errors, true, snap.snapErrors.Count));
            }
        }

        /// <summary>
        /// Joins year, month, day, hour, minute and second with Constants.tilda, without zero
        /// padding, so month 3 appears as "3" rather than "03"; MergeSavedDumps uses the result as
        /// the name of its merged dump file.
        /// </summary>
        public static String DateUnification(DateTime dt)
        {
            return dt.Year + Constants.tilda + dt.Month + Constants.tilda + dt.Day + Constants.tilda +
                    dt.Hour + Constants.tilda + dt.Minute + Constants.tilda + dt.Second;
        }

        /// <summary>
        /// Variant of BuildReport that reads changes already computed into snap.list_changes keyed
        /// by lower-case server name, instead of comparing a dump with its predecessor. Servers
        /// without an entry are skipped, and each failure is traced so the loop moves on to the
        /// next server.
        /// </summary>
        public string BuildReportWithChanges(WMISnapShot snap, CTaskInfo m_TaskInfo, DateTime snap_timestamp)
        {
            bSaveFailedSnapshots = true;
            string strReport = string.Empty;
            StringBuilder sbReportBody = new StringBuilder();
            int maxResult = 0;
            string reportHeader = string.Empty;
            StringBuilder sbReportErrors = new StringBuilder();

            // Resets the summary shared by all puzzles; the last AppendPuzzleToReport call writes
            // the accumulated result, so this must run before the loop.
            WMIReportPuzzle.InitAccumulateSummary();

            int allBodiesCount = 0, allServersCount = 0, allSuccessesCount = 0, allWarningsCount = 0;
            string reportNoChanges = string.Empty;
            string reportForAll = string.Empty;
            string reportForSome = string.Empty;

            if (snap != null && snap.lstPathDumps != null)
            {
                Trace.TraceInformation("HKLM SavedDump pathdumpcount==" + snap.lstPathDumps.Count.ToString());
                // The footer goes after the last server that has a change entry.
                int lastIndex = snap.lstPathDumps.FindLastIndex(delegate(string p) { return snap.list_changes[WMISnapShot.GetServerNameByPathDamp(p).ToLower()] != null; });

                for (int i = 0; i < snap.lstPathDumps.Count; i++)
                {
                    try
                    {
                        string pathDump = snap.lstPathDumps[i];
                        if( Program.m_bFullVersion )
                        {
                            string strTransportPath = Path.Combine(m_TaskInfo.strLocalSavePath, SCSnapshot.GetServerNameByPathDamp( pathDump ) );
                            // Only the full version merges saved dump files from the per-server
                            // folder under the task's local save path; the file name is built from
                            // the snapshot timestamp plus the snapshot extension.
                            MergeSavedDumps( snap, m_TaskInfo, i, pathDump, EllaVanLib.AD_Utils.ConstructFileName( snap_timestamp ) + "." + SCSnapshot.GetSnapshotFileExt(), strTransportPath);
                        }
                        WMIReportPuzzle puzzle = new WMIReportPuzzle(m_TaskInfo, snap_timestamp);

                        puzzle.serverName = WMISnapShot.GetServerNameByPathDamp(snap.lstPathDumps[i]);
                        puzzle.isAccumulateSummary = true;
                        // The first snapshot error whose m_index equals this server's position
                        // marks the puzzle as having an attachment and copies its audit-problem
                        // flag; later matches are ignored because of the break.
                        for (int ix = 0; ix < snap.snapErrors.Count; ix++)
                            if (snap.snapErrors[ix].m_index == i)
                            {
                                puzzle.isAttach = true;
                                puzzle.isAuditProblem = snap.snapErrors[ix].m_isAuditProblem;
                                break;
                            }

                        // A server with no change entry is skipped before it is counted, so
                        // allServersCount counts only servers that reach the report.
                        SCChanges changes = (SCChanges)snap.list_changes[puzzle.serverName.ToLower()];
                        if (changes == null)
                            continue;

                        allServersCount++;
                        // Changes must be calculated before the puzzle renders them into report
                        // text.
                        WMIChangeBuilder.CalculateChanges(changes);
                        puzzle.CreateReportByChanges(changes);
                        m_fsc = changes;
                        System.GC.Collect();
                        System.GC.WaitForPendingFinalizers();

                        try
                        {
                            if (m_fsc != null)
                            {
                                m_fsc.strServerName = puzzle.serverName;
                                m_fsc.dt_First_Snapshot = changes.dt_First_Snapshot;
                            }
                            // The index passed is Count-1 for the last server that has changes, so
                            // the footer closes the report there. For example, with four dumps
                            // where only servers 1 and 2 have entries, lastIndex is 2 and server 3
                            // is skipped by the continue above.
                            AppendPuzzleToReport(snap, sbReportBody, ref maxResult, ref reportHeader, sbReportErrors, ref allBodiesCount, allServersCount, ref allSuccessesCount, ref allWarningsCount, ref reportNoChanges, ref reportForAll, ref reportForSome, i == lastIndex ? snap.lstPathDumps.Count - 1 : i, puzzle);
                        }
                        catch (Exception ex)
                        {
                            Trace.TraceInformation("Exception of BuildReport method");
                            Trace.TraceInformation(ex.Message);
                            Trace.TraceInformation(ex.StackTrace);
                            // CTaskInfo.strError is static, so only the first exception in a run
                            // is recorded and logged; a non-empty strErrorGP overwrites it and
                            // logs that text instead.
                            if (string.IsNullOrEmpty(CTaskInfo.strError))
                            {
                                CTaskInfo.strError = "Exception Error: " + DateTime.Now.ToUniversalTime() + " : " + ex.Message;
                                CEventLog.GetInstance().LogEvent("WMIAgentService", CTaskInfo.strError);
                            }
                            if (!string.IsNullOrEmpty(m_TaskInfo.strErrorGP))
                            {
                                CTaskInfo.strError = "Exception Error: " + DateTime.Now.ToUniversalTime() + " : " + ex.Message;
                                Trace.TraceError(CTaskInfo.strError);
                                CEventLog.GetInstance().LogEvent("WMIAgentService", m_TaskInfo.strErrorGP);
                            }
                        }
                    }
                    catch (Exception ex1)
                    {
                        // Catches failures outside the inner handler, such as the dump merge or
                        // puzzle creation, and moves on to the next server.
                        Trace.TraceInformation("Exception in 2. BuildReport at processing [" + snap.lstPathDumps[i] + "]" + ex1.ToString());
                    }
                }
            }
            else
            {
                Trace.TraceWarning("TaskConfiguration.CurrentSnapshotPath is null. Check installation, write/read permissions.");
            }

            // Error text is separated from the body by Constants.endl only when there is error
            // text; with no servers processed the result is an empty string.
            strReport = reportHeader + sbReportErrors.ToString() + (sbReportErrors.Length == 0 ? string.Empty : Constants.endl) + sbReportBody.ToString();
            return strReport;
        }

        /// <summary>
        /// Folds one server's puzzle into the running report. The header comes from the puzzle with
        /// the highest-ranked condition seen so far. Error lines, body rows and first-run or
        /// no-changes messages are collected into their own builders and strings. At the last index
        /// it adds the footer, the accumulated summary and the first-run or no-changes message.
        /// </summary>
        private static void AppendPuzzleToReport(WMISnapShot snap, StringBuilder sbReportBody, ref int maxResult, ref string reportHeader, StringBuilder sbReportErrors, ref int bodiesCount, int serversCount, ref int successesCount, ref int warningsCount, ref string reportNoChanges, ref string reportForAll, ref string reportForSome, int index, WMIReportPuzzle puzzle)
        {
            // Ranks used to choose the header; a puzzle replaces the header only when the first
            // condition it meets in the chain ranks above maxResult. For example, a server with
            // changes sets 30, and a later server with an attachment raises it to 50 and takes
            // over the header.
            int resultWarnings = 70;
            int resultAuditProblem = 60;
            int resultAttach = 50;
            int resultErrors = 40;
            int resultChanges = 30;
            int resultSuccess = 20;

            // Because the checks form an else-if chain, a puzzle that meets a condition already
            // outranked falls through to later checks. A first-run warning at rank 70 can
            // therefore still replace a header chosen at rank 60.
            if (puzzle.isAuditProblem && maxResult < resultAuditProblem)
            {
                reportHeader = puzzle.reportHeader;
                maxResult = resultAuditProblem;
            }
            else if (puzzle.isAttach && maxResult < resultAttach)
            {
                reportHeader = puzzle.reportHeader;
                maxResult = resultAttach;
            }
            else if (puzzle.reportErrors.Count > 0 && maxResult < resultErrors)
            {
                reportHeader = puzzle.reportHeader;
                maxResult = resultErrors;
            }
            // Some changes
            else if (!puzzle.isNoChanges && maxResult < resultChanges)
            {
                reportHeader = puzzle.reportHeader;
                maxResult = resultChanges;
            }
            else if (puzzle.resultFirstRun == WMIReportFirstRunResult.Warnings && maxResult < resultWarnings)
            {
                reportHeader = puzzle.reportHeader;
                maxResult = resultWarnings;
            }
            else if (puzzle.resultFirstRun == WMIReportFirstRunResult.Success && maxResult < resultSuccess)
            {
                reportHeader = puzzle.reportHeader;
                maxResult = resultSuccess;
            }
            else if (maxResult < 1)
            {
                reportHeader = puzzle.reportHeader;
                maxResult = 1;
            }

            // Each puzzle contributes to only one of four places: its errors, its body rows, a
            // first-run counter, or the no-changes message.
            if (puzzle.reportErrors.Count > 0)
            {
                foreach (string strError in puzzle.reportErrors)
                {
                    Trace.TraceInformation("Err=" + strError);
                    sbReportErrors.Append(strError + Constants.endl);
                }
            }
            else if (!puzzle.isNoChanges)
            {
                bodiesCount++;
                // The body header and column names are written only once, before the first server
                // that has changes.
                if (bodiesCount == 1)
                {
                    sbReportBody.Append(puzzle.reportBodyHeader);
                    sbReportBody.Append(puzzle.reportBodyColumnNames);
                }
                sbReportBody.Append(puzzle.reportBodyRows);
            }
            else if (puzzle.resultFirstRun != WMIReportFirstRunResult.Normal)
            {
                // First runing of snapshot
                if (puzzle.resultFirstRun == WMIReportFirstRunResult.Success)
                {
                    // A success takes the first-run headers only while no warning or success has
                    // been seen, whereas a warning takes them while no warning has been seen. A
                    // warning that follows successes therefore replaces the success text.
                    if (warningsCount == 0 && successesCount == 0)
                    {
                        reportForAll = puzzle.reportBodyHeader;
                        reportForSome = puzzle.reportBodyHeaderAlternate;
                    }
                    successesCount++;
                }
                // Other warnings
                else
                {
                    if (warningsCount == 0)
                    {
                        reportForAll = puzzle.reportBodyHeader;
                        reportForSome = puzzle.reportBodyHeaderAlternate;
                    }
                    warningsCount++;
                }
            }
            else
            {
                // Only the first server's no-changes message is kept.
                if (reportNoChanges.Length == 0)
                {
                    reportNoChanges = puzzle.reportNoChanges;
                }
                Trace.TraceInformation("Body=" + reportNoChanges);
            }

            // The closing block runs only when the caller passes the last index, adding the body
            // footer and the accumulated summary if any body was written.
            if (index == snap.lstPathDumps.Count - 1)
            {
                if (bodiesCount > 0)
                {
                    sbReportBody.Append(puzzle.reportBodyFooter);
                    puzzle.SetReportAccumulateSummary();
                    sbReportBody.Append(puzzle.reportSummary);
                }
                // When every counted server was a first run, for example 3 warnings plus successes
                // out of 3 servers, the "for all" text is used, otherwise the "for some" text. The
                // no-changes message is added only if no body exists and not all servers were
                // first runs.
                if (reportForAll.Length > 0)
                {
                    if (warningsCount + successesCount == serversCount)
                        sbReportErrors.Append(reportForAll);
                    else
                        sbReportErrors.Append(reportForSome);
                }
                //dont put noChanges into header
                if (bodiesCount == 0 && string.IsNullOrEmpty(reportNoChanges) == false && warningsCount + successesCount != serversCount)
                    sbReportErrors.Append((sbReportErrors.Length == 0 ? string.Empty : Constants.endl) + reportNoChanges);
                // The report footer comes from the last puzzle and is written even when the body
                // is otherwise empty.
                sbReportBody.Append(puzzle.reportFooter);
            }
        }

        /// <summary>
        /// Scans snapshot files in dirNameToInsert. Each file dated after the specific-file date up
        /// to the dump's date, or from the dump's date up to now, is added as an audit-problem
        /// snapshot error. Files in the second range are also appended to a dump named by
        /// DateUnification of the dump date and then deleted.
        /// </summary>
        private static void MergeSavedDumps(WMISnapShot snap, CTaskInfo m_TaskInfo, int index, String path_dump, String datetimeForSpecificFile, String dirNameToInsert)
        {
            string[] filesFound = Directory.GetFiles(dirNameToInsert, SCSnapshot.GetSnapshotFileNameFilter(), SearchOption.TopDirectoryOnly);
            // Both bounds are read with the dump-path date format and converted to local time so
            // they compare with the file dates below.
            DateTime dateFileName = AD_Utils.ParseDateTime(datetimeForSpecificFile, Constants.datetimeDumpPathFormat).ToLocalTime();
            DateTime datePrevFileName = AD_Utils.ParseDateTime(path_dump, Constants.datetimeDumpPathFormat).ToLocalTime();

            string savedDump = null;
            try
            {
                foreach (String s in filesFound)
                {
                    DateTime dateNow = DateTime.Now;
                    DateTime dateFile = AD_Utils.ParseDateTime(s, SCSnapshot.GetSnapshotFileExt()).ToLocalTime();
                    if ((dateFile > dateFileName && dateFile <= datePrevFileName) || (dateFile >= datePrevFileName && dateFile < dateNow))
                    {
                        StreamReader sr1 = new StreamReader(s);
                        savedDump = sr1.ReadToEnd();
                        sr1.Close();

                        // Empty files add no error but can still be merged below.
                        if (string.IsNullOrEmpty(savedDump) == false)
                        {
                            if (snap != null && snap.snapErrors != null)
                                snap.snapErrors.Add(new WMISnapShot.WMISnapError(savedDump, true, snap.snapErrors.Count));
                        }

                        if (dateFile >= datePrevFileName && dateFile < dateNow)
                        {
                            string destFile = Path.Combine(dirNameToInsert, DateUnification(datePrevFileName.ToUniversalTime()) + "." + SCSnapshot.GetSnapshotFileExt());
                            // Appends rather than overwrites, so several newer files accumulate
                            // into the one dated file; the source is then deleted so it is not
                            // merged again on a later run.
                            File.AppendAllText(destFile, File.ReadAllText(s)); //Merging dumps
                            File.Delete(s);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure, such as a missing directory or an unparseable date, stops the
                // remaining files but does not stop the report.
                Trace.TraceError("Failed to rebuild dump from differences: at WMINotifier.td(): " + ex.Message);
            }
        }

        /// <summary>
        /// Full version only: asks RegistryAuditing for audited registry paths that could not be
        /// read on this server and, if there are any, adds one snapshot error listing them one per
        /// line, ending with a blank line.
        /// </summary>
        private static void AddUnomittedRegistryErrors(WMISnapShot snap, CTaskInfo m_TaskInfo, int index)
        {
            if (Program.m_bFullVersion)
            {
                RegistryAuditing ra = new RegistryAuditing(m_TaskInfo.ServerList);
                String curentServerName = WMISnapShot.GetServerNameByPathDamp(snap.lstPathDumps[index]);
                List<string> unomitedList = ra.GetUnOmitedAuditPaths(curentServerName);
                if (unomitedList.Count > 0)
                {
                    string strUnmittedRegistryKeys = curentServerName + " : The following keys from Audited Registry Keys are not accessible: " + Environment.NewLine;
                    foreach (string path in unomitedList)
                        strUnmittedRegistryKeys += path + Environment.NewLine;
                    strUnmittedRegistryKeys += Environment.NewLine;
                    snap.snapErrors.Add(new WMISnapShot.WMISnapError(strUnmittedRegistryKeys, true, snap.snapErrors.Count));
                }
            }
        }

        /// <summary>
        /// Builds the report by comparing each server's dump with its previous dump through
        /// WMIReportPuzzle. It merges saved dumps and adds registry-access errors first in the full
        /// version. Exceptions while appending are logged without stopping the loop.
        /// </summary>
        public string BuildReport(WMISnapShot snap, CTaskInfo m_TaskInfo)
        {
            string strReport = string.Empty;
            StringBuilder sbReportBody = new StringBuilder();
            int maxResult = 0;
            string reportHeader = string.Empty;
            StringBuilder sbReportErrors = new StringBuilder();

            WMIReportPuzzle.InitAccumulateSummary();

            int allBodiesCount = 0, allServersCount = 0, allSuccessesCount = 0, allWarningsCount = 0;
            string reportNoChanges = string.Empty;
            string reportForAll = string.Empty;
            string reportForSome = string.Empty;

            for (int i=0; i<snap.lstPathDumps.Count; i++)
            {
                string pathDump = snap.lstPathDumps[i];
                string previousDump = string.Empty;
                // An empty dump path leaves previousDump empty, which the puzzle receives as
                // having no earlier dump.
                if (pathDump.Length > 0)
                    previousDump = WMISnapShot.GetPreviousDump(pathDump);

                Trace.TraceInformation("HKLM SavedDump=" + pathDump);
                Trace.TraceInformation("HKLM PrevDump=" + previousDump);

                if (Program.m_bFullVersion)
                {
                    String pureDirName = Path.GetDirectoryName(pathDump);
                    // Here the previous dump supplies the lower date bound and the current dump
                    // the upper one, and the folder is the current dump's directory.
                    MergeSavedDumps(snap, m_TaskInfo, i, pathDump, previousDump, pureDirName);
                    AddUnomittedRegistryErrors(snap, m_TaskInfo, i);
                }
                WMIReportPuzzle puzzle = new WMIReportPuzzle(previousDump, pathDump, m_TaskInfo);

                puzzle.serverName = WMISnapShot.GetServerNameByPathDamp(snap.lstPathDumps[i]);
                puzzle.isAccumulateSummary = true;
                for (int ix=0; ix<snap.snapErrors.Count; ix++)
                    if (snap.snapErrors[ix].m_index == i)
                    {
                        puzzle.isAttach = true;
                        puzzle.isAuditProblem = snap.snapErrors[ix].m_isAuditProblem;
                        break;
                    }

                // Counted before the report is appended, so serversCount reflects servers seen so
                // far.
                allServersCount++;
                // Fills m_fsc with this server's changes as a side effect; the name and
                // first-snapshot time are stamped on it just below.
                puzzle.CreateReport(ref m_fsc);
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();

                try
                {
                    if (m_fsc != null)
                    {
                        m_fsc.strServerName = puzzle.serverName;
                        m_fsc.dt_First_Snapshot = WMISnapShot.ParseDateTime(pathDump);
                    }
                    // With minimized network traffic the loop returns after the first server with
                    // a fixed change-count marker instead of a report, and a missing previous dump
                    // resets the first-snapshot time to DateTime.MinValue.
                    if (m_TaskInfo.bMinimizeNetworkTraffic)
                    {
                        if (string.IsNullOrEmpty(previousDump) && m_fsc != null)
                            m_fsc.dt_First_Snapshot = DateTime.MinValue;
                        return CTaskInfo.strCountChanges + "=1";
                    }

                    // Passes i directly, so the footer is written only when the last dump in the
                    // list is processed.
                    AppendPuzzleToReport(snap, sbReportBody, ref maxResult, ref reportHeader, sbReportErrors, ref allBodiesCount, allServersCount, ref allSuccessesCount, ref allWarningsCount, ref reportNoChanges, ref reportForAll, ref reportForSome, i, puzzle);
                }
                catch (Exception ex)
                {
                    Trace.TraceInformation("Exception of BuildReport method");
                    Trace.TraceInformation(ex.Message);
                    Trace.TraceInformation(ex.StackTrace);
                    if (string.IsNullOrEmpty(CTaskInfo.strError))
                    {
                        CTaskInfo.strError = "Exception Error: " + DateTime.Now.ToUniversalTime() + " : " + ex.Message;
                        CEventLog.GetInstance().LogEvent("WMIAgentService", CTaskInfo.strError);
                    }
                    if (!string.IsNullOrEmpty(m_TaskInfo.strErrorGP))
                    {
                        CTaskInfo.strError = "Exception Error: " + DateTime.Now.ToUniversalTime() + " : " + ex.Message;
                        Trace.TraceError(CTaskInfo.strError);
                        CEventLog.GetInstance().LogEvent("WMIAgentService", m_TaskInfo.strErrorGP);
                    }
                }
            }

            strReport = reportHeader + sbReportErrors.ToString() + (sbReportErrors.Length == 0 ? string.Empty : Constants.endl) + sbReportBody.ToString();
            return strReport;
        }

        /// <summary>
        /// Loads text resources, captures the snapshot and saves it, then prunes old dumps for
        /// every server path. The snapshot object is returned even after a failure, which is
        /// recorded in CTaskInfo.strError.
        /// </summary>
        public WMISnapShot CreateAndSaveSnapshot(CTaskInfo m_TaskInfo)
        {
            Program.LoadTextFiles();

            WMISnapShot snap = null;
            // Minimized network traffic limits the snapshot to the local machine name.
            if (m_TaskInfo.bMinimizeNetworkTraffic)
                snap = new WMISnapShot(m_TaskInfo, System.Environment.MachineName);
            else
                snap = new WMISnapShot(m_TaskInfo);
            try
            {
                snap.SaveSnapshot();

                // Event collection runs only in the full version and only when traffic is not
                // minimized.
                if (Program.m_bFullVersion && m_TaskInfo.bMinimizeNetworkTraffic == false)
                    PerformEventCollection(snap, m_TaskInfo);

                try
                {
                    for (int i = 0; i < snap.lstPathDumps.Count; i++)
                    {
                        // With minimized traffic the default retention of ManageOldDumps applies.
                        // Otherwise the history setting gives months times 31 days, e.g. 3 months
                        // keeps 93 days, and 0 when history is off.
                        if (m_TaskInfo.bMinimizeNetworkTraffic )
                            WMISnapShot.ManageOldDumps(snap.lstPathDumps[i]);
                        else
                            WMISnapShot.ManageOldDumps(snap.lstPathDumps[i], m_TaskInfo.bSaveHistory ? m_TaskInfo.iMonthsToSave * 31 : 0);
                    }
                }
                catch (Exception ex2)
                {
                    // Pruning failures are traced and logged but do not mark the snapshot as
                    // failed.
                    Trace.TraceError(string.Format("WMINotifier.CreateAndSaveShapshot() failed: {0}", ex2.Message + ex2.StackTrace));
                    CEventLog.GetInstance().LogEvent("WMIAgentService", string.Format("WMINotifier.CreateAndSaveShapshot() failed: {0}", ex2.Message));
                }
            }
            catch (Exception ex)
            {
                // A save failure skips event collection and pruning.
                CTaskInfo.strError = "Snapshot Error: " + ex.Message;
                Trace.TraceError("Exception of CreateAndSaveSnapshot method" + ex.Message + "///" + ex.StackTrace);
            }
            return snap;
        }
    }
}
