/*
 * Passes a server session's collected changes, grouped by their rule's audit type, to
 * type-specific processors along with the matching event logs. Analyze builds the groups and picks
 * each processor and its logs through GetLogsByName. It gathers every group into one list, runs a
 * final collector over the System logs on that whole list, and then puts the result back into the
 * caller's list. A processor that throws is traced and recorded in errorList, and the rest of the
 * work still runs.
 */
using System;
using System.Collections.Generic;
using EllaVanLib.DataBase.FS;
using SCMLib.ServerSessions.Version0;
using SCMLib.ServerSessions;
using SCMLib.Properties;
using SCMLib.EventAnalysis.AuditTypes.Services;
using EllaVanLib.DataBase.SC;

namespace SCMLib.EventAnalysis
{
    public class SecurityEventAnalyzer
    {
        private ServerSession session;
        private string sessionDir;

        public SecurityEventAnalyzer(ServerSession currentSession, string sessionDir)
        {
            session = currentSession;
            this.sessionDir = sessionDir;
        }

        /// <summary>
        /// scc is both input and output: on return it holds the grouped changes in place of the
        /// originals. Changes whose Rule is null are skipped during grouping, so they are no longer
        /// in scc afterwards.
        /// </summary>
        public void Analyze(List<ExtChange> scc, SidResolver resolver, List<Error> errorList)
        {
            Dictionary<WMIAuditType, List<ExtChange>> dict = new Dictionary<WMIAuditType, List<ExtChange>>();
            dict[WMIAuditType.REGISTRY] = new List<ExtChange>(); // always processed, even when no change of this type was collected

            foreach (ExtChange scibit in scc)
            {
                if (scibit.Rule == null)
                    continue;

                List<ExtChange> list;
                // The first change of a given type creates its group; later ones join it in input
                // order.
                if (!dict.TryGetValue(scibit.Rule.auditType, out list))
                {
                    list = new List<ExtChange>();
                    dict[scibit.Rule.auditType] = list;
                }

                list.Add(scibit);
            }

            List<ExtChange> outlist = new List<ExtChange>();

            // Adding keys to dict inside this loop would make the enumeration throw
            // InvalidOperationException.
            foreach (WMIAuditType auditType in dict.Keys)
            {
                switch (auditType)
                {
                    case WMIAuditType.SOFTWARE:

                        // The task-scheduler and Security logs go to the processor as one list,
                        // with the task-scheduler files first.
                        EventLogChangeProcessor logProcessor = new EventLogChangeProcessor(sessionDir);
                        List<EventLogFile> combinedLogList = new List<EventLogFile>();
                        combinedLogList.AddRange(GetLogsByName(session.EventLogs, "Microsoft-Windows-TaskScheduler/Analytic"));
                        combinedLogList.AddRange(GetLogsByName(session.EventLogs, "Security"));
                        try
                        {
                            logProcessor.ProcessEventLogs(combinedLogList, dict[auditType]);
                        }
                        catch (Exception e)
                        {
                            // Each catch records the failure in the trace and as an Error for this
                            // server, then carries on; the group is still added to outlist.
                            Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, session.ServerName, e);
                            errorList.Add(new Error(SeverityLevel.Error, session.ServerName, string.Format(Resources.DataAnalysisErrors, session.ServerName, e.Message)));
                        }
                        break;

                    case WMIAuditType.REGISTRY:

                        // Unlike the other processors, this one also receives the SidResolver.
                        ServerChangeAnalyzer regAnalyzer = new ServerChangeAnalyzer(session, sessionDir, resolver);
                        // elfList is declared here and reused by later sections, because all
                        // sections of a switch share one scope.
                        List<EventLogFile> elfList = GetLogsByName(session.EventLogs, "Security");
                        try
                        {
                            regAnalyzer.ProcessEventLogs(elfList, dict[auditType]);
                        }
                        catch (Exception e)
                        {
                            Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, session.ServerName, e);
                            errorList.Add(new Error(SeverityLevel.Error, session.ServerName, string.Format(Resources.DataAnalysisErrors, session.ServerName, e.Message)));
                        }
                        break;

                    case WMIAuditType.SERVICE:
                        
                        AuditTypes.Services.Services serviceAnalyzer = new AuditTypes.Services.Services(sessionDir);
                        List<EventLogFile> serviceLogList = GetLogsByName(session.EventLogs, "System");
                        try
                        {
                            serviceAnalyzer.ApplyLogChanges(serviceLogList, dict[auditType]);
                        }
                        catch (Exception e)
                        {
                            Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, session.ServerName, e);
                            errorList.Add(new Error(SeverityLevel.Error, session.ServerName, string.Format(Resources.DataAnalysisErrors, session.ServerName, e.Message)));
                        }
                        break;

