/*
 * Host example for RepositoryLib: makes a repository folder with two event files of one computer's
 * Security log (one gzip'd as the collector writes them, one plain), lists them through Repository,
 * finds the last stored event, reads each through CompressedFile, parses its name with AdevtFile
 * and its lines with EventLogRecord, and at last hands the files to DataBaseImporter, which needs
 * SQL Server on this machine and reports the failure when none answers.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.IO.Compression;
using System.Text;
using RepositoryLib;

namespace RepositoryExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string dir = args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "RepositoryExample");
            if (args.Length == 0 && Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(Path.Combine(dir, "PC1"));

            DateTime t0 = new DateTime(2024, 3, 1, 8, 0, 0, DateTimeKind.Utc);
            WriteEventFile(Path.Combine(dir, "PC1"), t0, 1, true);
            WriteEventFile(Path.Combine(dir, "PC1"), t0.AddHours(1), 4, false);

            List<string> files = Repository.GetEventLogNames(dir);
            Console.WriteLine("Event files in {0}: {1}", dir, files.Count);
            foreach (string file in files)
            {
                AdevtFile name = new AdevtFile(file);
                Console.WriteLine("{0}: computer {1}, log {2}, records {3}-{4}, {5:u} .. {6:u}",
                    Path.GetFileName(file), name.ComputerName, name.EventLogName,
                    name.StartRecordNumber, name.EndRecordNumber, name.StartDateTime, name.EndDateTime);

                CompressedFile compressed = new CompressedFile(file);
                Console.WriteLine("  gzip'd: {0}", CompressedFile.IsFileCompressed(file));
                string readable = compressed.BeginUsing();
                foreach (string line in File.ReadAllLines(readable, Encoding.UTF8))
                {
                    EventLogRecord rec = EventLogRecord.Parse(line);
                    Console.WriteLine("  #{0} event {1} type {2} at {3:u} by '{4}' on {5} from {6}, strings [{7}]",
                        rec.RecordNumber, rec.EventID, rec.EventType, Repository.DWORDToTime(rec.TimeWritten),
                        rec.Sid, rec.Computer, rec.EventSource, string.Join(", ", rec.Strings));
                }
                compressed.StopUsing();
            }

            Console.WriteLine("Files after {0:u}: {1}", t0.AddMinutes(30), Repository.GetEventLogNames(dir, t0.AddMinutes(30), DateTime.UtcNow).Count);

            uint lastRecord = 0, lastTime = 0;
            Repository.GetLastStoredEvent(dir, "PC1", "Security", ref lastRecord, ref lastTime, true);
            Console.WriteLine("Last stored event of PC1 Security: record {0} at {1:u}", lastRecord, Repository.DWORDToTime(lastTime));

            DataBaseImporter importer = new DataBaseImporter();
            importer.AddLogPaths(files);
            try
            {
                importer.Run(new SqlConnection("Data Source=127.0.0.1,1433;User ID=sa;Password=;Connect Timeout=3"));
                Console.WriteLine("Imported {0} events", importer.TotalRecordsImported);
            }
            catch (SqlException ex)
            {
                Console.WriteLine("Database import: no SQL Server on this machine ({0})", ex.Message);
            }
            return 0;
        }

        /// <summary>
        /// Three events numbered from firstRecord, a minute apart, in the collector's line format.
        /// </summary>
        private static void WriteEventFile(string dir, DateTime start, uint firstRecord, bool gzip)
        {
            string path = Path.Combine(dir, AdevtFile.CreateFileName("PC1", "Security", firstRecord, start, firstRecord + 2, start.AddMinutes(2)));
            Stream stream = File.Create(path);
            if (gzip)
                stream = new GZipStream(stream, CompressionMode.Compress);
            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
            {
                for (uint i = 0; i < 3; i++)
                {
                    writer.WriteLine("EID~{0}#TYPE~{1}#TMWRITTEN~{2:x}#RECNUM~{3}#COMPUTER~PC1#SOURCE~Security#CATEGORY~12#SUBJOSESSID~{4}#STR0~file{3}.txt#STR1~0x{3:x}",
                        4663 + i, i == 1 ? "F" : "S", Repository.TimeToDWORD(start.AddMinutes(i)), firstRecord + i, i == 2 ? "" : "CORP\\alice");
                }
            }
        }
    }
}
