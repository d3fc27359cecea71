using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using RepositoryLib;
using SCMLib;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;

namespace Security.Tests.Analysis
{
    /// <summary>
    /// A session folder with snapshot files and event files as the collection run writes them.
    /// </summary>
    internal sealed class AnalysisData : IDisposable
    {
        public const string Server = "SRV1";
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "an-" + Guid.NewGuid().ToString("N"));

        public AnalysisData()
        {
            Directory.CreateDirectory(Dir);
        }

        /// <summary>
        /// One snapshot line: the object path and property values escaped as the snapshot
        /// writer escapes them, joined as path#prop~value#...
        /// </summary>
        public static string Line(string path, params string[] propValues)
        {
            StringBuilder sb = new StringBuilder(Funcs.EscapeString(path, false));
            for (int i = 0; i + 1 < propValues.Length; i += 2)
                sb.Append('#').Append(propValues[i]).Append('~').Append(Funcs.EscapeString(propValues[i + 1], false));
            return sb.ToString();
        }

        /// <summary>A gzip'd snapshot (one object a line: \\server\path#prop~value#...).</summary>
        public SystemSnapshotFile Snapshot(string name, params string[] lines)
        {
            using (StreamWriter w = new StreamWriter(new GZipOutputStream(File.Create(Path.Combine(Dir, name))), Globals.EncodingDumpFile))
            {
                foreach (string line in lines)
                    w.WriteLine("\\\\" + Server + "\\" + line);
            }
            return new SystemSnapshotFile(name, DumpFileType.dumpPerMachine);
        }

        /// <summary>Seconds since 1970 in hex, as the collector writes TMWRITTEN.</summary>
        public static string Hex(DateTime utc)
        {
            return ((uint)(utc - new DateTime(1970, 1, 1)).TotalSeconds).ToString("x");
        }

        /// <summary>One event line as the collector writes it; fields are key~value pairs.</summary>
        public static string Event(int id, DateTime utc, string user, params string[] fields)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("EID~").Append(id).Append("#TYPE~S#TMWRITTEN~").Append(Hex(utc)).Append("#RECNUM~1#COMPUTER~").Append(Server)
              .Append("#SOURCE~Test#CATEGORY~0#SUBJOSESSID~").Append(user);
            foreach (string f in fields)
                sb.Append('#').Append(f);
            return sb.ToString();
        }

        /// <summary>A gzip'd event file of the log, named as the repository names it.</summary>
        public EventLogFile EventFile(string log, DateTime first, DateTime last, params string[] lines)
        {
            string name = AdevtFile.CreateFileName(Server, log, 1, first, (uint)lines.Length, last);
            using (StreamWriter w = new StreamWriter(new GZipOutputStream(File.Create(Path.Combine(Dir, name))), new UTF8Encoding(false)))
            {
                foreach (string line in lines)
                    w.WriteLine(line);
            }
            return new EventLogFile(name, Server, log);
        }

        public static ServerSession Session(DateTime start, SystemSnapshotFile snapshot, params EventLogFile[] logs)
        {
            ServerSession s = new ServerSession();
            s.Edition = Globals.Edition;
            s.Version = new Version(ServerSession.VerString);
            s.Node = new BaseNode();
            s.Node.ServerData.ServerName = Server;
            s.StartTime = start;
            s.SystemSnapshots.Add(snapshot);
            s.EventLogs.AddRange(logs);
            return s;
        }

        public void Dispose()
        {
            try { Directory.Delete(Dir, true); } catch (IOException) { }
        }
    }
}
