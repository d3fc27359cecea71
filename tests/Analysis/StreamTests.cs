/*
 * Exercises the event-analysis stream types. Accumulator writes changes to a file,
 * ChangesFileReader reads one or several changes files, and AdevtReader and AdevtWriter handle
 * event-line files. Each test works in a temporary AnalysisData directory and checks behaviour at
 * the edges: resetting midway, disposing after close, raw serialized files, unknown file kinds,
 * and calls made before any write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Streams;
using SCMLib.ServerSessions;
using Xunit;

namespace Security.Tests.Analysis
{
    /// <summary>Writing and reading changes and event files.</summary>
    public class StreamTests
    {
        /// <summary>
        /// One timestamp serves every change and event here, since only paths and order are
        /// checked.
        /// </summary>
        private static readonly DateTime T = new DateTime(2024, 6, 1, 10, 0, 0);

        [Fact]
        public void Accumulator_ResetStartsTheFileAgainRewritingTruncatesAndDisposeAfterCloseDoesNothing()
        {
            using (AnalysisData d = new AnalysisData())
            {
                string path = Path.Combine(d.Dir, "c.zip");
                Accumulator<SCChangeElem> acc = new Accumulator<SCChangeElem>(path);
                for (int i = 0; i < 50; i++)
                    acc.Write(ChangesReportTests.Change("Service://" + i, ChangeType.Added, "DOM\\u", T));
                // Reset discards the 50 changes already written, so after Close only the change
                // written afterwards is read back.
                acc.Reset();
                acc.Write(ChangesReportTests.Change("Service://after-reset", ChangeType.Added, "DOM\\u", T));
                acc.Close();
                Assert.Equal(new[] { "Service://after-reset" }, Paths(new ChangesFile(acc), d.Dir));

                // A second accumulator on the same path starts the file over. With nothing
                // written, the file that held after-reset now reads as empty, and the Dispose that
                // follows Close must not throw.
                Accumulator<SCChangeElem> again = new Accumulator<SCChangeElem>(path);
                again.Close();
                again.Dispose();
                Assert.Empty(Paths(new ChangesFile(again), d.Dir));
            }
        }

        /// <summary>
        /// Collects object paths in the reader's order, so callers compare both content and order.
        /// </summary>
        private static List<string> Paths(ChangesFile file, string dir)
        {
            List<string> paths = new List<string>();
            foreach (SCChangeElem e in new ChangesFileReader(file, dir))
                paths.Add(e.strObjectPath);
            return paths;
        }

        [Fact]
        public void ChangesFileReader_ReadsRawFilesAndSkipsUnknownKinds()
        {
            using (AnalysisData d = new AnalysisData())
            {
                using (FileStream fs = File.Create(Path.Combine(d.Dir, "raw.chg")))
                {
                    // The RAW kind is built as consecutive BinaryFormatter objects with no
                    // container around them, and the reader yields them back in order.
                    var bf = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
                    bf.Serialize(fs, ChangesReportTests.Change("Service://R1", ChangeType.Removed, null, T));
                    bf.Serialize(fs, ChangesReportTests.Change("Service://R2", ChangeType.Removed, null, T));
                }
                // Kind 7 matches neither RAW nor RAW_1, so other.chg is passed over without error
                // even though no such file exists. RAW and RAW_1 both read raw.chg, which gives R1
                // and R2 twice.
                List<ChangesFile> files = new List<ChangesFile>
                {
                    new ChangesFile("raw.chg", (int)ChangesFile.EType.RAW),
                    new ChangesFile("other.chg", 7),
                    new ChangesFile("raw.chg", (int)ChangesFile.EType.RAW_1)
                };
                List<string> paths = new List<string>();
                foreach (SCChangeElem e in new ChangesFileReader(files, d.Dir))
                    paths.Add(e.strObjectPath);
                Assert.Equal(new[] { "Service://R1", "Service://R2", "Service://R1", "Service://R2" }, paths);
            }
        }

        [Fact]
        public void AdevtReader_ResetRewindsToTheFirstFile()
        {
            using (AnalysisData d = new AnalysisData())
            {
                string a = Path.Combine(d.Dir, d.EventFile("System", T, T, "EID~1", "EID~2").FileName);
                string b = Path.Combine(d.Dir, d.EventFile("Security", T, T, "EID~3").FileName);
                // The reader chains the two files in list order, so the two System lines come
                // before the Security line.
                AdevtReader reader = new AdevtReader(new List<string> { a, b });
                List<string> first = new List<string>();
                while (reader.MoveNext())
                    first.Add(reader.Current);
                // Reset returns to the first line of the first file, so a second pass yields the
                // same three lines.
                reader.Reset();
                List<string> second = new List<string>();
                while (reader.MoveNext())
                    second.Add(reader.Current);
                Assert.Equal(new[] { "EID~1", "EID~2", "EID~3" }, first);
                Assert.Equal(first, second);
            }
        }
        [Fact]
        public void AdevtWriter_FlushAndResetBeforeAWriteAndRepeatedResetsDoNothing()
        {
            using (AnalysisData d = new AnalysisData())
            {
                string path = Path.Combine(d.Dir, "w.evt");
                AdevtWriter writer = new AdevtWriter(path);
                // Flush and Reset are called before any line exists and must leave the writer
                // usable. The file is then read with no Close call, so the two writes must already
                // be in it, and the repeated Resets must neither drop nor duplicate them.
                writer.Flush();
                writer.Reset();
                writer.Write("EID~7040");
                writer.Write("EID~7045");
                writer.Reset();
                writer.Reset();
                List<string> lines = new List<string>();
                foreach (string line in new AdevtReader(path))
                    lines.Add(line);
                Assert.Equal(new[] { "EID~7040", "EID~7045" }, lines);
            }
        }
    }
}
