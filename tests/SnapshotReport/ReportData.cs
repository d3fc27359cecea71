using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using CollectEngineLib;
using EventCollectorLib;
using RepositoryLib;
using SCMLib;

namespace Security.Tests.SnapshotReport
{
    /// <summary>
    /// A save path with one server's dump files (as SCSnapshot writes them) and event files (as
    /// the event collector writes them, through the collect engine).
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

        /// <summary>A local user's dump line.</summary>
        public static string User(string name, string disabled)
        {
            return SCSnapshot.FormatDumpLine(Server, "Win32_UserAccount.Domain=\"" + Server + "\",Name=\"" + name + "\"",
                new[] { P("Name", name), P("Domain", Server), P("LocalAccount", "True"), P("Disabled", disabled) });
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

        /// <summary>
        /// Writes the events into the log of this machine's event-log store (Mono's local store,
        /// MONO_EVENTLOG_TYPE=local:DIR; a new one when none is set) under the source, and collects
        /// the log's new events through the collect engine into an event file in the server's folder,
        /// whose path it gives.
        /// </summary>
        public string CollectEvents(string log, string source, params EventSpec[] events)
        {
            if (Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE") == null)
            {
                // The setting outlives this save path: the store is kept apart from it.
                string store = Path.Combine(Path.GetTempPath(), "sr-eventlog-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(store);
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + store);
            }
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, log);
            uint last = 0;
            using (EventLog eventLog = new EventLog(log))
            {
                foreach (EventLogEntry entry in eventLog.Entries)
                    last = Math.Max(last, (uint)entry.Index);
            }
            foreach (EventSpec e in events)
                EventLog.WriteEvent(source, new EventInstance(e.Id, 0, e.Type), e.Strings);

            TaskConfigClass task = new TaskConfigClass();
            task.SetEventLog(log);
            task.SetSavePath(Dir);
            task.SetLastPosition(last, 0);
            ICollectSession session = new CollectEngine_2Class().CreateSession("localhost", false, true);
            string id = session.AddTask(task.Commit());
            session.Run(Server);
            TaskResultClass result = new TaskResultClass();
            result.Init(session.GetTaskResult(id));
            if (result.ErrorCode != 0 || string.IsNullOrEmpty(result.EventFileName))
                throw new InvalidOperationException("No events collected: " + result.ErrorText + result.Warning);
            return Path.Combine(Dir, result.EventFileName);
        }

        public sealed class EventSpec
        {
            public long Id;
            public EventLogEntryType Type;
            public object[] Strings;
        }

        public static EventSpec Event(long id, EventLogEntryType type, params object[] strings)
        {
            return new EventSpec { Id = id, Type = type, Strings = strings };
        }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
