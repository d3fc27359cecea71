/*
 * Checks the data files that Program.LoadTextFiles reads into WMINotifier's static tables: omitted
 * paths and objects, property captions, audited classes, known errors and virtual classes. It also
 * checks the rules of SCSnapshot's dump files: the format of a line, finding the previous dump,
 * listing snapshot times and deleting old dumps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.EventAnalysis;
using Xunit;

namespace Security.Tests.SnapshotReport
{
    /// <summary>
    /// The data files Program.LoadTextFiles reads beside the library, and the dump-file rules of
    /// the older snapshot.
    /// </summary>
    // Program.LoadTextFiles fills WMINotifier's static tables; these run one at a time.
    [Collection("SnapshotReport")]
    public class DataFileTests
    {
        [Fact]
        public void LoadTextFiles_ReadsTheDataFilesShippedBesideTheLibrary()
        {
            Program.LoadTextFiles();

            // Omitted paths name a class and a property; omitted objects can name every object of
            // a class with ".*".
            Assert.True(WMINotifier.m_OmitWMIPaths.ContainsKey("Win32_LogicalDisk.FreeSpace"));
            Assert.True(WMINotifier.m_OmitWMIObjects.ContainsKey("Win32_Process.*"));
            // Captions are looked up by lower-cased class.property keys.
            Assert.Equal("Start Mode", WMINotifier.m_WMIPropNames["win32_service.startmode"]);
            // Class names are stored in lower case, and sorting makes the comparison independent
            // of table order.
            Assert.Equal(new[] { "win32_service", "win32_share", "win32_useraccount" }, WMINotifier.m_Parser.GetClassNames().OrderBy(n => n).ToArray());
            Assert.Equal(WMIAuditType.SHARE, WMINotifier.m_Parser.FindAudit("Win32_Share").AuditType);
            // A known error is found by its code, its exception type and its class; GetStrBlock
            // gives the block value stored for it.
            WMIError error = WMINotifier.m_ErrorParser.GetErrorObject("0x800706BA", "COMException", "Win32_Service");
            Assert.Equal("yes", error.GetStrBlock());

            string written = Path.GetTempFileName();
            try
            {
                WMINotifier.m_ClassVirtualizer.PrintToFile(written);
                // The class virtualizer writes one "classname" line per class, Win32_GroupUser
                // among them.
                Assert.Contains("classname Win32_GroupUser", File.ReadAllLines(written));
                // The known errors read back as they were written.
                WMINotifier.m_ErrorParser.PrintToFile(written);
                using (StreamReader reader = new StreamReader(written))
                    Assert.Equal("yes", new WMIErrorParser(reader).GetErrorObject("0x800706BA", "COMException", "Win32_Service").GetStrBlock());
            }
            finally
            {
                File.Delete(written);
            }
        }

        [Fact]
        public void FormatDumpLine_LeavesOutOmittedAndEmptyProperties()
        {
            Program.LoadTextFiles();
            string line = SCSnapshot.FormatDumpLine("SRV1", "Win32_LogicalDisk.DeviceID=\"C:\"",
                new[] { ReportData.P("DeviceID", "C:"), ReportData.P("FreeSpace", "100"), ReportData.P("VolumeName", null), ReportData.P("Size", "200") });

            // The line starts with \\SRV1\ and the escaped object path, then one #Name~Value pair
            // per kept property. FreeSpace is dropped because the omit table lists
            // Win32_LogicalDisk.FreeSpace, and VolumeName is dropped because its value is null,
            // which leaves DeviceID and Size in their given order.
            Assert.Equal("\\\\SRV1\\" + Funcs.EscapeString("Win32_LogicalDisk.DeviceID=\"C:\"", false) + "#DeviceID~C:#Size~200", line);
        }

        [Fact]
        public void DumpFiles_PreviousDumpListingAndPruningWithoutHistory()
        {
            using (ReportData d = new ReportData())
            {
                DateTime t = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);
                string oldest = d.Dump(t);
                string previous = d.Dump(t.AddDays(1));
                string current = d.Dump(t.AddDays(2));
                // A file that is not a dump sits in the folder and must be neither listed nor
                // taken as a dump.
                File.WriteAllText(Path.Combine(d.Dir, "notes.txt"), "x");

                Assert.Equal(previous, SCSnapshot.GetPreviousDump(current));
                // The oldest dump has none before it, so the result is an empty string.
                Assert.Equal(string.Empty, SCSnapshot.GetPreviousDump(oldest));
                // Snapshot times come back oldest first, and notes.txt is not among them.
                Assert.Equal(new[] { t, t.AddDays(1), t.AddDays(2) }, SCSnapshot.GetAvailableSnapshots(d.Dir).ToArray());

                // Without a number of days, only the dump just before the current one is kept
                // besides it.
                SCSnapshot.ManageOldDumps(current);

                Assert.False(File.Exists(oldest));
                Assert.True(File.Exists(previous));
                Assert.True(File.Exists(current));
            }
        }

        [Fact]
        public void DumpFiles_PruningKeepsTheDaysOfHistory()
        {
            using (ReportData d = new ReportData())
            {
                DateTime t = new DateTime(2024, 3, 1, 0, 0, 0, DateTimeKind.Utc);
                string old = d.Dump(t);
                string recent = d.Dump(t.AddDays(20));
                d.Dump(t.AddDays(30));
                string current = d.Dump(t.AddDays(40));

                // With 31 days, the dumps at day 20 and day 30 are within 31 days of day 40 and
                // stay, while the one at day 0, 40 days back, is deleted.
                SCSnapshot.ManageOldDumps(current, 31);

                Assert.False(File.Exists(old));
                Assert.True(File.Exists(recent));
            }
        }
    }
}