                    case WMIAuditType.COMPONENTS:
                        // Makes two passes over one group: Application logs first, then Security
                        // logs. Each pass has its own try, so a failure in the first does not skip
                        // the second.
                        EventLogChangeMerger componentReportNetwork = new EventLogChangeMerger(sessionDir);
                        List<EventLogFile> networkElfList = GetLogsByName(session.EventLogs, "Application");
                        try
                        {
                            componentReportNetwork.MergeEventLogChanges(networkElfList, dict[auditType]);
                        }
                        catch (Exception e)
                        {
                            Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, session.ServerName, e);
                            errorList.Add(new Error(SeverityLevel.Error, session.ServerName, string.Format(Resources.DataAnalysisErrors, session.ServerName, e.Message)));
                        }
                        RegistryChangeProcessor fa = new RegistryChangeProcessor(sessionDir);
                        elfList = GetLogsByName(session.EventLogs, "Security");
                        try
                        {
                            fa.ProcessEventLogs(elfList, dict[auditType]);
                        }
                        catch (Exception e)
                        {
                            Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, session.ServerName, e);
                            errorList.Add(new Error(SeverityLevel.Error, session.ServerName, string.Format(Resources.DataAnalysisErrors, session.ServerName, e.Message)));
                        }
                        break;

                    // File/folder and share groups take the same Security-log pass.
                    case WMIAuditType.FILESFOLDERS:
                    case WMIAuditType.SHARE:
                        RegistryChangeProcessor filesAnalyzer = new RegistryChangeProcessor(sessionDir);
                        elfList = GetLogsByName(session.EventLogs, "Security");
                        try
                        {
                            filesAnalyzer.ProcessEventLogs(elfList, dict[auditType]);
                        }
                        catch (Exception e)
                        {
                            Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, session.ServerName, e);
                            errorList.Add(new Error(SeverityLevel.Error, session.ServerName, string.Format(Resources.DataAnalysisErrors, session.ServerName, e.Message)));
                        }
                        break;

                    case WMIAuditType.STATIC:
                        // Static changes read no log: both who and when are set to the session
                        // start time, with the who entry keyed by the NotApplicable resource text.
                        foreach (ExtChange ec in dict[auditType])
                        {
                            ec.Change.hWhoChanged[Resources.NotApplicable] = session.StartTime;
                            ec.Change.when = session.StartTime;
                        }
                        break;
                }

                // A type with no case above is still added here, unchanged.
                outlist.AddRange(dict[auditType]);
            }

            {
                // Runs once over all groups together, after every per-type processor.
                EventLogChangeCollector policyAnalyzer = new EventLogChangeCollector(sessionDir);
                List<EventLogFile> elfList = GetLogsByName(session.EventLogs, "System");
                try
                {
                    policyAnalyzer.CollectChanges(elfList, outlist);
                }
                catch (Exception e)
                {
                    Tracer.TraceFormatInfo(Resources.DataAnalysisErrors, session.ServerName, e);
                    errorList.Add(new Error(SeverityLevel.Error, session.ServerName, string.Format(Resources.DataAnalysisErrors, session.ServerName, e.Message)));
                }
                // scc is refilled from outlist even when the collector threw.
                scc.Clear();
                scc.AddRange(outlist);
            }
        }

        /// <summary>
        /// Matches LogName ignoring case and returns a new list, empty when nothing matches.
        /// Several files with the same name are all returned, in their original order.
        /// </summary>
        public List<EventLogFile> GetLogsByName(List<EventLogFile> elfList, string logName)
        {
            List<EventLogFile> outlist = new List<EventLogFile>();
            foreach (EventLogFile elf in elfList)
                if (String.Equals(elf.LogName, logName, StringComparison.OrdinalIgnoreCase))
                    outlist.Add(elf);

            return outlist;
        }


    }

    
}
