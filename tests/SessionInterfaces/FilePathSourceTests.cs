/*
 * Checks FilePathSource, a computer list read from a text file: how its lines become items, when
 * the list it has read is cached and read again, what makes a path invalid and how two sources
 * compare.
 */
using System.Collections.Generic;
using System.IO;
using sessioninterfaces.ComputerCollectionTypes;
using Xunit;

namespace Security.Tests.SessionInterfaces
{
    public class FilePathSourceTests
    {
        [Fact]
        public void ListFileGivesTrimmedNonEmptyLines()
        {
            using (TempDir dir = new TempDir())
            {
                string file = dir.File("servers.txt");
                // " srv1 " is trimmed to "srv1", while "" and "   " give no item, so two items
                // remain.
                File.WriteAllLines(file, new[] { " srv1 ", "", "srv2.corp.local", "   " });
                FilePathSource source = new FilePathSource(file);

                string error;
                Assert.True(source.Validate(out error));
                Assert.Equal(new List<string> { "srv1", "srv2.corp.local" }, source.GetItems(true, false));
                // ToStringEx shows the file name alone, not the full temporary path.
                Assert.Equal("servers.txt", source.ToStringEx());
            }
        }

        [Fact]
        public void CachedListStaysUntilThePathIsSetAgain()
        {
            using (TempDir dir = new TempDir())
            {
                string file = dir.File("servers.txt");
                File.WriteAllText(file, "srv1\n");
                FilePathSource source = new FilePathSource(file);
                Assert.Equal(new List<string> { "srv1" }, source.GetItems(false, false));

                // The file gains a second line, but the list read on the first call is still what
                // comes back.
                File.WriteAllText(file, "srv1\nsrv2\n");
                Assert.Single(source.GetItems(false, false));
                // Setting Path, even to the same value, drops the cached list, so the next call
                // reads both lines.
                source.Path = file;
                Assert.Equal(2, source.GetItems(false, false).Count);
            }
        }

        [Fact]
        public void MissingOrEmptyPathIsInvalid()
        {
            string error;
            Assert.False(new FilePathSource(Path.Combine(Path.GetTempPath(), "no-such-list.txt")).Validate(out error));
            Assert.Contains("not found", error);
            Assert.False(new FilePathSource("").Validate(out error));
            Assert.Equal("Empty string", error);
        }

        [Fact]
        public void SourcesWithTheSamePathInOtherCaseAreEqual()
        {
            FilePathSource a = new FilePathSource("/data/List.txt");
            // Paths are compared without regard to case, and equal sources give equal hash codes.
            Assert.True(a.Equals(new FilePathSource("/DATA/list.txt")));
            Assert.Equal(a.GetHashCode(), new FilePathSource("/DATA/list.txt").GetHashCode());
            // A source of another kind holding the same text is not equal.
            Assert.False(a.Equals(new ComputerNameSource("/data/List.txt")));
        }
    }
}
