/*
 * Drives WMINotifier.BuildReport and BuildReportWithChanges over dump files that ReportData writes
 * into a fresh save path, and checks the HTML text, the change list left in the notifier's m_fsc,
 * and who each change is attributed to. Each test builds a CTaskInfo naming the one server and
 * gives a WMISnapShot only the path of the newest dump through lstPathDumps; any earlier dump is
 * only written into the server folder. Two tests also collect Security log events through
 * ReportData.CollectEvents so that changes can be attributed, and one swaps WMINotifier's static
 * parser and restores it in a finally block. Tests that leave bMinimizeNetworkTraffic at its
 * default expect the report to collapse to a count of changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.DataCollecting;
using Xunit;

namespace Security.Tests.SnapshotReport
{
    /// <summary>
    /// The console program's snapshot report: two dumps of a server and its Security log (collected
    /// through the collect engine) through WMINotifier.BuildReport into the HTML report.
    /// </summary>
    // Program.LoadTextFiles fills WMINotifier's static tables, and the tests of this collection write to
    // and collect from this machine's event-log store; these run one at a time.
    [Collection("SnapshotReport")]
    public class SnapshotReportTests
    {
        /// <summary>
        /// T0 is used for an older dump and T1 for a newer or only one; the tests that collect
        /// events use times around the current clock instead, because the events are stamped when
        /// they are written.
        /// </summary>
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime T1 = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Native registry path of the Spooler service key; it matches the REGISTRYKEY pattern that
        /// the first test puts into the rules, with ControlSet001 in place of the first * segment.
        /// </summary>
        private const string SpoolerKey = "\\REGISTRY\\MACHINE\\SYSTEM\\ControlSet001\\Services\\Spooler";

        /// <summary>A registry value modified event (4657) of the subject, on the value of the key.</summary>
        private static ReportData.EventSpec ValueModified(string sid, string user, string domain, string key, string value)
        {
            // The insertion strings go in order: the subject's SID, name and domain, a fixed
            // value, then the key and the value name; the trailing values are passed as they
            // stand.
            return ReportData.Event(4657, EventLogEntryType.SuccessAudit, sid, user, domain, "0x3e7", key, value, "0x1a0",
                "%%14676", "%%7432", "2", "%%7432", "4");
        }

        /// <summary>
        /// Spooler changes its start mode, OldSvc is only in the earlier dump, NewSvc only in the
        /// later one, and Fax is the same in both.
        /// </summary>
        [Fact]
        public void BuildReport_ListsChangedAddedAndRemovedObjects()
        {
            // The event is written now; the dumps are taken an hour before and after it.
            DateTime now = DateTime.UtcNow;
            DateTime before = now.AddHours(-1), after = now.AddHours(1);
            // Saved because the test replaces the static WMINotifier.m_Parser; the finally block
            // puts it back so that later tests of the collection parse with the shipped rules.
            WMIParser parser = WMINotifier.m_Parser;
            using (ReportData d = new ReportData())
            {
                try
                {
                    d.Dump(before, ReportData.Service("Spooler", "Auto"), ReportData.Service("OldSvc", "Manual"), ReportData.Service("Fax", "Manual"));
                    // Only this later dump's path goes to the snapshot; the earlier one stays in
                    // the server folder.
                    string current = d.Dump(after, ReportData.Service("Spooler", "Disabled"), ReportData.Service("NewSvc", "Auto"), ReportData.Service("Fax", "Manual"));
                    // The Security log as the collect engine writes it: alice changed Spooler's start
                    // value; a change by the machine account names nobody.
                    d.CollectEvents("Security", "Service Registry",
                        ValueModified("S-1-5-21-1-2-3-1001", "alice", "DOM", SpoolerKey, "Start"),
                        ValueModified("S-1-5-21-1-2-3-1002", ReportData.Server + "$", "DOM", SpoolerKey, "Start"));

                    CTaskInfo ti = new CTaskInfo();
                    ti.ServerList.Add(ReportData.Server);
                    // The root that holds the SRV1 folder, where both the dumps and the collected
                    // event file lie.
                    ti.strLocalSavePath = d.Root;
                    // Cleared so that BuildReport answers the HTML report instead of only the
                    // count of changes, as the minimized-traffic tests show.
                    ti.bMinimizeNetworkTraffic = false;
                    Program.LoadTextFiles();
                    // The services' changes attributed from the registry events on their keys.
                    string rules = File.ReadAllText(WMIChangeBuilder.GetFilePathByExecModule("WMIOmitParameters.ini"))
                        .Replace("AUDITWMI: SERVICE", "AUDITWMI: REGISTRYKEY \\REGISTRY\\MACHINE\\SYSTEM\\*\\Services\\*");
                    // The edited rules are read from memory, so the shipped ini file stays as it
                    // is; the swap lasts until the finally block.
                    WMINotifier.m_Parser = new WMIParser(new StreamReader(new MemoryStream(Encoding.UTF8.GetBytes(rules))));
                    WMISnapShot snap = new WMISnapShot(ti);
                    snap.lstPathDumps.Add(current);

                    WMINotifier notifier = new WMINotifier();
                    string report = notifier.BuildReport(snap, ti);

                    // The colour after [cell next] differs per row: lavender for the added and
                    // changed objects, ivory for the removed one; values are HTML-escaped, so
                    // quotes show as &quot;.
                    Assert.Contains("Service://NewSvc[cell next]lavender\"> Optional parameter was added with value: Start Mode: &quot;Auto&quot;", report);
                    Assert.Contains("Service://OldSvc[cell next]ivory\"> Optional parameter was removed with value: Start Mode: &quot;Manual&quot;", report);
                    Assert.Contains("Service://Spooler[cell next]lavender\">  Start Mode changed from &quot;Auto&quot; to &quot;Disabled&quot;", report);
                    // Fax has the same start mode in both dumps, so it yields no row and its name
                    // must not appear anywhere in the report.
                    Assert.DoesNotContain("Fax", report);
                    // One created (NewSvc), one deleted (OldSvc) and one changed attribute
                    // (Spooler's Start Mode), separated by CRLF and a fixed indent.
                    Assert.Contains("Report summary: 1 objects were created\r\n         1 objects were deleted\r\n         1 attributes were changed", report);
                    // Who and when are full-edition columns; this machine has no licence.
                    Assert.Contains("cblue[cell start]lavender\"> [not available][cell next]lavender\"> [not available]", report);
                    // The attribution is found (see the change element below) but never printed in
                    // the HTML.
                    Assert.DoesNotContain("alice", report);
                    Assert.Equal(ReportData.Server, notifier.m_fsc.strServerName);
                    // Holds the time of the current, later dump, not of the earlier one.
                    Assert.Equal(after, notifier.m_fsc.dt_First_Snapshot);
                    // Three changes, because Fax contributes none.
                    Assert.Equal(3, notifier.m_fsc.changes.Count);

                    // Who changed the objects, from the collected events.
                    SCChangeElem spooler = Change(notifier, "Spooler");
                    // Only alice's event counts; the one by the machine account SRV1$ is not
                    // added, which the count of one confirms.
                    Assert.Equal("DOM\\alice", spooler.GetWhoChangedString());
                    Assert.Equal(1, spooler.hWhoChanged.Count);
                    // The time comes from the event's write time, not from either dump, hence the
                    // few seconds' window around now.
                    Assert.InRange(spooler.when, now.AddSeconds(-5), now.AddSeconds(5));
                    // Added and removed objects get no author, because the registry events name
                    // only Spooler's key.
                    Assert.Equal(string.Empty, Change(notifier, "NewSvc").GetWhoChangedString());
                    Assert.Equal(string.Empty, Change(notifier, "OldSvc").GetWhoChangedString());
                }
                finally
                {
                    WMINotifier.m_Parser = parser;
                }
            }
        }

        /// <summary>
        /// The 4720 event is used for the created account and the 4738 event for the changed one,
        /// and both carry the subject after the target.
        /// </summary>
        [Fact]
        public void BuildReport_AttributesLocalUserChangesFromTheAccountEvents()
        {
            DateTime now = DateTime.UtcNow;
            using (ReportData d = new ReportData())
            {
                // alice starts enabled and is disabled in the later dump, while bob exists only in
                // the later one.
                d.Dump(now.AddHours(-1), ReportData.User("alice", "False"));
                string current = d.Dump(now.AddHours(1), ReportData.User("alice", "True"), ReportData.User("bob", "False"));
                // admin created bob, admin2 changed alice (the target, then the subject's name and domain).
                d.CollectEvents("Security", "User Accounts",
                    ReportData.Event(4720, EventLogEntryType.SuccessAudit, "bob", ReportData.Server, "S-1-5-21-1-2-3-1003", "S-1-5-21-1-2-3-1001", "admin", "DOM", "0x3e7"),
                    ReportData.Event(4738, EventLogEntryType.SuccessAudit, "-", "alice", ReportData.Server, "S-1-5-21-1-2-3-1002", "S-1-5-21-1-2-3-1001", "admin2", "DOM", "0x3e7"));
                CTaskInfo ti = new CTaskInfo();
                ti.ServerList.Add(ReportData.Server);
                ti.strLocalSavePath = d.Root;
                ti.bMinimizeNetworkTraffic = false;
                // The shipped rules are used unchanged here, unlike in the services test.
                Program.LoadTextFiles();
                WMISnapShot snap = new WMISnapShot(ti);
                snap.lstPathDumps.Add(current);

                WMINotifier notifier = new WMINotifier();
                notifier.BuildReport(snap, ti);

                // User objects are matched by the whole path \User\name, while services are
                // matched by the ://name suffix through Change.
                SCChangeElem bob = notifier.m_fsc.changes.Cast<SCChangeElem>().Single(c => c.strObjectPath == "\\User\\bob");
                Assert.Equal(ChangeType.Added, bob.ctChangeType);
                Assert.Equal("DOM\\admin", bob.GetWhoChangedString());
                Assert.InRange(bob.when, now.AddSeconds(-5), now.AddSeconds(5));
                SCChangeElem alice = notifier.m_fsc.changes.Cast<SCChangeElem>().Single(c => c.strObjectPath == "\\User\\alice");
                // The subject of the 4738 event, written as domain, backslash and name.
                Assert.Equal("DOM\\admin2", alice.GetWhoChangedString());
            }
        }

        private static SCChangeElem Change(WMINotifier notifier, string service)
        {
            // Single throws unless exactly one change ends with ://name, so a missing or doubled
            // service fails the test here.
            return notifier.m_fsc.changes.Cast<SCChangeElem>().Single(c => c.strObjectPath.EndsWith("://" + service));
        }

        /// <summary>
        /// No earlier dump exists in the server folder, so nothing is compared and no change is
        /// listed.
        /// </summary>
        [Fact]
        public void BuildReport_FirstSnapshotOfAServerReportsNoChanges()
        {
            using (ReportData d = new ReportData())
            {
                string current = d.Dump(T1, ReportData.Service("Spooler", "Auto"));
                CTaskInfo ti = new CTaskInfo();
                ti.ServerList.Add(ReportData.Server);
                ti.bMinimizeNetworkTraffic = false;
                WMISnapShot snap = new WMISnapShot(ti);
                snap.lstPathDumps.Add(current);

                WMINotifier notifier = new WMINotifier();
                string report = notifier.BuildReport(snap, ti);

                Assert.Contains("WMI snapshot was generated successfully.", report);
                Assert.DoesNotContain("Service://Spooler", report);
                Assert.Empty(notifier.m_fsc.changes);
            }
        }

        [Fact]
        public void BuildReport_WithMinimizedTrafficAnswersTheCountOfChangesOnly()
        {
            using (ReportData d = new ReportData())
            {
                d.Dump(T0, ReportData.Service("Spooler", "Auto"));
                string current = d.Dump(T1, ReportData.Service("Spooler", "Manual"));
                // bMinimizeNetworkTraffic keeps its default, under which BuildReport answers only
                // strCountChanges=N, here N=1 for Spooler's start mode.
                CTaskInfo ti = new CTaskInfo();
                ti.ServerList.Add(ReportData.Server);
                WMISnapShot snap = new WMISnapShot(ti);
                snap.lstPathDumps.Add(current);

                WMINotifier notifier = new WMINotifier();
                string report = notifier.BuildReport(snap, ti);

                Assert.Equal(CTaskInfo.strCountChanges + "=1", report);
                Assert.Single(notifier.m_fsc.changes);
            }
        }

        [Fact]
        public void BuildReport_WithMinimizedTrafficAnswersAlsoWhenTheFirstDumpIsMissing()
        {
            using (ReportData d = new ReportData())
            {
                CTaskInfo ti = new CTaskInfo();
                ti.ServerList.Add(ReportData.Server);
                WMISnapShot snap = new WMISnapShot(ti);
                // The dump path names a file that is never written, and the snapshot carries an
                // error, yet the answer keeps the count form with a count of one.
                snap.lstPathDumps.Add(Path.Combine(d.Dir, SCSnapshot.ConstructFileName(T1)));
                snap.snapErrors.Add(new WMISnapShot.WMISnapError("unreachable", false, 0));

                Assert.Equal(CTaskInfo.strCountChanges + "=1", new WMINotifier().BuildReport(snap, ti));
            }
        }

        // The agents' change sets (minimized traffic): a last server without one leaves the report as it is.
        [Fact]
        public void BuildReportWithChanges_EndsTheReportAlsoWhenTheLastServerHasNoChanges()
        {
            using (ReportData d = new ReportData())
            {
                CTaskInfo ti = new CTaskInfo();
                ti.ServerList.Add(ReportData.Server);
                ti.strLocalSavePath = d.Root;
                // Each call makes a new snapshot for the given dump paths with the same single
                // change for SRV1, stored under the lower-cased server name.
                Func<string[], string> build = dumps =>
                {
                    WMISnapShot snap = new WMISnapShot(ti);
                    snap.lstPathDumps.AddRange(dumps);
                    SCChanges changes = new SCChanges(ReportData.Server);
                    // Borrows the first of another test class's two sample changes as SRV1's only
                    // change.
                    changes.changes.Add(Security.Tests.Reports.ReportRepository.TwoChanges()[0]);
                    snap.list_changes[ReportData.Server.ToLower()] = changes;
                    return new WMINotifier().BuildReportWithChanges(snap, ti, T1);
                };
                string first = Path.Combine(d.Dir, SCSnapshot.ConstructFileName(T1));
                string report = build(new[] { first });

                // [footer] closes the report.
                Assert.EndsWith("[footer]", report);
                // A second path for SRV2, which has no change set and is not in ServerList, must
                // leave the report identical, footer included.
                Assert.Equal(report, build(new[] { first, Path.Combine(d.Root, "SRV2", SCSnapshot.ConstructFileName(T1)) }));
            }
        }
    }
}
