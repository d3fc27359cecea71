using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Text;
using EllaVanLib;
using ICSharpCode.SharpZipLib.GZip;

namespace SCMLib
{
    /// <summary>
    /// The older per-server snapshot: for each server of the task it reads the WMI classes the
    /// rule file (WMIOmitParameters.ini) names and writes them as a dump file into
    /// strSavePath\&lt;server&gt;\&lt;time&gt;.&lt;ext&gt; (gzip'd text, one object a line:
    /// \\server\path#property~value#...). Also names, lists and prunes those dump files.
    /// </summary>
    public class SCSnapshot
    {
        private const string SnapshotExt = "wmidump";
        private readonly CTaskInfo taskInfo;
        private readonly List<string> onlyServers;

        /// <summary>The dumps written by SaveSnapshot, one per server that answered.</summary>
        public List<string> lstPathDumps = new List<string>();

        /// <summary>Server index (in the task's list) -> what went wrong while snapshotting it.</summary>
        public List<KeyValuePair<int, string>> errors = new List<KeyValuePair<int, string>>();

        public SCSnapshot(CTaskInfo ti)
        {
            taskInfo = ti;
        }

        /// <summary>Snapshots only the named server of the task (the local snapshot of an agent run).</summary>
        public SCSnapshot(CTaskInfo ti, string server) : this(ti)
        {
            onlyServers = new List<string>(new string[] { server });
        }

        /// <summary>Snapshots each server; a server that cannot be read is noted in errors.</summary>
        public void SaveSnapshot()
        {
            List<string> servers = onlyServers ?? taskInfo.ServerList;
            DateTime now = DateTime.UtcNow;
            for (int i = 0; i < servers.Count; i++)
            {
                string server = servers[i];
                string dir = GetDumpDir(server);
                string path = Path.Combine(dir, ConstructFileName(now));
                try
                {
                    Directory.CreateDirectory(dir);
                    List<string> lines = ReadServer(server);
                    WriteDump(path, lines);
                    lstPathDumps.Add(path);
                }
                catch (Exception ex)
                {
                    Trace.TraceError("SCSnapshot: snapshot of " + server + " failed: " + ex);
                    errors.Add(new KeyValuePair<int, string>(i, server + ": " + ex.Message));
                    if (File.Exists(path))
                        File.Delete(path);
                }
            }
        }

