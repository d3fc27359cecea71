using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SCMLib.DataCollecting
{
    /// <summary>
    /// The older form of the snapshot that the console program and the notifier call: built from
    /// the root CTaskInfo, it snapshots the task's servers through SCSnapshot into per-server dump
    /// files (lstPathDumps), keeps the errors per server (snapErrors) and the changes the agents
    /// brought (list_changes), and names, lists and prunes dump files.
    /// </summary>
    public partial class WMISnapShot
    {
        /// <summary>An error of the snapshot run, tied to the index of the server's dump.</summary>
        [Serializable]
        public class WMISnapError
        {
            public string m_serr;
            public bool m_isAuditProblem;
            public int m_index;

            public WMISnapError(string serr, bool isAuditProblem, int index)
            {
                m_serr = serr;
                m_isAuditProblem = isAuditProblem;
                m_index = index;
            }
        }

        private SCSnapshot oldSnapshot;

        public List<WMISnapError> snapErrors = new List<WMISnapError>();
        public List<string> lstPathDumps = new List<string>();

        /// <summary>Server name (lower case) -> SCChanges an agent reported for it.</summary>
        public Hashtable list_changes = new Hashtable();

        public WMISnapShot(SCMLib.CTaskInfo ti)
        {
            oldSnapshot = new SCSnapshot(ti);
        }

        /// <summary>Snapshots only the named server (the local snapshot).</summary>
        public WMISnapShot(SCMLib.CTaskInfo ti, string server)
        {
            oldSnapshot = new SCSnapshot(ti, server);
        }

        private void SaveOldSnapshot()
        {
            oldSnapshot.SaveSnapshot();
            lstPathDumps.AddRange(oldSnapshot.lstPathDumps);
            foreach (KeyValuePair<int, string> error in oldSnapshot.errors)
                snapErrors.Add(new WMISnapError(error.Value, false, error.Key));
        }

        /// <summary>
        /// Reads a properties file beside the program ("key=value" or bare "key" lines, '#' and
        /// '!' comments); a missing file gives an empty table.
        /// </summary>
        public static Hashtable LoadProperties(string fileName)
        {
            return SCMGeneral.LoadProperties(fileName);
        }

        /// <summary>
        /// Reads the display names of WMI properties ("class.property=display name" lines of
        /// WMIPropNames.ini; '[' section lines and ';' comments are skipped).
        /// </summary>
        public static Hashtable LoadPropnames(string fileName)
        {
            Hashtable names = new Hashtable(StringComparer.OrdinalIgnoreCase);
            string path = WMIChangeBuilder.GetFilePathByExecModule(fileName);
            if (!File.Exists(path))
                return names;
            foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
            {
                string text = line.Trim();
                if (text.Length == 0 || text[0] == ';' || text[0] == '[')
                    continue;
                int eq = text.IndexOf('=');
                if (eq > 0)
                    names[text.Substring(0, eq).Trim()] = text.Substring(eq + 1).Trim();
            }
            return names;
        }

        public static string GetPreviousDump(string path)
        {
            return SCSnapshot.GetPreviousDump(path);
        }

        public static void ManageOldDumps(string path)
        {
            SCSnapshot.ManageOldDumps(path);
        }

        public static void ManageOldDumps(string path, int days)
        {
            SCSnapshot.ManageOldDumps(path, days);
        }

        public static DateTime ParseDateTime(string path)
        {
            return SCSnapshot.ParseDateTime(path);
        }

        /// <summary>The dump's file name up to its extension (GetSnapshotFileExt follows).</summary>
        public static string ConstructFileName(DateTime dt)
        {
            return EllaVanLib.AD_Utils.ConstructFileName(dt) + ".";
        }

        public static string GetSnapshotFileExt()
        {
            return SCSnapshot.GetSnapshotFileExt();
        }

        public static string GetServerNameByPathDamp(string path)
        {
            return SCSnapshot.GetServerNameByPathDamp(path);
        }

        public static string[] GetAvailableSnapshotServer()
        {
            return SCSnapshot.GetAvailableSnapshotServer();
        }

        public static List<DateTime> GetAvailableSnapshots(string server)
        {
            return SCSnapshot.GetAvailableSnapshots(server);
        }

        public static string GetDumpDir(string server)
        {
            return SCSnapshot.GetDumpDir(server);
        }
    }
}
