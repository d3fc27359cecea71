/*
 * Covers how DataBaseImporter reacts to a database it cannot reach or to having no files, and how
 * ADChangeSecure turns SIDs into names.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using EllaVanLib;
using RepositoryLib;
using Xunit;

namespace Security.Tests.RepositoryLib
{
    public class DataBaseImporterTests : RepositoryFolder
    {
        [Fact]
        public void RunWithoutServerFailsWithTheSqlError()
        {
            string path = WriteEventFile("", "PC1", "Security", 1, T0, 1, T0, true, "EID~1#TYPE~S#TMWRITTEN~0#RECNUM~1");
            DataBaseImporter importer = new DataBaseImporter();
            importer.AddLogPaths(new[] { path, path });

            // Port 1 on the loopback address with a two-second timeout; the test relies on nothing
            // answering there and expects Run to let the SqlException through unwrapped.
            Assert.Throws<SqlException>(() => importer.Run(new SqlConnection("Data Source=127.0.0.1,1;User ID=sa;Password=;Connect Timeout=2")));
        }

        [Fact]
        public void RunWithoutFilesNeverOpensTheConnection()
        {
            SqlConnection connection = new SqlConnection("Data Source=127.0.0.1,1;User ID=sa;Password=;Connect Timeout=2");
            new DataBaseImporter().Run(connection);
            Assert.Equal(ConnectionState.Closed, connection.State);
            // Null is rejected even with no files queued, so the null check comes before the empty
            // case that returns without opening.
            Assert.Throws<ArgumentNullException>(() => new DataBaseImporter().Run(null));
        }

        [Theory]
        [InlineData("CORP\\alice", "CORP\\alice")]
        [InlineData("", "")]
        [InlineData("S-1-5-21-1111111111-2222222222-3333333333-4444", "")]
        public void AccountNamesPassAndUnresolvableSidsGiveNothing(string sid, string expected)
        {
            Assert.Equal(expected, new ADChangeSecure().GetNameBySID(sid, string.Empty));
        }
    }
}