        /// <summary>The dump lines of the server's objects of each audited WMI class.</summary>
        private static List<string> ReadServer(string server)
        {
            ManagementScope scope = new ManagementScope(string.Format(@"\\{0}\root\cimv2", server));
            scope.Connect();
            List<string> lines = new List<string>();
            foreach (string className in GetAuditedClasses())
            {
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, new ObjectQuery("SELECT * FROM " + className)))
                {
                    foreach (ManagementObject obj in searcher.Get())
                    {
                        List<KeyValuePair<string, string>> props = new List<KeyValuePair<string, string>>();
                        foreach (PropertyData prop in obj.Properties)
                            props.Add(new KeyValuePair<string, string>(prop.Name, prop.Value == null ? null : Convert.ToString(prop.Value)));
                        lines.Add(FormatDumpLine(server, obj.Path.RelativePath, props));
                    }
                }
            }
            return lines;
        }

        private static IEnumerable<string> GetAuditedClasses()
        {
            if (WMINotifier.m_Parser != null)
                return WMINotifier.m_Parser.GetClassNames();
            return new string[0];
        }

        /// <summary>
        /// One dump line: \\server\path then #property~value for each property that has a value
        /// and is not omitted (OmitParameters.txt: "property" or "class.property").
        /// </summary>
        public static string FormatDumpLine(string server, string relativePath, IEnumerable<KeyValuePair<string, string>> props)
        {
            StringBuilder line = new StringBuilder("\\\\" + server + "\\" + Funcs.EscapeString(relativePath, false));
            string className = WMIChangeBuilder.GetWmiClassName(relativePath);
            foreach (KeyValuePair<string, string> prop in props)
            {
                if (prop.Value == null || IsOmitted(className, prop.Key))
                    continue;
                line.Append(controls.Delemiter).Append(prop.Key).Append(controls.Equial).Append(Funcs.EscapeString(prop.Value, false));
            }
            return line.ToString();
        }

        private static bool IsOmitted(string className, string property)
        {
            Hashtable omit = WMINotifier.m_OmitWMIPaths;
            return omit != null && (omit.ContainsKey(property) || omit.ContainsKey(className + "." + property));
        }

        /// <summary>Writes the lines gzip'd in the dump encoding, as the snapshot reader reads them.</summary>
        public static void WriteDump(string path, IEnumerable<string> lines)
        {
            using (StreamWriter w = new StreamWriter(new GZipOutputStream(File.Create(path)), Globals.EncodingDumpFile))
            {
                foreach (string line in lines)
                    w.WriteLine(line);
            }
        }

        /// <summary>Extension of a dump file, without the dot.</summary>
        public static string GetSnapshotFileExt()
        {
            return SnapshotExt;
        }

        public static string GetSnapshotFileNameFilter()
        {
            return "*." + SnapshotExt;
        }

        /// <summary>File name of the dump taken at the time.</summary>
        public static string ConstructFileName(DateTime dt)
        {
            return AD_Utils.ConstructFileName(dt) + "." + SnapshotExt;
        }

        /// <summary>The time in a dump's file name or path; DateTime.MinValue when it holds none.</summary>
        public static DateTime ParseDateTime(string path)
        {
            return AD_Utils.ParseDateTime(path, "." + SnapshotExt);
        }

        /// <summary>The server a dump belongs to: the name of the folder it lies in.</summary>
        public static string GetServerNameByPathDamp(string path)
        {
            return Path.GetFileName(Path.GetDirectoryName(path));
        }

        /// <summary>The folder of a server's dumps.</summary>
        public static string GetDumpDir(string server)
        {
            return Path.Combine(CTaskInfo.strSavePath, server);
        }

        /// <summary>The servers that have at least one dump under the save path.</summary>
        public static string[] GetAvailableSnapshotServer()
        {
            List<string> servers = new List<string>();
            if (Directory.Exists(CTaskInfo.strSavePath))
            {
                foreach (string dir in Directory.GetDirectories(CTaskInfo.strSavePath))
                {
                    if (Directory.GetFiles(dir, GetSnapshotFileNameFilter()).Length > 0)
                        servers.Add(Path.GetFileName(dir));
                }
            }
            servers.Sort(StringComparer.OrdinalIgnoreCase);
            return servers.ToArray();
        }

        /// <summary>The times of a server's dumps (a server name or its dump folder), earliest first.</summary>
        public static List<DateTime> GetAvailableSnapshots(string server)
        {
            string dir = Directory.Exists(server) ? server : GetDumpDir(server);
            List<DateTime> times = new List<DateTime>();
            if (Directory.Exists(dir))
            {
                foreach (string file in Directory.GetFiles(dir, GetSnapshotFileNameFilter()))
                {
                    DateTime time = ParseDateTime(file);
                    if (time != DateTime.MinValue)
                        times.Add(time);
                }
            }
            times.Sort();
            return times;
        }

        /// <summary>The latest dump of the same folder taken before this one; empty when there is none.</summary>
        public static string GetPreviousDump(string path)
        {
            DateTime current = ParseDateTime(path);
            string dir = Path.GetDirectoryName(path);
            string previous = string.Empty;
            DateTime previousTime = DateTime.MinValue;
            foreach (string file in Directory.GetFiles(dir, GetSnapshotFileNameFilter()))
            {
                DateTime time = ParseDateTime(file);
                if (time < current && time > previousTime)
                {
                    previous = file;
                    previousTime = time;
                }
            }
            return previous;
        }

        /// <summary>Keeps the dump and the one before it; older dumps are deleted.</summary>
        public static void ManageOldDumps(string path)
        {
            ManageOldDumps(path, 0);
        }

        /// <summary>
        /// Deletes the dumps of the folder older than the given number of days before this dump;
        /// 0 keeps no history. This dump and the one before it always stay.
        /// </summary>
        public static void ManageOldDumps(string path, int days)
        {
            string previous = GetPreviousDump(path);
            DateTime limit = ParseDateTime(path).AddDays(-days);
            foreach (string file in Directory.GetFiles(Path.GetDirectoryName(path), GetSnapshotFileNameFilter()))
            {
                if (string.Equals(file, path, StringComparison.OrdinalIgnoreCase) || string.Equals(file, previous, StringComparison.OrdinalIgnoreCase))
                    continue;
                if (ParseDateTime(file) < limit)
                    File.Delete(file);
            }
        }
    }
}
