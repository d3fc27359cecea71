/*
 * Checks SessionManager, which keeps sessions of one type in a folder as one XML file per session.
 * Add and Remove change the list in memory, Save writes and deletes files to match it, and Load
 * reads the folder back into SessionCollection. TestSession carries the generation time, status
 * and provider that the store and its filters work on.
 */
using System;
using System.IO;
using sessioninterfaces;
using sessioninterfaces.Filter;
using sessioninterfaces.Session;
using sessioninterfaces.Sessions;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class TestSession : ISession
    {
        public DateTime DateTimeGenerated { get; set; }
        public SessionStatus Status { get; set; }
        public eSessionProvider Provider { get; set; }
    }

    public class SessionStoreTests
    {
        private static TestSession Session(int day, SessionStatus status)
        {
            // Each session gets its own day, so the sessions can be told apart by their time after
            // loading.
            return new TestSession { DateTimeGenerated = new DateTime(2024, 5, day, 10, 0, 0), Status = status, Provider = eSessionProvider.SCM };
        }

        [Fact]
        public void SessionsAreSavedAsXmlLoadedAndRemoved()
        {
            using (TempDir dir = new TempDir())
            {
                SessionManager<TestSession> store = new SessionManager<TestSession>(dir.Path);
                store.Add(Session(1, SessionStatus.Success));
                store.Add(Session(2, SessionStatus.Failure));
                store.Save();
                string[] files = Directory.GetFiles(dir.Path);
                // Each added session gets a file of its own.
                Assert.Equal(2, files.Length);
                // Names other callers use are written as the stored names.
                string all = File.ReadAllText(files[0]) + File.ReadAllText(files[1]);
                // The day-2 session was added as Failure and is written as ssError; SCM is written
                // as espSCM.
                Assert.Contains("<Status>ssError</Status>", all);
                Assert.Contains("<Provider>espSCM</Provider>", all);

                SessionManager<TestSession> reader = new SessionManager<TestSession>(dir.Path);
                reader.Load();
                Assert.Equal(2, reader.SessionCollection.Count);
                // The filter compares Status by value, so ssError matches the session that was
                // added as Failure.
                TestSession failed = reader.Filter(StatusFilter(SessionStatus.ssError))[0];
                Assert.Equal(new DateTime(2024, 5, 2, 10, 0, 0), failed.DateTimeGenerated);

                reader.Remove(failed);
                reader.Save();
                // Saving after Remove deletes the removed session's file.
                Assert.Single(Directory.GetFiles(dir.Path));
            }
        }

        [Fact]
        public void UnreadableSessionFilesAreSkipped()
        {
            using (TempDir dir = new TempDir())
            {
                // An XML file cut off after its opening tag cannot be read as a session.
                File.WriteAllText(dir.File("broken.xml"), "<TestSession>");
                SessionManager<TestSession> store = new SessionManager<TestSession>(dir.Path);
                store.Add(Session(3, SessionStatus.ssWarning));
                store.Save();

                SessionManager<TestSession> reader = new SessionManager<TestSession>(dir.Path);
                reader.Load();
                // Loading skips the broken file and keeps the valid one; ssWarning and Warning
                // compare equal as the same value.
                Assert.Equal(SessionStatus.Warning, Assert.Single(reader.SessionCollection).Status);
            }
        }

        private static SessionFilter<TestSession> StatusFilter(SessionStatus status)
        {
            SessionFilter<TestSession> filter = new SessionFilter<TestSession>();
            filter.AddFilter("Status", status, FilterClause.Equals, FilterOperand.And);
            return filter;
        }
    }
}
