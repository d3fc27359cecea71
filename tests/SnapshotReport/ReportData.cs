using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.GZip;
using RepositoryLib;
using SCMLib;

namespace Security.Tests.SnapshotReport
{
    /// <summary>
    /// A save path with one server's dump files (as SCSnapshot writes them) and event files (as
    /// the event collector writes them).
    /// </summary>
    internal sealed class ReportData : IDisposable
    {
        public const string Server = "SRV1";
        public readonly string Root = Path.Combine(Path.GetTempPath(), "sr-" + Guid.NewGuid().ToString("N"));

        public ReportData()
        {
            Directory.CreateDirectory(Dir);
        }

        public string Dir
        {
            get { return Path.Combine(Root, Server); }
        }

        public static KeyValuePair<string, string> P(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }

        /// <summary>A service object's dump line.</summary>
        public static string Service(string name, string startMode)
        {
            return SCSnapshot.FormatDumpLine(Server, "Win32_Service.Name=\"" + name + "\"",
                new[] { P("Name", name), P("StartMode", startMode) });
        }

        /// <summary>Writes the dump of the time and gives its path.</summary>
        public string Dump(DateTime utc, params string[] lines)
        {
            string path = Path.Combine(Dir, SCSnapshot.ConstructFileName(utc));
            SCSnapshot.WriteDump(path, lines);
            return path;
        }

        /// <summary>Seconds since 1970 in hex, as the collector writes TMWRITTEN.</summary>
        public static string Hex(DateTime utc)
        {
            return ((uint)(utc - new DateTime(1970, 1, 1)).TotalSeconds).ToString("x");
        }

        /// <summary>One event line as the collector writes it.</summary>
        public static string Event(int id, DateTime utc, string source, string user, params string[] strings)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("EID~").Append(id).Append("#TYPE~S#TMWRITTEN~").Append(Hex(utc)).Append("#RECNUM~1#COMPUTER~").Append(Server)
              .Append("#SOURCE~").Append(source).Append("#CATEGORY~0#SUBJOSESSID~").Append(user);
            for (int i = 0; i < strings.Length; i++)
                sb.Append("#STR").Append(i).Append('~').Append(strings[i]);
            return sb.ToString();
        }

        /// <summary>A gzip'd event file of the log in the server's folder, named as the repository names it.</summary>
        public void EventFile(string log, DateTime first, DateTime last, params string[] lines)
        {
            string name = AdevtFile.CreateFileName(Server, log, 1, first, (uint)lines.Length, last);
            using (StreamWriter w = new StreamWriter(new GZipOutputStream(File.Create(Path.Combine(Dir, name))), new UTF8Encoding(false)))
            {
                foreach (string line in lines)
                    w.WriteLine(line);
            }
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
