/*
 * Starts the agent as its own mono-service process, with SCM_AGENT_ROOT set to a fresh temp root,
 * and waits for its messages folder to appear. The test then writes two Security events, collects
 * them through the agent and pulls the compressed log back to check their ids. Finally it stops
 * the service with SIGTERM and requires it to exit within 30 seconds. The same root is set in this
 * process, so AgentConfigurator and ClientSession here find the service's folders. Dispose clears
 * that variable and deletes the root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ICSharpCode.SharpZipLib.GZip;
using RepositoryLib;
using SCMLib;
using SCMLib.Agent;
using SCMLib.Agent.Operations;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;
using Xunit;
using ServerSession = SCMLib.ServerSessions.Version0.ServerSession;

namespace Security.Tests.Agent
{
    /// <summary>
    /// The agent service as the README starts it (mono-service). Alone, after the tests that run
    /// in parallel: the agent's folders follow SCM_AGENT_ROOT, which is process-wide.
    /// </summary>
    [CollectionDefinition("AgentService", DisableParallelization = true)]
    public class AgentServiceCollection
    {
    }

    [Collection("AgentService")]
    public class AgentServiceTests : IDisposable
    {
        private readonly string root = Path.Combine(Path.GetTempPath(), "agentsvc-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(AgentConfigurator.AgentRootVariable, null);
            try { Directory.Delete(root, true); } catch (IOException) { }
        }

        [Fact]
        public void ServiceStartedByMonoServiceAnswersAClientAndStops()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // --no-daemon keeps the service in the foreground, so the Process object tracks it. -l
            // puts the lock file in this test's root, -d runs it from the test binaries' folder,
            // and -m names it.
            ProcessStartInfo start = new ProcessStartInfo("mono-service", "--no-daemon -l:" + Path.Combine(root, "agent.lock") + " -d:" + dir + " -m:SCMAgentTest SCMAgentService.exe");
            start.UseShellExecute = false;
            start.WorkingDirectory = dir;
            start.EnvironmentVariables[AgentConfigurator.AgentRootVariable] = root;
            // MONO_IOMAP=all lets Mono map Windows-style paths (backslashes, case differences)
            // onto the file system for the child process.
            start.EnvironmentVariables["MONO_IOMAP"] = "all";
            Directory.CreateDirectory(root);
            // This must match the child's variable, or the client side below would look for the
            // agent in other folders.
            Environment.SetEnvironmentVariable(AgentConfigurator.AgentRootVariable, root);

            bool stopped;
            using (Process service = Process.Start(start))
            {
                try
                {
                    DateTime until = DateTime.UtcNow.AddSeconds(30);
                    // Polls every 200 ms for up to 30 seconds without failing on timeout. If the
                    // folder never appears, the client calls below are what fail.
                    while (!Directory.Exists(AgentConfigurator.GetInstance().AgentLocalMessagesDirectory) && DateTime.UtcNow < until)
                        Thread.Sleep(200);

                    // Two Security events of this machine's event-log store, which the service shares.
                    const string source = "AgentServiceTests";
                    if (!EventLog.SourceExists(source))
                        EventLog.CreateEventSource(new EventSourceCreationData(source, "Security"));
                    // last becomes the highest index already in the log. With LastRn set to last,
                    // the collection should then bring only the two entries written next. For
                    // example, if the log ends at index 57, only 58 and 59 are new.
                    uint last = 0;
                    using (EventLog log = new EventLog("Security"))
                        foreach (EventLogEntry entry in log.Entries)
                            last = Math.Max(last, (uint)entry.Index);
                    EventLog.WriteEntry(source, "User account created: alice", EventLogEntryType.SuccessAudit, 4720);
                    EventLog.WriteEntry(source, "User account changed: alice", EventLogEntryType.SuccessAudit, 4738);

                    using (ClientSession session = new ClientSession("localhost"))
                    {
                        AgentHelper helper = new AgentHelper(session, 20);
                        helper.Nop();
                        Assert.Equal(EditionType.FreeEdition, helper.GetAgentEdition());

                        // Collected on the agent, then pulled by the name the session stores, as the collection run does,
                        // and read from the client's copy once the agent's storage is gone.
                        ServerSession current = new ServerSession();
                        current.Node = new BaseNode { ServerData = new ServerData { ServerName = "localhost" } };
                        current.AgentPersistentStorage = helper.CreatePersistentStorage();
                        DataSaver ds = new DataSaver(Path.Combine(root, "client"), "Current", current);
                        SCMLib.TaskInfo.Version2.CTaskInfo task = new SCMLib.TaskInfo.Version2.CTaskInfo();
                        task.Configuration.Audit = AuditType.None;
                        task.Configuration.Audit.Flags.Add(ReportFlags.LUG);
                        helper.CollectEvents(ds, new List<LastEventInfo> { new LastEventInfo { LogName = "Security", LastRn = last } }, task, 120);
                        // The run must record exactly one event log file in the session, here for
                        // Security.
                        EventLogFile security = Assert.Single(ds.Session.EventLogs);
                        // The file is pulled under the name the session stores, before the storage
                        // is removed, so the check below reads only the client's copy.
                        helper.PullDataFromStorage(ds.SaveToDir, new StorageData(current.AgentPersistentStorage, security.FileName), 120);
                        helper.RemovePersistentStorage(current.AgentPersistentStorage);

                        string[] events;
                        // The file is gzip-compressed text with one record per line.
                        // RemoveEmptyEntries drops the empty piece after the final newline before
                        // each line is parsed.
                        using (StreamReader r = new StreamReader(new GZipInputStream(File.OpenRead(Path.Combine(ds.SaveToDir, security.FileName)))))
                            events = r.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
                        Assert.Equal(new uint[] { 4720, 4738 }, events.Select(e => EventLogRecord.Parse(e).EventID));
                        // The audit-policy checks need netapi32: they come back as warnings.
                        Assert.Contains(ds.Session.Errors, e => e.Severity == SeverityLevel.Warning);
                    }
                }
                finally
                {
                    // mono-service stops the service (OnStop) on SIGTERM.
                    using (Process kill = Process.Start("kill", "-TERM " + service.Id))
                        kill.WaitForExit();
                    // Waits up to 30 seconds for a clean exit and kills the process only if it is
                    // still running, so no service is left behind. The assert runs after the using
                    // block has disposed the process.
                    stopped = service.WaitForExit(30000);
                    if (!stopped)
                        service.Kill();
                }
            }
            Assert.True(stopped);
        }
    }
}
