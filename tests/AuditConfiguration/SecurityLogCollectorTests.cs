/*
 * Checks SecurityLogCollector.EventCollect against this machine's Security log. WriteAccountEvent
 * writes an event through a registered source and returns its record index. Collect builds a
 * server session and a task whose audit is None plus the LUG flag, runs the collector into a
 * DataSaver under the test folder, and returns the event files it made. ReadEvents unpacks a gzip
 * file into its lines.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using ICSharpCode.SharpZipLib.GZip;
using SCMLib;
using SCMLib.Agent.Operations;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;
using Xunit;
using ServerSession = SCMLib.ServerSessions.Version0.ServerSession;

namespace Security.Tests.AuditConfiguration
{
    // Events go into this machine's Security log in Mono's local event-log store
    // (MONO_EVENTLOG_TYPE=local:DIR, set by the test command), shared with the collection's other writers: one at a time.
    [Collection("SnapshotReport")]
    public class SecurityLogCollectorTests : IDisposable
    {
        /// <summary>
        /// The source is created only when missing, since it may remain in the store from an
        /// earlier run.
        /// </summary>
        private const string Source = "AuditConfigurationTests";
        private readonly string dir = Path.Combine(Path.GetTempPath(), "slc" + Guid.NewGuid().ToString("N"));

        public SecurityLogCollectorTests()
        {
            Directory.CreateDirectory(dir);
            if (!EventLog.SourceExists(Source))
                EventLog.CreateEventSource(new EventSourceCreationData(Source, "Security"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private static int WriteAccountEvent(string user)
        {
            EventLog.WriteEntry(Source, "User account created: " + user, EventLogEntryType.SuccessAudit, 4720);
            // The newest entry is the one just written only while no other writer adds to the log
            // in between, which the shared collection keeps apart.
            using (EventLog log = new EventLog("Security"))
                return log.Entries[log.Entries.Count - 1].Index;
        }

        private List<EventLogFile> Collect(string server, List<LastEventInfo> lei, List<Error> errors)
        {
            ServerSession session = new ServerSession();
            session.Node = new BaseNode { ServerData = new ServerData { ServerName = server } };
            SCMLib.TaskInfo.Version2.CTaskInfo task = new SCMLib.TaskInfo.Version2.CTaskInfo();
            // Audit is reset to None first, so LUG is the only flag set.
            task.Configuration.Audit = AuditType.None;
            task.Configuration.Audit.Flags.Add(ReportFlags.LUG);
            List<EventLogFile> logs = new List<EventLogFile>();
            // The collector writes its files into dir under the name Current and adds one
            // EventLogFile to logs for each log it saved.
            new SecurityLogCollector(new DataSaver(dir, "Current", session), task, "test", true).EventCollect(logs, lei, errors);
            return logs;
        }

        private string[] ReadEvents(EventLogFile file)
        {
            // Event files are gzip-compressed text with one event per line.
            using (StreamReader r = new StreamReader(new GZipInputStream(File.OpenRead(Path.Combine(dir, file.FileName)))))
                return r.ReadToEnd().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void CollectsTheSecurityEventsOfAServerSessionFromTheLastStoredEventOn()
        {
            int first = WriteAccountEvent("alice");
            WriteAccountEvent("bob");
            List<Error> errors = new List<Error>();

            // LastRn is the last record already stored, so first - 1 makes alice's event the first
            // new one. The log name is given in lower case, yet the file still comes back as
            // Security.
            List<EventLogFile> logs = Collect("localhost", new List<LastEventInfo> { new LastEventInfo { LogName = "security", LastRn = (uint)first - 1 } }, errors);

            Assert.Empty(errors);
            EventLogFile file = Assert.Single(logs);
            Assert.Equal("Security", file.LogName);
            Assert.Equal("localhost", file.ServerName);
            string[] events = ReadEvents(file);
            Assert.Equal(2, events.Length);
            Assert.Contains("alice", events[0]);
            Assert.Contains("bob", events[1]);

            // From the last stored event on, nothing new: no file.
            List<EventLogFile> again = Collect("localhost", new List<LastEventInfo> { SecurityLogCollector.GetLastEvent(file) }, errors);
            Assert.Empty(again);
        }

        [Fact]
        public void UnreachableServerGivesAnErrorAndNoFile()
        {
            List<Error> errors = new List<Error>();
            // An unknown host fails at its Security log and yields one Error-level entry naming
            // that log, with an empty file list.
            Assert.Empty(Collect("server-that-is-not-here", new List<LastEventInfo>(), errors));
            Error error = Assert.Single(errors);
            Assert.Equal(SeverityLevel.Error, error.Severity);
            Assert.Contains("Security", error.Text);
        }
    }
}
