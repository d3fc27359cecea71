using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.DataCollecting;
using Xunit;

namespace Security.Tests.SnapshotReport
{
    /// <summary>
    /// The console program's snapshot report: two dumps of a server and its System log through
    /// WMINotifier.BuildReport into the HTML report.
    /// </summary>
    // Program.LoadTextFiles fills WMINotifier's static tables; these run one at a time.
    [Collection("SnapshotReport")]
    public class SnapshotReportTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
        private static readonly DateTime TModified = new DateTime(2024, 3, 1, 9, 15, 0, DateTimeKind.Utc);
        private static readonly DateTime T1 = new DateTime(2024, 3, 1, 12, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void BuildReport_ListsChangedAddedAndRemovedObjects()
        {
            using (ReportData d = new ReportData())
            {
                d.Dump(T0, ReportData.Service("Spooler", "Auto"), ReportData.Service("OldSvc", "Manual"), ReportData.Service("Fax", "Manual"));
                string current = d.Dump(T1, ReportData.Service("Spooler", "Disabled"), ReportData.Service("NewSvc", "Auto"), ReportData.Service("Fax", "Manual"));
                d.EventFile("System", TModified, TModified,
                    ReportData.Event(7040, TModified, "Service Control Manager", "DOM\\alice", "Spooler", "auto start", "disabled"));

                CTaskInfo ti = new CTaskInfo();
                ti.ServerList.Add(ReportData.Server);
                ti.strLocalSavePath = d.Root;
                ti.bMinimizeNetworkTraffic = false;
                Program.LoadTextFiles();
                WMISnapShot snap = new WMISnapShot(ti);
                snap.lstPathDumps.Add(current);

                WMINotifier notifier = new WMINotifier();
                string report = notifier.BuildReport(snap, ti);

                Assert.Contains("Service://NewSvc[cell next]lavender\"> Optional parameter was added with value: Start Mode: &quot;Auto&quot;", report);
                Assert.Contains("Service://OldSvc[cell next]ivory\"> Optional parameter was removed with value: Start Mode: &quot;Manual&quot;", report);
                Assert.Contains("Service://Spooler[cell next]lavender\">  Start Mode changed from &quot;Auto&quot; to &quot;Disabled&quot;", report);
                Assert.DoesNotContain("Fax", report);
                Assert.Contains("Report summary: 1 objects were created\r\n         1 objects were deleted\r\n         1 attributes were changed", report);
                // Who and when are full-edition columns; this machine has no licence.
                Assert.Contains("cblue[cell start]lavender\"> [not available][cell next]lavender\"> [not available]", report);
                Assert.Equal(ReportData.Server, notifier.m_fsc.strServerName);
                Assert.Equal(T1, notifier.m_fsc.dt_First_Snapshot);
                Assert.Equal(3, notifier.m_fsc.changes.Count);
            }
        }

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
    }
}
