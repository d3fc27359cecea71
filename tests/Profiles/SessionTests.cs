/*
 * Tests how monitoring sessions are stored in a repository folder: one ServerSession per server
 * and run, and one RenvofenSession per run that groups the run's server sessions with the profile
 * and the errors common to the run. Sessions are written through ServerSessionLoader, DataSaver or
 * SessionHelper. They are found again through ServerSessionHelper, SessionHelper, the keeper
 * classes and the SessionProvider plug-in, which locate files from the repository path,
 * managed-object name, server and edition. The tests cover ordering by start time, the
 * previous-session lookup, deletion rules, the upgrade of an older folder layout and how errors
 * set a run's status.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SCMLib;
using SCMLib.RENVOFEN;
using SCMLib.RENVOFEN.RenvofenSessions.Version0;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.Sessions;
using SCMLib.Sessions.RenvofenSessions;
using sessioninterfaces;
using Xunit;
using V2 = SCMLib.TaskInfo.Version2;

namespace Security.Tests.Profiles
{
    public class SessionTests
    {
        private static readonly EditionType Edition = Globals.Edition;

        /// <summary>
        /// Builds a session stamped with the edition and the current version string, named by
        /// server, started at the given time and holding the given errors.
        /// </summary>
        private static ServerSession NewSession(string server, DateTime start, params Error[] errors)
        {
            ServerSession s = new ServerSession();
            s.Edition = Edition;
            s.Version = new Version(ServerSession.VerString);
            s.Node = new BaseNode();
            s.Node.ServerData.ServerName = server;
            s.StartTime = start;
            s.Errors.AddRange(errors);
            return s;
        }

        /// <summary>
        /// Only the save path and name are set, because together they decide where the profile's
        /// run sessions are stored.
        /// </summary>
        private static V2.CTaskInfo Profile(string repos, string name)
        {
            V2.CTaskInfo ti = new V2.CTaskInfo();
            ti.strLocalSavePath = repos;
            ti.profileName = name;
            return ti;
        }

        // A server session saves and loads through its loader with every kind of error.
        [Fact]
        public void ServerSessionSavesAndLoadsWithItsFilesAndErrors()
        {
            using (TempDir dir = new TempDir())
            {
                DateTime start = new DateTime(2024, 3, 5, 14, 7, 9, DateTimeKind.Utc);
                ServerSession s = NewSession("localhost", start,
                    new Error(SeverityLevel.Warning, "localhost", "plain"),
                    new AuditError(SeverityLevel.Error, "localhost", new AuditProblem("HKLM\\Software", "no audit")),
                    new ReportError(SeverityLevel.Error, "localhost", "report"),
                    new DatabaseError(SeverityLevel.Warning, "localhost", "database"));
                s.EventLogs.Add(new EventLogFile("sec.evt", "localhost", "Security"));
                s.SystemSnapshots.Add(new SystemSnapshotFile("snap", SystemSnapshotFile.V1, 3));
                s.Changes.Add(new ChangesFile("changes", ChangesFile.V2, 5));
                // Saved under its own FileName, the name the helpers look for.
                ServerSessionLoader.SaveToFile(s, dir.File(s.FileName));

                ServerSession back = ServerSessionLoader.LoadFromFile(dir.File(s.FileName));

                Assert.Equal("localhost", back.ServerName);
                Assert.Equal(start, back.StartTime);
                Assert.Equal(new Version(ServerSession.VerString), back.Version);
                // Each error keeps its concrete type after loading, in the saved order.
                Assert.Equal(new[] { typeof(Error), typeof(AuditError), typeof(ReportError), typeof(DatabaseError) }, back.Errors.Select(e => e.GetType()));
                // An audit error's text joins the problem's path and message with a space and ends
                // with a period.
                Assert.Equal("HKLM\\Software no audit.", back.Errors[1].Text);
                Assert.Equal("Security", back.EventLogs[0].LogName);
                Assert.Equal(3, back.SystemSnapshots[0].Count);
                Assert.Equal(5, back.Changes[0].ChangesCount);
            }
        }

        // DataSaver writes the sessions the helper then finds in the repository.
        [Fact]
        public void DataSaverSessionsAreFoundWithTheirPredecessor()
        {
            using (TempDir repos = new TempDir())
            {
                // The folder of this server's sessions for managed object "mo" and this edition,
                // inside the repository.
                string dir = ServerSessionHelper.GetServerSessionDir(repos.Path, "mo", "localhost", Edition);
                ServerSession first = null;
                List<string> errorFiles = new List<string>();
                foreach (int day in new[] { 1, 2, 3 })
                {
                    BaseNode node = new BaseNode();
                    node.ServerData.ServerName = "localhost";
                    DataSaver saver = new DataSaver(dir, node, "mo", Edition);
                    ServerSession s = saver.Session;
                    // Start times are days 1 to 3 of January, set through the saver's Session
                    // before it is saved.
                    s.StartTime = new DateTime(2024, 1, day, 0, 0, 0, DateTimeKind.Utc);
                    saver.Session = s;
                    saver.AddError(SeverityLevel.Warning, "day " + day);
                    // The session is closed before saving, and each saver also writes its errors
                    // to a separate error file.
                    saver.CloseSession();
                    saver.SaveSession(true);
                    // Its finalizer would save the session again whenever the GC runs it: over files being read, or into a removed folder.
                    GC.SuppressFinalize(saver);
                    errorFiles.Add(saver.ErrorFileFullName);
                    if (day == 1)
                        first = saver.Session;
                }
                // a session of the other edition is not this edition's
                ServerSession other = NewSession("localhost", new DateTime(2024, 1, 4, 0, 0, 0, DateTimeKind.Utc));
                // Picks the edition this build is not, so this session must be left out of the
                // results.
                other.Edition = Edition == EditionType.FullEdition ? EditionType.FreeEdition : EditionType.FullEdition;
                ServerSessionLoader.SaveToFile(other, Path.Combine(dir, other.FileName));

                List<ServerSession> found = ServerSessionHelper.GetServerSessions(repos.Path, "mo", "localhost", Edition);
                // Only this edition's three sessions are found, ordered by start time.
                Assert.Equal(new[] { 1, 2, 3 }, found.Select(s => s.StartTime.Day));
                Assert.Equal("day 2", found[1].Errors[0].Text);
                Assert.Contains("day 2", File.ReadAllText(errorFiles[1]));
                Assert.Equal(new[] { "localhost" }, ServerSessionHelper.GetServers(repos.Path, "mo", Edition));

                // The previous session is the one that started just before; the earliest has none.
                Assert.Equal(2, ServerSessionHelper.GetPreviousSession(dir, found[2]).StartTime.Day);
                Assert.Null(ServerSessionHelper.GetPreviousSession(dir, first));

                // Removing the first session also deletes its error file, and the keeper then
                // counts the two that are left.
                ServerSessionHelper.RemoveSessionData(dir, found[0]);
                Assert.Equal(2, new ServerSessionKeeper(repos.Path, Edition).Get("mo", "localhost").Count);
                Assert.False(File.Exists(errorFiles[0]));
            }
        }

        [Fact]
        public void OldServerFolderWithOnlyChangesFilesIsUpgradedToSessions()
        {
            using (TempDir repos = new TempDir())
            {
                string dir = ServerSessionHelper.GetServerSessionDir(repos.Path, "mo", "localhost", Edition);
                Directory.CreateDirectory(dir);
                DateTime t = new DateTime(2023, 6, 1, 10, 0, 0, DateTimeKind.Utc);
                // Old files are named by the unified date of the run, which the helper parses back
                // into the start time.
                string name = SCSnapFunctions.GetUnifiedDate(t);
                File.WriteAllText(Path.Combine(dir, name + Globals.ChangesFileExtension(Edition)), "");
                // The error file's name is built on the snapshot extension even though no snapshot
                // file exists.
                File.WriteAllText(Path.Combine(dir, name + Globals.SnapshotFileExtension(Edition) + Globals.ErrorFile), "old warning");

                // From the loose files the helper builds one closed session, takes the changes
                // file as V1 and reads the error text from the error file.
                ServerSession s = ServerSessionHelper.GetServerSessions(repos.Path, "mo", "localhost", Edition).Single();

                Assert.Equal(t, s.StartTime);
                Assert.True(s.IsClosed);
                Assert.Equal(ChangesFile.V1, s.Changes.Single().FileType);
                Assert.Equal("old warning", s.Errors.Single().Text);
                // no snapshot file: the session was an agent's
                Assert.True(s.LastAgentUse);
                Assert.Equal(SCMLib.Agent.InstallHelper.Sccr30AgentStorage, s.AgentPersistentStorage);
            }
        }

        [Fact]
        public void RunSessionsSaveLoadAndOldOnesAreDeletedExceptTheLastTwo()
        {
            using (TempDir repos = new TempDir())
            {
                V2.CTaskInfo ti = Profile(repos.Path, "mo");
                foreach (int day in new[] { 1, 2, 3, 4 })
                {
                    DateTime t = new DateTime(2024, 2, day, 0, 0, 0, DateTimeKind.Utc);
                    // Each run holds one server session and one common error tagged with its day,
                    // so the loaded runs can be told apart.
                    RenvofenSession rs = SessionHelper.CreateRenvofenSession(new List<ServerSession> { NewSession("localhost", t) }, ti,
                        new List<Error> { new Error(SeverityLevel.Error, "localhost", "common " + day) });
                    // The path comes from the profile, so all four runs land in the folder for
                    // "mo".
                    SessionHelper.SaveRenvofenSession(rs, SessionHelper.GetRenvofenSessionPath(ti));
                }

                List<RenvofenSession> all = SessionHelper.GetRenvofenSessions(repos.Path, "mo");
                Assert.Equal(new[] { 1, 2, 3, 4 }, all.Select(s => s.StartTime.Day));
                Assert.Equal("common 3", all[2].CommonErrors[0].Text);
                Assert.Equal("mo", all[2].TaskInfo.profileName);
                // The server lookup ignores case.
                Assert.Equal("localhost", all[2].FindServerSessionByServer("LOCALHOST").ServerName);
                Assert.Equal(2, SessionHelper.GetPreviousRenvofenSession(repos.Path, "mo", all[2]).StartTime.Day);

                // The cutoff is later than every run, so only the keep-two rule limits the
                // deletion, and days 3 and 4 remain.
                SessionHelper.DeleteOldSessionsExceptTwo(repos.Path, "mo", new DateTime(2025, 1, 1));
                Assert.Equal(new[] { 3, 4 }, SessionHelper.GetRenvofenSessions(repos.Path, "mo").Select(s => s.StartTime.Day));
                Assert.True(new RenvofenSessionKeeper(repos.Path).HasSessions("mo", 2));
            }
        }

        [Fact]
        public void RunSessionStatusFollowsItsServersAndCommonErrors()
        {
            // A path that does not exist is enough because this test saves nothing.
            V2.CTaskInfo ti = Profile("/nowhere", "mo");
            DateTime t = new DateTime(2024, 2, 1, 0, 0, 0, DateTimeKind.Utc);
            Func<Error[], ServerSession> ok = errs => NewSession("a", t, errs);

            // A run where no server has errors gets success.
            CRSession allGood = SessionHelper.CreateRenvofenSession(new List<ServerSession> { ok(new Error[0]) }, ti, null).GetCRSession();
            Assert.Equal(SessionStatus.ssSuccess, allGood.Status);

            CRSession mixed = SessionHelper.CreateRenvofenSession(new List<ServerSession> {
                ok(new Error[0]), NewSession("b", t, new Error(SeverityLevel.Error, "b", "down")) }, ti, null).GetCRSession();
            // One failed server among good ones makes the run a warning, while that server shows
            // error along with its message.
            Assert.Equal(SessionStatus.ssWarning, mixed.Status);
            ComputerListImpl computers = (ComputerListImpl)mixed.ProviderInnerObject;
            Assert.Equal(SessionStatus.ssError, computers.ComputerList[1].Status);
            Assert.Contains("down", computers.ComputerList[1].ErrorText);

            CRSession none = SessionHelper.CreateRenvofenSession(new List<ServerSession>(), ti, null).GetCRSession();
            // A run with no servers counts as an error.
            Assert.Equal(SessionStatus.ssError, none.Status);

            CRSession common = SessionHelper.CreateRenvofenSession(new List<ServerSession> { ok(new Error[0]) }, ti,
                new List<Error> { new Error(SeverityLevel.Error, "x", "no servers") }).GetCRSession();
            // A common error makes the whole run an error even though its only server succeeded.
            Assert.Equal(SessionStatus.ssError, common.Status);
            Assert.Contains("no servers", common.ErrorText);
        }

        // The plug-in lists a managed object's run sessions and deletes them.
        [Fact]
        public void SessionProviderListsAndDeletesSessions()
        {
            using (TempDir repos = new TempDir())
            {
                // A unique name keeps these sessions apart from those of other tests.
                string mo = "mo" + Guid.NewGuid().ToString("N");
                V2.CTaskInfo ti = Profile(repos.Path, mo);
                foreach (int day in new[] { 1, 2, 3 })
                {
                    DateTime t = new DateTime(2024, 5, day, 0, 0, 0, DateTimeKind.Utc);
                    SessionHelper.SaveRenvofenSession(SessionHelper.CreateRenvofenSession(
                        new List<ServerSession> { NewSession("localhost", t) }, ti, null), SessionHelper.GetRenvofenSessionPath(ti));
                }

                SessionProvider provider = new SessionProvider();
                // Initialized for this repository and managed object; Status tells whether the
                // sessions could be read.
                provider.Initialize(repos.Path, mo, eSessionProvider.SCM);
                Assert.Equal(ProviderInitStatus.psSuccess, provider.Status);
                Assert.Equal(new[] { 1, 2, 3 }, provider.Sessions.Select(s => s.DateTimeGenerated.Day));
                IChangeReporterSession second = provider.Sessions[1];
                // A lookup by name returns the same object instance.
                Assert.Same(second, provider.GetSessionByName(second.Name));

                provider.DeleteSession(repos.Path, mo, second);
                Assert.Equal(new[] { 1, 3 }, SessionHelper.GetRenvofenSessions(repos.Path, mo).Select(s => s.StartTime.Day));

                // The test expects only sessions starting before the cutoff to go: day 1 is
                // removed, while day 3, which starts exactly at the cutoff, is kept. Unlike
                // DeleteOldSessionsExceptTwo, this call does not keep two.
                provider.DeleteOldSessions(mo, new DateTime(2024, 5, 3));
                Assert.Equal(new[] { 3 }, SessionHelper.GetRenvofenSessions(repos.Path, mo).Select(s => s.StartTime.Day));
            }
        }
    }
}
