using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using EllaVanLib;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using RepositoryLib;
using SCMLib.EventAnalysis;
using SCMLib.Impl;
using SCMLib.ServerSessions;

namespace SCMLib
{
    /// <summary>
    /// The older form of the change builder that the snapshot report (WMIReportPuzzle) calls:
    /// compares two dump files of one server by path and gives the changes as SCChanges, each
    /// change carrying the audit line of its class for the event-log attribution (ELEntry).
    /// </summary>
    public partial class WMIChangeBuilder
    {
        /// <summary>The progress window of the report run, or null.</summary>
        public ProgressBarF m_pbar;

        public WMIChangeBuilder(SCMLib.CTaskInfo ti)
            : this(null, null, new SidTranslator(new SidResolver()))
        {
        }

        /// <summary>
        /// The changes from the earlier dump to the later one (both dump files of the server as
        /// SCSnapshot writes them).
        /// </summary>
        public SCChanges Compare(string pathDumpPrev, string pathDump, string serverName)
        {
            DateTime previous = SCSnapshot.ParseDateTime(pathDumpPrev);
            SystemSnapshotFile f1 = new SystemSnapshotFile(Path.GetFileName(pathDumpPrev), DumpFileType.dumpPerMachine);
            SystemSnapshotFile f2 = new SystemSnapshotFile(Path.GetFileName(pathDump), DumpFileType.dumpPerMachine);
            List<ExtChange> exts = Compare(Path.GetDirectoryName(pathDump), f1, f2, serverName);

            SCChanges changes = new SCChanges(serverName);
            changes.dt = SCSnapshot.ParseDateTime(pathDump);
            changes.dt_First_Snapshot = previous;
            int previousSeconds = (int)Repository.TimeToDWORD(previous);
            foreach (ExtChange ext in exts)
            {
                SCChangeElem elem = ext.Change;
                string className = ext.Rule != null ? ext.Rule.ObjectName : null;
                WMIAuditParser audit = WMINotifier.m_Parser != null ? WMINotifier.m_Parser.FindAudit(className) : null;
                if (audit == null && ext.Rule != null && ext.Rule.auditType != WMIAuditType.NONE)
                    audit = new WMIAuditParser(ext.Rule.auditType.ToString());
                // ELEntry's account events name a local user \User\<name>.
                if (elem.strObjectType == "User")
                    elem.strObjectPath = @"\User\" + elem.strObjectPath.Substring(elem.strObjectPath.IndexOf("://") + 3);
                elem.Audit = audit;
                elem.ww_timespamp = previousSeconds;
                changes.changes.Add(elem);
            }
            CalculateChanges(changes);
            return changes;
        }

        /// <summary>Counts the added, removed and modified objects of the changes.</summary>
        public static void CalculateChanges(SCChanges changes)
        {
            changes.added = 0;
            changes.removed = 0;
            changes.modified = 0;
            foreach (SCChangeElem elem in changes.changes)
            {
                switch (elem.ctChangeType)
                {
                    case ChangeType.Added:
                        changes.added++;
                        break;
                    case ChangeType.Removed:
                        changes.removed++;
                        break;
                    case ChangeType.Modified:
                        changes.modified++;
                        break;
                }
            }
        }

        /// <summary>The path of a file beside the library (the program's data files).</summary>
        public static string GetFilePathByExecModule(string fileName)
        {
            return Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), fileName);
        }
    }
}
