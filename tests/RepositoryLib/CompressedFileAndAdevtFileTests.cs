/*
 * Checks two repository helpers: CompressedFile, which hands out a readable path for an event file
 * and removes what it made, and AdevtFile, which reads the fields packed into an event file name
 * and orders files by them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RepositoryLib;
using Xunit;

namespace Security.Tests.RepositoryLib
{
    public class CompressedFileTests : RepositoryFolder
    {
        [Fact]
        public void GzippedFileIsReadFromATemporaryCopyThatStopUsingDeletes()
        {
            string path = WriteEventFile("", "PC1", "Security", 1, T0, 2, T0, true, "line one", "line two");
            CompressedFile file = new CompressedFile(path);

            // For a gzip file BeginUsing returns the path of a decompressed copy, so callers must
            // read the returned path, not the original, and call StopUsing afterwards to delete
            // that copy.
            string readable = file.BeginUsing();
            Assert.NotEqual(path, readable);
            Assert.Equal(new[] { "line one", "line two" }, File.ReadAllLines(readable));

            file.StopUsing();
            Assert.False(File.Exists(readable));
            Assert.True(File.Exists(path));
        }

        [Theory]
        [InlineData("line one")]
        [InlineData("\x1f")]
        public void PlainFileIsReadInPlaceAndKept(string content)
        {
            string path = Path.Combine(Dir, "plain.evt");
            File.WriteAllText(path, content);
            CompressedFile file = new CompressedFile(path);

            Assert.Equal(path, file.BeginUsing());
            file.StopUsing();
            Assert.True(File.Exists(path));
        }
    }

    public class AdevtFileTests
    {
        private static readonly DateTime T0 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);

        [Fact]
        public void NameRoundTripsAndEqualsIgnoresCaseOfNamesOnly()
        {
            // Record numbers are eight hex digits and times are Unix seconds: 000000ff gives 255,
            // 1709280000 is T0 and 1709283600 is 3600 seconds later. ToString drops the directory.
            AdevtFile file = new AdevtFile(@"/repo/PC1/PC1_Security_00000001_1709280000_000000ff_1709283600.evt");
            Assert.Equal("PC1_Security_00000001_1709280000_000000ff_1709283600.evt", file.ToString());
            Assert.Equal(new object[] { "PC1", "Security", 1u, T0, 255u, T0.AddHours(1) },
                new object[] { file.ComputerName, file.EventLogName, file.StartRecordNumber, file.StartDateTime, file.EndRecordNumber, file.EndDateTime });

            // Equals ignores the case of computer and log names but compares the numbers, so an
            // end record of 0x100 instead of 0xff breaks equality.
            Assert.True(file.Equals(new AdevtFile("pc1_SECURITY_00000001_1709280000_000000ff_1709283600.evt")));
            Assert.False(file.Equals(new AdevtFile("PC1_Security_00000001_1709280000_00000100_1709283600.evt")));
        }

        [Fact]
        public void FilesSortByStartTime()
        {
            List<AdevtFile> files = new List<AdevtFile>
            {
                new AdevtFile("PC1_Security_00000010_1709290000_00000020_1709290100.evt"),
                new AdevtFile("PC2_System_00000900_1709280000_00000901_1709280001.evt"),
            };
            // Sort orders by start time: PC2 starts at 1709280000, before PC1 at 1709290000,
            // despite its higher record numbers.
            files.Sort();
            Assert.Equal("PC2", files[0].ComputerName);
        }
    }
}
