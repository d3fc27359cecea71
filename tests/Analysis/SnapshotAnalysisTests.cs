/*
 * Builds before and after service snapshots and a System event log through the AnalysisData
 * helper, then runs SnapshotAnalysis.AnalyseData on two server sessions. It reads the resulting
 * accumulator back through ChangesFile and ChangesFileReader. Analyse is internal, so other tests
 * can share it, and it hands back the current session through an out parameter. The first test
 * checks the three changes and who made each one and when. The second pushes 700 services through
 * the analysis and checks that only the seven changed ones come out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Impl;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;
using Xunit;

namespace Security.Tests.Analysis
{
    public class SnapshotAnalysisTests
    {
        /// <summary>
        /// The four instants run T0 &lt; TModified &lt; TInstalled &lt; T1. The previous session is
        /// taken at T0 and the current one at T1, so both event times fall between the two
        /// sessions.
        /// </summary>
        internal static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0);
        internal static readonly DateTime TModified = new DateTime(2024, 3, 1, 9, 15, 0);
        internal static readonly DateTime TInstalled = new DateTime(2024, 3, 1, 10, 30, 0);
        internal static readonly DateTime T1 = new DateTime(2024, 3, 1, 12, 0, 0);

        /// <summary>
        /// Two snapshots of one server (Spooler's start mode changed, NewSvc added, OldSvc removed,
        /// Fax unchanged) and the System log with the service events, analysed into a changes file.
        /// </summary>
        internal static ChangesFile Analyse(AnalysisData d, out ServerSession current, List<Error> errors)
        {
            SystemSnapshotFile before = d.Snapshot("before.sccrf",
                AnalysisData.Line("Win32_Service.Name=\"Spooler\"", "Name", "Spooler", "StartMode", "Auto"),
                AnalysisData.Line("Win32_Service.Name=\"OldSvc\"", "Name", "OldSvc", "StartMode", "Manual"),
                AnalysisData.Line("Win32_Service.Name=\"Fax\"", "Name", "Fax", "StartMode", "Manual"));
            SystemSnapshotFile after = d.Snapshot("after.sccrf",
                AnalysisData.Line("Win32_Service.Name=\"Spooler\"", "Name", "Spooler", "StartMode", "Disabled"),
                AnalysisData.Line("Win32_Service.Name=\"NewSvc\"", "Name", "NewSvc", "StartMode", "Auto"),
                AnalysisData.Line("Win32_Service.Name=\"Fax\"", "Name", "Fax", "StartMode", "Manual"));
            // The event file's two times are its earliest and latest event. Event 7040 carries
            // Spooler's start type change and 7045 carries the install of NewSvc. Fax is the same
            // in both snapshots, so the 7036 event by DOM\carol has no change to attach to, and
            // the count below stays at three.
            EventLogFile system = d.EventFile("System", TModified, TInstalled,
                AnalysisData.Event(7040, TModified, "DOM\\alice", "STR0~Spooler", "STR1~auto start", "STR2~disabled"),
                AnalysisData.Event(7036, TModified, "DOM\\carol", "STR0~Fax", "STR1~running"),
                AnalysisData.Event(7045, TInstalled, "DOM\\bob", "STR0~NewSvc"));

            // Only the current session is given the event log, so the who and when must come from
            // the events collected with the later snapshot.
            ServerSession previous = AnalysisData.Session(T0, before);
            current = AnalysisData.Session(T1, after, system);

            Configuration conf = new Configuration(EditionType.FullEdition);
            // The audit setting is made before SnapshotAnalysis is built, because the
            // configuration is handed to its constructor.
            conf.Audit = AuditType.AllSettings;
            SnapshotAnalysis analysis = new SnapshotAnalysis(AnalysisData.Server, d.Dir, conf, Globals.Edition, new SidTranslator(new SidResolver()));
            // Problems met during the analysis go into errors, which the caller checks is empty.
            Accumulator<SCChangeElem> acc = analysis.AnalyseData(previous, current, d.Dir, errors);
            return new ChangesFile(acc);
        }

        /// <summary>
        /// Single throws unless exactly one change has this path and type, so a missing or
        /// duplicated change fails the test here.
        /// </summary>
        private static SCChangeElem Find(IEnumerable<SCChangeElem> changes, string path, ChangeType type)
        {
            return changes.Single(c => c.strObjectPath == path && c.ctChangeType == type);
        }

        [Fact]
        public void AnalyseData_WritesChangesWithWhoAndWhenFromTheEvents()
        {
            using (AnalysisData d = new AnalysisData())
            {
                List<Error> errors = new List<Error>();
                ServerSession current;
                ChangesFile file = Analyse(d, out current, errors);

                // The reader enumerates the changes stored under d.Dir. Copying them into a list
                // lets the test count and search them more than once.
                List<SCChangeElem> changes = new List<SCChangeElem>(new ChangesFileReader(file, d.Dir));

                Assert.Empty(errors);
                Assert.Equal(3, changes.Count);
                // ChangesCount is the count recorded in the file itself, and it must agree with
                // what the reader yields.
                Assert.Equal(3, file.ChangesCount);

                SCChangeElem modified = Find(changes, "Service://Spooler", ChangeType.Modified);
                Assert.Equal("Service", modified.strObjectType);
                // Start mode is the only property that differs for Spooler, so the first detail
                // carries it, under the display name "Start Mode" and not the WMI property
                // StartMode.
                SCChangeDetails detail = (SCChangeDetails)modified.arrDetails[0];
                Assert.Equal("Start Mode", detail.strPropName);
                Assert.Equal("Auto", detail.strOldVal);
                Assert.Equal("Disabled", detail.strNewVal);
                Assert.Equal("DOM\\alice", modified.GetWhoChangedString());
                Assert.Equal(TModified, modified.when);

                SCChangeElem added = Find(changes, "Service://NewSvc", ChangeType.Added);
                Assert.Equal("DOM\\bob", added.GetWhoChangedString());
                Assert.Equal(TInstalled, added.when);

                SCChangeElem removed = Find(changes, "Service://OldSvc", ChangeType.Removed);
                // No event reports OldSvc's removal, so its who string is empty. Its old start
                // mode is still kept in the detail.
                Assert.Equal(string.Empty, removed.GetWhoChangedString());
                Assert.Equal("Manual", ((SCChangeDetails)removed.arrDetails[0]).strOldVal);
            }
        }
        [Fact]
        public void AnalyseData_LargeSnapshotsGoThroughTheCompressedObjectStore()
        {
            using (AnalysisData d = new AnalysisData())
            {
                // Past a few hundred objects the snapshot's objects are kept compressed.
                List<string> before = new List<string>(), after = new List<string>();
                // Over 700 services, i % 100 == 7 holds for i = 7, 107, ..., 607. That gives seven
                // services whose start mode moves from Auto to Manual.
                for (int i = 0; i < 700; i++)
                {
                    before.Add(AnalysisData.Line("Win32_Service.Name=\"S" + i + "\"", "Name", "S" + i, "StartMode", "Auto"));
                    after.Add(AnalysisData.Line("Win32_Service.Name=\"S" + i + "\"", "Name", "S" + i, "StartMode", i % 100 == 7 ? "Manual" : "Auto"));
                }
                Configuration conf = new Configuration(EditionType.FullEdition);
                conf.Audit = AuditType.AllSettings;
                Accumulator<SCChangeElem> acc = new SnapshotAnalysis(AnalysisData.Server, d.Dir, conf, Globals.Edition, new SidTranslator(new SidResolver()))
                    .AnalyseData(AnalysisData.Session(T0, d.Snapshot("b.sccrf", before.ToArray())), AnalysisData.Session(T1, d.Snapshot("a.sccrf", after.ToArray())), d.Dir, new List<Error>());

                Assert.Equal(Enumerable.Range(0, 7).Select(i => "Service://S" + (i * 100 + 7)).ToArray(),
                    new ChangesFileReader(new ChangesFile(acc), d.Dir).Select(c => c.strObjectPath).OrderBy(p => int.Parse(p.Substring(11))).ToArray());
            }
        }
    }
}
