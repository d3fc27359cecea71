/*
 * Stand-in for the COM collect engine (CollectEngineLib): the real engine reads remote event logs
 * through agents or RPC and packs files. This one reads the named log of this machine from the
 * event-log store that Mono keeps (MONO_EVENTLOG_TYPE=local:DIR), from the last stored position on,
 * writes the new events as a gzip'd event file in the task's save path, named as AdevtFile.CreateFileName
 * (the result gives that name, as the callers store it beside their session; one
 * key~value#key~value line per event: EID, TYPE, TMWRITTEN, RECNUM, COMPUTER, SOURCE, CATEGORY,
 * SUBJOSESSID, STR0.., then the fields the older event reader ELEntry reads: EventType, ThreadID,
 * UtcTime, Computer, EventLogRecordId, user and, for the event ids it handles, the insertion strings
 * under the names its branch for the id reads) and answers with the result XML that TaskResultClass reads.
 * Servers other than this machine cannot be reached and get error 53.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
using EventCollectorLib;
using ICSharpCode.SharpZipLib.GZip;
using ICSharpCode.SharpZipLib.Zip;
using RepositoryLib;

namespace CollectEngineLib
{
    public interface IFileCompress
    {
        void PackFile(string sourceFile, string zipFile);
    }

    /// <summary>Packs one file into a zip archive.</summary>
    public class FileCompressClass : IFileCompress
    {
        public void PackFile(string sourceFile, string zipFile)
        {
            using (FileStream src = File.OpenRead(sourceFile))
            using (ZipOutputStream zip = new ZipOutputStream(File.Create(zipFile)))
            {
                zip.PutNextEntry(new ZipEntry(Path.GetFileName(sourceFile)) { DateTime = File.GetLastWriteTime(sourceFile) });
                src.CopyTo(zip);
                zip.CloseEntry();
            }
        }
    }

    public interface ICollectSession
    {
        string AddTask(string taskXml);
        void Run(string sessionName);
        string GetTaskResult(string taskId);
    }

    public interface CollectSession : ICollectSession
    {
    }

    public interface ICollectEngine
    {
        CollectSession CreateSession(string server, bool useAgent);
    }

    public interface ICollectEngine_2
    {
        ICollectSession CreateSession(string server, bool useAgent, bool compress);
    }

    public class CollectEngineClass : ICollectEngine
    {
        public CollectSession CreateSession(string server, bool useAgent)
        {
            return new CollectSessionClass(server);
        }
    }

    public class CollectEngine_2Class : ICollectEngine_2
    {
        public ICollectSession CreateSession(string server, bool useAgent, bool compress)
        {
            return new CollectSessionClass(server);
        }
    }

    public class CollectSessionClass : CollectSession
    {
        private readonly string server;
        private readonly Dictionary<string, XmlDocument> tasks = new Dictionary<string, XmlDocument>();
        private readonly Dictionary<string, string> results = new Dictionary<string, string>();

        public CollectSessionClass(string server)
        {
            this.server = server;
        }

        public string AddTask(string taskXml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(taskXml);
            string id = Guid.NewGuid().ToString();
            tasks[id] = doc;
            return id;
        }

        public void Run(string sessionName)
        {
            foreach (KeyValuePair<string, XmlDocument> task in tasks)
                results[task.Key] = RunTask(task.Value.DocumentElement);
        }

        public string GetTaskResult(string taskId)
        {
            string result;
            if (!results.TryGetValue(taskId, out result))
                throw new ArgumentException("Unknown task " + taskId);
            return result;
        }

        private static string Text(XmlElement task, string name)
        {
            XmlNode node = task.SelectSingleNode(name);
            return node == null ? string.Empty : node.InnerText;
        }

        private string RunTask(XmlElement task)
        {
            string log = Text(task, "EventLog");
            string warning = string.Empty, fileName = string.Empty, errorText = string.Empty;
            int errorCode = 0;
            try
            {
                if (!IsThisMachine(server))
                {
                    errorCode = 53;
                    errorText = "The network path to " + server + " was not found";
                }
                else if (!EventLog.Exists(log))
                    warning = "The event log " + log + " does not exist";
                else
                    fileName = SaveNewEvents(log, Text(task, "SavePath"), uint.Parse(Text(task, "LastRecord")));
            }
            catch (Exception ex)
            {
                errorCode = 1;
                errorText = ex.Message;
            }
            return TaskResultClass.Build(log, fileName, warning, errorCode, errorText);
        }

        private static bool IsThisMachine(string name)
        {
            if (name == "." || string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase))
                return true;
            IPAddress ip;
            return IPAddress.TryParse(name, out ip) && IPAddress.IsLoopback(ip);
        }

        private string SaveNewEvents(string log, string savePath, uint lastRecord)
        {
            List<EventLogEntry> entries = new List<EventLogEntry>();
            using (EventLog eventLog = new EventLog(log))
            {
                foreach (EventLogEntry entry in eventLog.Entries)
                    if ((uint)entry.Index > lastRecord)
                        entries.Add(entry);
            }
            if (entries.Count == 0)
                return string.Empty;
            EventLogEntry first = entries[0], last = entries[entries.Count - 1];
            string path = Path.Combine(savePath, AdevtFile.CreateFileName(server, log, (uint)first.Index, first.TimeWritten.ToUniversalTime(), (uint)last.Index, last.TimeWritten.ToUniversalTime()));
            using (StreamWriter writer = new StreamWriter(new GZipOutputStream(File.Create(path)), new UTF8Encoding(false)))
            {
                foreach (EventLogEntry entry in entries)
                    writer.WriteLine(FormatEvent(entry));
            }
            return Path.GetFileName(path);
        }

        private static string FormatEvent(EventLogEntry entry)
        {
            StringBuilder line = new StringBuilder();
            Append(line, "EID", ((int)(entry.InstanceId & 0xFFFF)).ToString());
            Append(line, "TYPE", entry.EntryType == EventLogEntryType.SuccessAudit ? "S" : entry.EntryType == EventLogEntryType.FailureAudit ? "F" : entry.EntryType.ToString());
            Append(line, "TMWRITTEN", Repository.TimeToDWORD(entry.TimeWritten.ToUniversalTime()).ToString("x"));
            Append(line, "RECNUM", entry.Index.ToString());
            Append(line, "COMPUTER", entry.MachineName);
            Append(line, "SOURCE", entry.Source);
            Append(line, "CATEGORY", entry.CategoryNumber.ToString());
            Append(line, "SUBJOSESSID", entry.UserName);
            string[] strings = entry.ReplacementStrings ?? new string[0];
            for (int i = 0; i < strings.Length; i++)
                Append(line, "STR" + i, strings[i]);
            AppendNamedFields(line, entry, strings);
            return line.ToString();
        }

        // For each event id ELEntry handles, the field names its branch for the id reads and the
        // insertion string each holds, in the order the branch needs them (a SID before the name it screens).
        private static readonly Dictionary<int, string> NamedStrings = new Dictionary<int, string>
        {
            // user and group created, changed, deleted: target name and domain, subject name and domain
            { 4720, "UserID=0 C1=1 C5=4 ObjectValueName=5" },
            { 4726, "UserID=0 C1=1 C5=4 ObjectValueName=5" },
            { 4731, "UserID=0 C1=1 C5=4 ObjectValueName=5" },
            { 4734, "UserID=0 C1=1 C5=4 ObjectValueName=5" },
            { 4735, "UserID=0 C1=1 C5=4 ObjectValueName=5" },
            { 4738, "C1=1 C2=2 ObjectValueName=5 ObjectName=6" },
            // member added to and removed from a local group: group, its domain, subject name and domain
            { 4732, "C2=2 SubjectUserName=3 ObjectName=6 OperationType=7" },
            { 4733, "C2=2 ObjectName=6 OperationType=7" },
            // registry value changed: subject SID, name, domain, key, value, operation, old and new value
            { 4657, "UserID=0 C1=1 C2=2 C5=4 ObjectValueName=5 OperationType=7 OldValueType=8 OldValue=9 NewValueType=10 NewValue=11" },
            // audit policy changed: subject SID, name, domain
            { 4719, "UserID=0 C1=1 C2=2" },
            // service installed: the image path
            { 7045, "C2=1" },
            // product installed and removed: the product
            { 11707, "UserID=0" },
            { 11724, "UserID=0" },
        };

        private static void AppendNamedFields(StringBuilder line, EventLogEntry entry, string[] strings)
        {
            int id = (int)(entry.InstanceId & 0xFFFF);
            DateTime utc = entry.TimeWritten.ToUniversalTime();
            string time = Repository.TimeToDWORD(utc).ToString("x");
            // The installer branches read EventType as the time, the others as Success or Failure.
            Append(line, "EventType", id == 11707 || id == 11724 ? time
                : entry.EntryType == EventLogEntryType.SuccessAudit ? "Success" : entry.EntryType == EventLogEntryType.FailureAudit ? "Failure" : entry.EntryType.ToString());
            Append(line, "ThreadID", time);
            Append(line, "UtcTime", utc.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture));
            Append(line, "Computer", entry.MachineName);
            Append(line, "EventLogRecordId", entry.Index.ToString());
            Append(line, "user", entry.UserName);
            string spec;
            if (!NamedStrings.TryGetValue(id, out spec))
                return;
            foreach (string field in spec.Split(' '))
            {
                string[] pair = field.Split('=');
                int index = int.Parse(pair[1]);
                if (index < strings.Length)
                    Append(line, pair[0], strings[index]);
            }
        }

        private static void Append(StringBuilder line, string key, string value)
        {
            if (line.Length > 0)
                line.Append('#');
            line.Append(key).Append('~').Append((value ?? string.Empty).Replace('#', ' ').Replace('~', ' ').Replace('\r', ' ').Replace('\n', ' '));
        }
    }
}
