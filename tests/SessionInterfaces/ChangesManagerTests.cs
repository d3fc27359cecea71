/*
 * Checks that ChangesManager writes change lists with BinaryFormatter, optionally gzipped, reads
 * them back, and finds dump files by the date in their names. Each test gives the manager its own
 * TempDir; file names come either from a plain name plus CHANGES_EXTENSION or from a date plus a
 * kind extension.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using EllaVanLib;
using sessioninterfaces;
using Xunit;
using CM = sessioninterfaces.ChangesManager.ChangesManager;

namespace Security.Tests.SessionInterfaces
{
    public class ChangesManagerTests
    {
        /// <summary>
        /// BinaryFormatter needs Serializable here; the type is declared in the test assembly,
        /// outside sessioninterfaces.
        /// </summary>
        [Serializable]
        public class CallerChange
        {
            public int Id;
        }

        [Fact]
        public void SavedChangesReadBackAndTheFileHoldsOnlyTheSerializedObject()
        {
            using (TempDir dir = new TempDir())
            {
                CM cm = new CM(dir.Path, eSessionProvider.espSCM);
                List<string> changes = new List<string> { "srv1: service Spooler disabled", "srv2: key Run added" };
                // A bare name gets CHANGES_EXTENSION appended, and ReadChanges accepts the same
                // bare name.
                string file = cm.SaveChanges(changes, "dump");

                Assert.Equal(dir.File("dump" + CM.CHANGES_EXTENSION), file);
                Assert.Equal(changes, cm.ReadChanges<List<string>>("dump"));
                MemoryStream expected = new MemoryStream();
                new BinaryFormatter().Serialize(expected, changes);
                // Equal lengths show the file holds the BinaryFormatter output and nothing more,
                // with no header or compression.
                Assert.Equal(expected.Length, new FileInfo(file).Length);
                Assert.False(CM.IsFileCompressed(file));
            }
        }

        [Fact]
        public void ArchivedChangesOfTheCallersOwnTypeAreGZipAndReadBackByFullName()
        {
            using (TempDir dir = new TempDir())
            {
                CM cm = new CM(dir.Path, eSessionProvider.espSCM);
                List<CallerChange> changes = new List<CallerChange> { new CallerChange { Id = 1 }, new CallerChange { Id = 2 } };
                // This name already carries the extension and true asks for gzip; the two-argument
                // ReadChanges reads from the full path returned.
                string file = cm.SaveChanges(changes, "packed.changes", true);

                Assert.True(CM.IsFileCompressed(file));
                Assert.Equal(new[] { 1, 2 }, cm.ReadChanges<List<CallerChange>>(file, string.Empty).ConvertAll(c => c.Id));
            }
        }

        [Fact]
        public void MissingOrUnreadableDumpGivesDefault()
        {
            using (TempDir dir = new TempDir())
            {
                CM cm = new CM(dir.Path, eSessionProvider.espSCM);
                File.WriteAllText(dir.File("bad.changes"), "not a dump");

                // A missing file and content that does not deserialize both give default, null for
                // a list, instead of an exception.
                Assert.Null(cm.ReadChanges<List<string>>("absent"));
                Assert.Null(cm.ReadChanges<List<string>>("bad"));
            }
        }

        [Fact]
        public void AvailableChangesAreTheDatesInTheFileNamesAndFilterByRange()
        {
            using (TempDir dir = new TempDir())
            {
                CM cm = new CM(dir.Path, eSessionProvider.espSCM);
                DateTime d1 = new DateTime(2024, 3, 1, 8, 5, 9).AddTicks(1234567);
                DateTime d2 = new DateTime(2024, 3, 2, 23, 59, 59);
                // Only names built by ConstructChangesFileName with the Adm extension count; the
                // notes file and the .Other.changes file are skipped. d1 keeps its 1234567 ticks
                // through the name.
                File.WriteAllText(dir.File(cm.ConstructChangesFileName(d1, cm.GetChangesFileFullExt("Adm"))), "");
                File.WriteAllText(dir.File(cm.ConstructChangesFileName(d2, cm.GetChangesFileFullExt("Adm"))), "");
                File.WriteAllText(dir.File("notes" + cm.GetChangesFileFullExt("Adm")), "");
                File.WriteAllText(dir.File(AD_Utils.ConstructFileName(d2) + ".Other.changes"), "");

                List<DateTime> dates = cm.GetAvailableChanges(dir.Path, "Adm");
                // Sorted first, since the test does not rely on the order GetAvailableChanges
                // returns.
                dates.Sort();
                Assert.Equal(new List<DateTime> { d1, d2 }, dates);
                // The range excludes its start and includes its end.
                Assert.Equal(new List<DateTime> { d2 }, cm.GetfromDatetoDateChanges(dates, d1, d2));
            }
        }
    }
}
