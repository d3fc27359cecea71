/*
 * Drives the in-process agent of AgentFixture through ClientSession over the localhost message
 * folders, one request per call. Ask sends a single operation by type and waits for its reply.
 * WaitFor polls, because the agent finishes aborts, session closes and folder removals on its own
 * thread after the reply has gone. The tests cover failing commands and the lifecycle of a long
 * operation: status, result, abort and cleanup. They also cover session folders, trace level,
 * storage paths and the audit, snapshot and analysis runs. The tests share the one running agent
 * and its configurator. Tests that change process-wide state, such as the trace level, put it
 * back.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using SCMLib;
using SCMLib.Agent;
using SCMLib.Agent.Operations;
using SCMLib.AuditConfigurator;
using SCMLib.Impl;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.TaskInfo.Version2;
using Xunit;
using ServerSession = SCMLib.ServerSessions.Version0.ServerSession;

namespace Security.Tests.Agent
{
    /// <summary>
    /// The operations and the message protocol's branches, through the agent of AgentFixture.
    /// </summary>
    [Collection("Agent")]
    public class AgentOperationTests
    {
        private readonly AgentFixture agent;

        public AgentOperationTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// Builds a request stamped with the session's id, whose command type is the string the
        /// agent maps back to TOperation. It then blocks in ReceiveMessage(20) for the matching
        /// reply. ReceiveMessage throws TimeoutException when no reply comes, as
        /// UnreadableMessageClosesTheSession shows.
        /// </summary>
        private static AgentMessage Ask<TOperation>(ClientSession session, object payload)
        {
            AgentMessage request = new AgentMessage(session.SessionId);
            request.CommandType = Operation.GetStringFromType<TOperation>();
            request.Payload = payload;
            session.SendMessage(request);
            return session.ReceiveMessage(20);
        }

        /// <summary>
        /// Polls every 100 ms for up to 20 seconds. The condition is evaluated once more after the
        /// loop, so a condition that turns true just at the deadline still returns true.
        /// </summary>
        private static bool WaitFor(Func<bool> condition)
        {
            DateTime until = DateTime.UtcNow.AddSeconds(20);
            while (!condition() && DateTime.UtcNow < until)
                Thread.Sleep(100);
            return condition();
        }

        [Fact]
        public void UnknownCommandFailsAndTheSessionGoesOn()
        {
            using (ClientSession session = new ClientSession("localhost"))
            {
                session.Open();
                AgentMessage request = new AgentMessage(session.SessionId);
                // No operation has this name, so the agent must answer with Failure. The
                // NoOperation request that follows shows that the same session still works
                // afterwards.
                request.CommandType = "SCMLib.Agent.Operations.NoSuchOperation";
                session.SendMessage(request);
                AgentMessage reply = session.ReceiveMessage(20);
                Assert.Equal(ResultType.Failure, reply.CommandStatus.Result);

                Assert.Equal(ResultType.Success, Ask<NoOperation>(session, null).CommandStatus.Result);
            }
        }

        [Fact]
        public void LongOperationIsPolledAbortedAndCleanedUp()
        {
            using (ClientSession session = new ClientSession("localhost"))
            {
                session.Open();
                Guid unknown = Guid.NewGuid();
                // A fresh Guid matches no operation on the agent, so the status, result and abort
                // requests all fail, and the status failure carries the text "no operation".
                Assert.Contains("no operation", Ask<QueringOperationStatus>(session, unknown).CommandStatus.ResultExceptionString);
                Assert.Equal(ResultType.Failure, Ask<QueringOperationResult>(session, unknown).CommandStatus.Result);
                Assert.Equal(ResultType.Failure, Ask<AbortingOperation>(session, unknown).CommandStatus.Result);

                // A push whose data never arrives runs until it is aborted.
                AgentMessage started = Ask<PushingRemoteFile>(session, new StorageData(Guid.NewGuid(), "a.txt"));
                // The reply to a long operation carries that operation's id as its payload, and
                // every later poll for this push uses that id.
                Guid op = started.GetPayload<Guid>();
                Assert.Equal(OperationStatusType.Running, Ask<QueringOperationStatus>(session, op).GetPayload<OperationStatusType>());
                // Asking for the result while the operation is still Running fails with "hasn't
                // finished" rather than blocking.
                Assert.Contains("hasn't finished", Ask<QueringOperationResult>(session, op).CommandStatus.ResultExceptionString);

                Assert.Equal(ResultType.Success, Ask<AbortingOperation>(session, op).CommandStatus.Result);
                // The abort only requests a stop, so the test polls until the status reads
                // Finished.
                Assert.True(WaitFor(() => Ask<QueringOperationStatus>(session, op).GetPayload<OperationStatusType>() == OperationStatusType.Finished));

                Assert.Equal(ResultType.Success, Ask<CleaningOperationData>(session, op).CommandStatus.Result);
                // Once its data has been cleaned, the id is unknown again, so the status query
                // fails just as it did for the unknown Guid above.
                Assert.Equal(ResultType.Failure, Ask<QueringOperationStatus>(session, op).CommandStatus.Result);
            }
        }

        [Fact]
        public void ClosingTheSessionRemovesItsFolder()
        {
            ClientSession session = new ClientSession("localhost");
            Guid id = session.Open();
            new AgentHelper(session, 20).Nop();
            // Each session has a folder named by its id under AgentLocalMessagesDirectory. After
            // the Nop round trip, that folder must exist.
            string folder = Path.Combine(agent.Configurator.AgentLocalMessagesDirectory, id.ToString());
            Assert.True(Directory.Exists(folder));

            session.Close();
            // The agent deletes the folder after handling the close, so the test waits instead of
            // checking at once.
            Assert.True(WaitFor(() => !Directory.Exists(folder)));
            Assert.False(session.IsOpened);
        }

        [Fact]
        public void UnreadableMessageClosesTheSession()
        {
            ClientSession session = new ClientSession("localhost");
            Guid id = session.Open();
            string folder = Path.Combine(agent.Configurator.AgentLocalMessagesDirectory, id.ToString());
            // Garbage is written under the name format of client messages. The agent cannot parse
            // it and closes the session, which removes its folder, and no reply ever comes, so
            // ReceiveMessage(1) times out.
            File.WriteAllText(Path.Combine(folder, string.Format(AgentMessage.ClientMessageFile, "00000000")), "not a message");

            Assert.True(WaitFor(() => !Directory.Exists(folder)));
            Assert.Throws<TimeoutException>(() => session.ReceiveMessage(1));
        }

        [Fact]
        public void TraceLevelIsSetAndSaved()
        {
            // Tracer.TraceLevel is shared with the agent in this process, so the old level is kept
            // here and restored in the finally block for the other tests.
            uint before = Tracer.TraceLevel;
            try
            {
                using (ClientSession session = new ClientSession("localhost"))
                    new AgentHelper(session, 20).SetTraceLevel(3);
                Assert.Equal(3u, Tracer.TraceLevel);
                // The new level must be both live in Tracer and written to the agent's saved
                // configuration.
                Assert.Equal(3u, agent.Configurator.LoadAgentConfig().TraceLevel);
            }
            finally
            {
                // Restores the old level and passes the current AccessErrorLimit back unchanged.
                Tracer.Init(before, Tracer.AccessErrorLimit);
            }
        }

        [Fact]
        public void PullOutsideTheStorageBringsNothing()
        {
            string target = Path.Combine(agent.Root, "pulled");
            using (ClientSession session = new ClientSession("localhost"))
            {
                AgentHelper helper = new AgentHelper(session, 20);
                Guid storage = helper.CreatePersistentStorage();
                // This file sits directly under PersistentDataPath, next to the storage folder, so
                // the relative path "..\outside.txt" below would reach it if the agent followed it
                // out of the storage.
                File.WriteAllText(Path.Combine(agent.Configurator.PersistentDataPath, "outside.txt"), "not in the storage");

                helper.PullDataFromStorage(target, new StorageData(storage, Path.Combine("..", "outside.txt")), 60);
                // The pull returns without throwing, but nothing from outside the storage reaches
                // the target.
                Assert.False(File.Exists(Path.Combine(target, "outside.txt")));
                helper.RemovePersistentStorage(storage);
            }
        }

        [Fact]
        public void ServerWithoutAnAgentShareCannotBeOpened()
        {
            ClientSession session = new ClientSession("no-such-server");
            // "no-such-server" has no agent share, so Open throws a plain Exception.
            Assert.Throws<Exception>(() => session.Open());
        }

        /// <summary>
        /// Creates a server session aimed at localhost with a fresh persistent storage on the
        /// agent. Each caller removes that storage at the end of its test.
        /// </summary>
        private static ServerSession NewSession(AgentHelper helper)
        {
            ServerSession session = new ServerSession();
            session.Node = new BaseNode { ServerData = new ServerData { ServerName = "localhost" } };
            session.AgentPersistentStorage = helper.CreatePersistentStorage();
            return session;
        }

        [Fact]
        public void AuditSettingsAreConfiguredOnTheAgent()
        {
            using (ClientSession session = new ClientSession("localhost"))
            {
                AgentHelper helper = new AgentHelper(session, 20);
                ServerSession current = NewSession(helper);
                DataSaver ds = new DataSaver(Path.Combine(agent.Root, "audit"), "Current", current);
                List<LogInfo> logs = new List<LogInfo> { new LogInfo { LogName = "Security", LogType = LogType.Classic, Size = 1024 } };

                // A domain controller's policy is left alone; the log settings are read through
                // advapi32, which this machine lacks: the agent sends the failures back as warnings.
                helper.ConfigureAuditPoliciesAndLogs(ds, new List<AuditState>(), logs, false, true, 120);
                // The log settings cannot be read here, so the session gets errors, and every one
                // of them must be a Warning. One of them names the Security log given in logs.
                Assert.NotEmpty(ds.Session.Errors);
                Assert.All(ds.Session.Errors, e => Assert.Equal(SeverityLevel.Warning, e.Severity));
                Assert.Contains(ds.Session.Errors, e => e.Text.Contains("Security"));
                helper.RemovePersistentStorage(current.AgentPersistentStorage);
            }
        }

        [Fact]
        public void SnapshotAndAnalysisRunOnTheAgentThroughPolling()
        {
            string saveDir = Path.Combine(agent.Root, "client");
            using (ClientSession session = new ClientSession("localhost"))
            {
                AgentHelper helper = new AgentHelper(session, 20);
                ServerSession current = NewSession(helper);
                DataSaver ds = new DataSaver(saveDir, "Current", current);
                SCMLib.TaskInfo.Version2.CTaskInfo task = new SCMLib.TaskInfo.Version2.CTaskInfo();
                task.profileName = "Current";

                // The providers that find no WMI here leave their classes out; the run still ends
                // in a snapshot file in the agent's storage.
                helper.CollectSnapshot(ds, task, new SidTranslator(new List<string>()), 120);
                // CollectSnapshot replaces ds.Session with a new session object. From here on, the
                // test reads results from ds.Session, while current only supplies the storage id.
                Assert.NotSame(current, ds.Session);
                SCMLib.ServerSessions.SystemSnapshotFile snapshot = Assert.Single(ds.Session.SystemSnapshots);
                // The snapshot file is stored on the agent under PersistentDataPath, then the
                // storage id, then the file name the session records.
                Assert.True(File.Exists(Path.Combine(agent.Configurator.PersistentDataPath, current.AgentPersistentStorage.ToString(), snapshot.FileName)));

                // The analysis of that snapshot runs there too and comes back with the failure of
                // the WMI class-list provider it asks (no WMI here) among the session's errors.
                helper.PerformAnalysis(ds, task, new SidTranslator(new List<string>()), 120);
                // The analysis reports its provider failure as a session error rather than
                // throwing, so the run itself completes.
                Assert.Contains(ds.Session.Errors, e => e.Text.Contains("WmiClassListProvider"));
                helper.RemovePersistentStorage(current.AgentPersistentStorage);
            }
        }
    }
}
