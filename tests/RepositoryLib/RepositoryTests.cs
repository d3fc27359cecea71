/*
 * Sets up a throwaway folder per test and checks the static Repository helpers that read event and
 * snapshot file names. RepositoryFolder creates its folder in the constructor and deletes it in
 * Dispose, which xUnit calls after each test on a new instance, so tests share no files.
 * WriteEventFile names files through AdevtFile.CreateFileName, which the Repository lookups parse
 * back, so name format and parser are checked together.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using RepositoryLib;
using Xunit;

namespace Security.Tests.RepositoryLib
{
    /// <summary>A fresh folder per test, with helpers that write event files as the collector names them.</summary>
    public abstract class RepositoryFolder : IDisposable
    {
        /// <summary>
        /// A GUID in N format gives 32 hex digits without hyphens, so each test instance gets its
        /// own folder.
        /// </summary>
        protected readonly string Dir = Path.Combine(Path.GetTempPath(), "repotest_" + Guid.NewGuid().ToString("N"));
        protected static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);

        protected RepositoryFolder()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            // Recursive delete; it can throw IOException if a test leaves a file open inside.
            Directory.Delete(Dir, true);
        }

        /// <summary>
        /// sub is a folder under Dir, empty meaning Dir itself. Disposing the StreamWriter closes
        /// the GZipStream and then the file, which writes the gzip trailer; UTF-8 without a BOM
        /// keeps the first bytes equal to the first line.
        /// </summary>
        protected string WriteEventFile(string sub, string computer, string log, uint first, DateTime start, uint last, DateTime end, bool gzip, params string[] lines)
        {
            string dir = Path.Combine(Dir, sub);
            Directory.CreateDirectory(dir);
            string path = Path.Combine(dir, AdevtFile.CreateFileName(computer, log, first, start, last, end));
            Stream stream = File.Create(path);
            if (gzip)
                stream = new GZipStream(stream, CompressionMode.Compress);
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
                foreach (string line in lines)
                    writer.WriteLine(line);
            return path;
        }
    }

    public class RepositoryTests : RepositoryFolder
    {
        [Fact]
        public void LastStoredEventIsTheFileWithTheHighestEndRecordOfThatComputersLog()
        {
            // Only the two Security files of PC1 count, matched regardless of case; System and the
            // unparsable notes file are skipped. The highest end record is 20, so time becomes
            // that file's end time, T0 plus two hours.
            WriteEventFile("PC1", "PC1", "Security", 1, T0, 9, T0.AddMinutes(5), true);
            WriteEventFile("PC1", "pc1", "security", 10, T0.AddHours(1), 20, T0.AddHours(2), true);
            WriteEventFile("PC1", "PC1", "System", 1, T0, 500, T0.AddHours(3), true);
            File.WriteAllText(Path.Combine(Dir, "PC1", "notes_about.evt"), "x");

            uint record = 7, time = 8;
            Repository.GetLastStoredEvent(Dir, "PC1", "Security", ref record, ref time, true);
            Assert.Equal(20u, record);
            Assert.Equal(Repository.TimeToDWORD(T0.AddHours(2)), time);

            uint topRecord = 7, topTime = 8;
            // Without the final true, the same layout leaves record and time at the values passed
            // in.
            Repository.GetLastStoredEvent(Dir, "PC1", "Security", ref topRecord, ref topTime);
            Assert.Equal(new uint[] { 7, 8 }, new[] { topRecord, topTime });
        }

        [Fact]
        public void LastStoredEventLeavesValuesWhenTheFolderIsMissing()
        {
            uint record = 7, time = 8;
            // A missing folder is not an error here, unlike GetEventLogNames below.
            Repository.GetLastStoredEvent(Path.Combine(Dir, "none"), "PC1", "Security", ref record, ref time, true);
            Assert.Equal(new uint[] { 7, 8 }, new[] { record, time });
        }

        [Fact]
        public void EventFileNameRoundTripsWithUnderscoresInTheLogName()
        {
            // 0x1f and 0xabc pad to eight hex digits and T0 plus one day is 1709280000 + 86400 =
            // 1709366400; parsing still recovers a log name containing an underscore and ignores
            // the directory.
            string name = AdevtFile.CreateFileName("PC1", "Directory_Service", 0x1f, T0, 0xabc, T0.AddDays(1));
            Assert.Equal("PC1_Directory_Service_0000001f_1709280000_00000abc_1709366400.evt", name);

            string computer, log; uint first, last; DateTime start, end;
            Repository.ParseEventFileName(Path.Combine("any", name), out computer, out log, out first, out start, out last, out end);
            Assert.Equal(new object[] { "PC1", "Directory_Service", 0x1fu, T0, 0xabcu, T0.AddDays(1) },
                new object[] { computer, log, first, start, last, end });
        }

        [Theory]
        [InlineData("PC1_Security_00000001_1709280000_00000003_1709280120.txt")]
        [InlineData("PC1_00000001_1709280000_00000003_1709280120.evt")]
        [InlineData("PC1_Security_0000000g_1709280000_00000003_1709280120.evt")]
        public void ParseEventFileNameRejectsOtherNames(string name)
        {
            string computer, log; uint first, last; DateTime start, end;
            // Rejected: another extension, a missing log name, and g in a hex field.
            Assert.Throws<FormatException>(() => Repository.ParseEventFileName(name, out computer, out log, out first, out start, out last, out end));
        }

        [Fact]
        public void EventLogNamesAreOrderedByStartAndFilteredByOverlap()
        {
            string late = WriteEventFile("", "PC1", "Security", 10, T0.AddHours(2), 20, T0.AddHours(3), true);
            string early = WriteEventFile("", "PC1", "Security", 1, T0, 9, T0.AddHours(1), true);
            string sub = WriteEventFile("PC2", "PC2", "System", 1, T0.AddMinutes(30), 4, T0.AddHours(4), false);
            File.WriteAllText(Path.Combine(Dir, "readme.evt"), "x");

            // Files come back ordered by start, T0, T0+30m, T0+2h, not in write order; the PC2
            // subfolder is searched and readme.evt is skipped.
            Assert.Equal(new List<string> { early, sub, late }, Repository.GetEventLogNames(Dir));
            // A span that only touches the end of the first file and the start of the last.
            Assert.Equal(new List<string> { early, sub, late }, Repository.GetEventLogNames(Dir, T0.AddHours(1), T0.AddHours(2)));
            // One second past the end of early drops it, so a file is kept only if its span meets
            // the bounds, ends included.
            Assert.Equal(new List<string> { sub, late }, Repository.GetEventLogNames(Dir, T0.AddHours(1).AddSeconds(1), T0.AddHours(5)));
            // The _wo_sub variant skips the PC2 subfolder.
            Assert.Equal(new List<string> { late }, Repository.GetEventLogNames_wo_sub(Dir, T0.AddHours(1).AddSeconds(1), T0.AddHours(5)));
            // Bounds given in local time still select early, so they are compared as instants.
            Assert.Equal(new List<string> { early }, Repository.GetEventLogNames_wo_sub(Dir, T0.AddHours(1).ToLocalTime(), T0.AddHours(1).AddSeconds(1).ToLocalTime()));
        }

        [Fact]
        public void EventLogNamesOfAMissingFolderThrow()
        {
            Assert.Throws<DirectoryNotFoundException>(() => Repository.GetEventLogNames(Path.Combine(Dir, "none")));
        }

        [Theory]
        [InlineData(@"C:\dumps\2024-03-01_08-05-09-1234567.dmp", 1234567)]
        [InlineData("2024-3-1-8-5-9-12.dmp", 0)]
        [InlineData("20240301080509.dmp", 0)]
        public void ParseFileNameReadsTheSnapshotTime(string name, long ticks)
        {
            // The last field gives ticks, 1234567 being 0.1234567 s; the final 12 in the second
            // case adds nothing, and fourteen digits with no separators also parse.
            Assert.Equal(new DateTime(2024, 3, 1, 8, 5, 9, DateTimeKind.Utc).AddTicks(ticks), Repository.ParseFileName(name));
        }

        [Theory]
        [InlineData("2024-3-1.dmp")]
        [InlineData("2024-13-1-8-5-9.dmp")]
        public void ParseFileNameRejectsOtherNames(string name)
        {
            // Too few fields, or a month of 13, throw FormatException.
            Assert.Throws<FormatException>(() => Repository.ParseFileName(name));
        }
    }
}
