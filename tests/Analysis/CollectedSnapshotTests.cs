using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using EllaVanLib.DataBase;
using SCMLib;
using SCMLib.DataCollecting;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Impl;
using SCMLib.ServerAnalysis;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;
using CTaskInfo = SCMLib.TaskInfo.Version2.CTaskInfo;
using Xunit;

namespace Security.Tests.Analysis
{
    /// <summary>
    /// Two sessions of one server whose snapshots the snapshot collector writes (its zip): Spooler's
    /// start mode changed, OldSvc removed, NewSvc added, alice disabled, carol removed, bob added.
    /// </summary>
    public class CollectedSnapshotTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);

        private static RecordBuilder Service(string name, string startMode)
        {
            RecordBuilder r = new RecordBuilder("\\\\" + AnalysisData.Server + "\\Win32_Service.Name=\"" + name + "\"");
            r.AddProperty("Name", name);
            r.AddProperty("StartMode", startMode);
            return r;
        }

        private static RecordBuilder User(string name, bool disabled)
        {
            RecordBuilder r = new RecordBuilder("\\\\" + AnalysisData.Server + "\\Win32_UserAccount.Domain=\"" + AnalysisData.Server + "\",Name=\"" + name + "\"");
            r.AddProperty("Name", name);
            r.AddProperty("Domain", AnalysisData.Server);
            r.AddProperty("LocalAccount", true);
            r.AddProperty("Disabled", disabled);
            return r;
        }

        /// <summary>
        /// A closed session whose snapshot goes through the collector's own writer (its file, zip,
        /// header and line encoding), as its run writes the records of its providers, which read
        /// WMI on a server and find none here.
        /// </summary>
        private static DataSaver Collected(string dir, DateTime start, params RecordBuilder[] records)
        {
            BaseNode node = new BaseNode();
            node.ServerData.ServerName = AnalysisData.Server;
            DataSaver ds = new DataSaver(dir, node, "mo", Globals.Edition);
            ServerSession s = ds.Session;
            s.StartTime = start;
            ds.Session = s;
            Type collector = typeof(WMISnapShot).GetNestedType("SnapshotCollector", BindingFlags.NonPublic);
            object c = Activator.CreateInstance(collector, ds, new CTaskInfo(), new string[0], new WMISnapShot.SnapshotOptions());
            using (IAccumulator<string> writer = (IAccumulator<string>)collector.GetMethod("GetZipWriter", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, null))
                foreach (RecordBuilder r in records)
                    writer.Write(r.ToString());
            ds.AddSystemSnapshot((SystemSnapshotFile)collector.GetField("currentLogFile", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(c));
            ds.CloseSession();
            ds.SaveSession(true);
            // Its finalizer would save the session again whenever the GC runs it: over files being read, or into a removed folder.
            GC.SuppressFinalize(ds);
            // The collector names its snapshot after the second it starts in.
            Thread.Sleep(1000);
            return ds;
        }

        private static DataSaver TwoSessions(string dir)
        {
            Collected(dir, T0, Service("Spooler", "Auto"), Service("OldSvc", "Manual"), User("alice", false), User("carol", false));
            return Collected(dir, T0.AddHours(4), Service("Spooler", "Disabled"), Service("NewSvc", "Auto"), User("alice", true), User("bob", false));
        }

        private static CTaskInfo Profile()
        {
            CTaskInfo ti = new CTaskInfo();
            ti.profileName = "mo";
            ti.Configuration.Audit = AuditType.AllSettings;
            return ti;
        }

        private static string Report(string dir, string file)
        {
            new ReportHelper(AnalysisData.Server, dir, Profile()).GenerateReport(AnalysisData.Server, ServerSessionHelper.GetServerSessions(dir, Globals.Edition), 0, 1, file);
            return File.ReadAllText(file);
        }

        // The collection run's analysis of its own snapshots, and the report of the range.
        [Fact]
        public void CollectorSnapshotsAreAnalysedIntoChangesAndReported()
        {
            using (TempDir tmp = new TempDir())
            {
                string dir = tmp.Sub("SRV1");
                DataSaver second = TwoSessions(dir);

                new DataAnalyzer(Profile().Configuration, new SidTranslator(new SidResolver())).AnalyzeCollectedData(second);
                second.SaveSession(true);

                Assert.Equal(new[]
                {
                    Tuple.Create("Service://NewSvc", ChangeType.Added), Tuple.Create("Service://OldSvc", ChangeType.Removed),
                    Tuple.Create("Service://Spooler", ChangeType.Modified), Tuple.Create("User://alice", ChangeType.Modified),
                    Tuple.Create("User://bob", ChangeType.Added), Tuple.Create("User://carol", ChangeType.Removed),
                }, new ChangesFileReader(second.Session.Changes, dir).Select(c => Tuple.Create(c.strObjectPath, c.ctChangeType)).OrderBy(t => t.Item1));
                string html = Report(dir, tmp.File("report.html"));
                foreach (string path in new[] { "Service://NewSvc", "Service://OldSvc", "Service://Spooler", "User://alice", "User://bob", "User://carol" })
                    Assert.Contains(path, html);
            }
        }

        // A report over a session that has only its snapshot analyses it once and keeps the changes.
        [Fact]
        public void AReportKeepsTheChangesItAnalysedForTheNextOne()
        {
            using (TempDir tmp = new TempDir())
            {
                string dir = tmp.Sub("SRV1");
                DataSaver second = TwoSessions(dir);

                Assert.Contains("Service://NewSvc", Report(dir, tmp.File("first.html")));

                ServerSession analysed = ServerSessionHelper.GetServerSessions(dir, Globals.Edition)[1];
                Assert.True(File.Exists(Path.Combine(dir, Assert.Single(analysed.Changes).FileName)));
                // Without the snapshots only the kept changes file can give the next report its changes.
                File.Delete(Path.Combine(dir, second.Session.SystemSnapshots[0].FileName));
                Assert.Contains("Service://NewSvc", Report(dir, tmp.File("second.html")));
            }
        }
    }
}
