/*
 * Tests the event collector executable by calling its non-public Program.Main through reflection
 * and checking exit codes and output files. The share mode packs a file into a zip. The regular
 * mode reads a profile stored beside the executable and writes gzip-compressed event files per
 * server under the profile's save path. ReadCollectMode reads per-server settings from an ini file
 * in the same folder. Files beside the executable are shared, so they get unique names or are
 * restored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using EllaVanLib;
using SCMLib;
using Xunit;

namespace Security.Tests.EventCollector
{
    // It writes to and collects from this machine's event-log store, as the collection's other tests do: one at a time.
    [Collection("SnapshotReport")]
    public class EventCollectorTests
    {
        private static readonly string ExeDir = Path.GetDirectoryName(typeof(LogCollector).Assembly.Location);

        private static int RunMain(params string[] args)
        {
            // Main takes the argument array as its only parameter, so the array is wrapped in an
            // object array for Invoke.
            MethodInfo main = typeof(LogCollector).Assembly.GetType("Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            return (int)main.Invoke(null, new object[] { args });
        }

        private static string NewDir()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call gets a new, empty
            // folder.
            string dir = Path.Combine(Path.GetTempPath(), "evc" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SharePacksTheFileIntoAZip()
        {
            string dir = NewDir();
            string file = Path.Combine(dir, "report.drs");
            File.WriteAllText(file, "snapshot data");
            string zip = Path.Combine(dir, "report.zip");

            Assert.Equal(0, RunMain("-share", zip, file));

            using (ZipArchive archive = ZipFile.OpenRead(zip))
            using (StreamReader reader = new StreamReader(archive.GetEntry("report.drs").Open()))
                Assert.Equal("snapshot data", reader.ReadToEnd());
        }

        [Fact]
        public void ShareFailsOnAMissingFileAndOnWrongArguments()
        {
            string dir = NewDir();
            // A source file that does not exist gives exit code 20 and leaves no archive; without
            // a source argument the code is 1.
            Assert.Equal(20, RunMain("-share", Path.Combine(dir, "a.zip"), Path.Combine(dir, "missing.drs")));
            Assert.False(File.Exists(Path.Combine(dir, "a.zip")));
            Assert.Equal(1, RunMain("-share", Path.Combine(dir, "a.zip")));
        }

        [Fact]
        public void OtherModesExitWithOneAndAMissingProfileIsReported()
        {
            Assert.Equal(1, RunMain("-unknown"));
            Assert.Equal(1, RunMain("-regular"));
            // A profile name that is given but not found gives -10, unlike the 1 returned when no
            // name is given.
            Assert.Equal(-10, RunMain("-regular", "no_such_profile_" + Guid.NewGuid().ToString("N")));
        }

        [Fact]
        public void RegularCollectsNewEventsOfTheProfileServers()
        {
            // The event-log store follows this variable, which is set to a fresh local folder only
            // when unset, so an existing setting is kept.
            string store = Environment.GetEnvironmentVariable("MONO_EVENTLOG_TYPE");
            if (store == null)
                Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + NewDir());
            string source = "EvcTest" + Guid.NewGuid().ToString("N").Substring(0, 8);
            if (!EventLog.SourceExists(source))
                EventLog.CreateEventSource(source, "System");
            EventLog.WriteEntry(source, "first", EventLogEntryType.Information, 7036);

            string save = NewDir();
            CTaskInfo ti = new CTaskInfo();
            // The padded name shows that server names are trimmed, since the output goes to a
            // folder named localhost.
            ti.ServerList.Add(" localhost ");
            // Names under .invalid never resolve, so this server yields a warnings file instead of
            // events.
            ti.ServerList.Add("unreachable.invalid");
            ti.strLocalSavePath = save;
            ti.bMinimizeNetworkTraffic = false;
            string profile = "evc_" + Guid.NewGuid().ToString("N");
            // RunMain finds the profile by this name in the executable's folder.
            File.WriteAllText(Path.Combine(ExeDir, profile + ".xml"), XmlUtility.Obj2XmlStr(ti));

            Assert.Equal(0, RunMain("-regular", profile));
            string[] first = Directory.GetFiles(Path.Combine(save, "localhost"), "localhost_System_*.evt");
            Assert.Single(first);
            Assert.Contains("7036", ReadEventFile(first[0]));
            string[] warnings = Directory.GetFiles(Path.Combine(save, "unreachable.invalid"), "*_warnings.txt");
            Assert.Contains("not found", File.ReadAllText(warnings[0]));

            // The second run must collect only entries newer than the first run's, so the new file
            // holds 7040 and not 7036.
            EventLog.WriteEntry(source, "second", EventLogEntryType.Information, 7040);
            Assert.Equal(0, RunMain("-regular", profile));
            string[] all = Directory.GetFiles(Path.Combine(save, "localhost"), "localhost_System_*.evt");
            Assert.Equal(2, all.Length);
            string newer = Array.Find(all, f => f != first[0]);
            string lines = ReadEventFile(newer);
            Assert.Contains("EID~7040", lines);
            Assert.DoesNotContain("EID~7036", lines);
        }

        private static string ReadEventFile(string path)
        {
            // Event files are gzip streams of text lines, with fields such as EID~ followed by the
            // event id.
            using (StreamReader reader = new StreamReader(new GZipStream(File.OpenRead(path), CompressionMode.Decompress)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void CollectModeComesFromTheSoftwareConfiguration()
        {
            string ini = Path.Combine(ExeDir, "Software_Configuration.ini");
            string kept = File.Exists(ini) ? File.ReadAllText(ini) : null;
            try
            {
                // Server names match case-insensitively (SRV1 finds srv1), lines starting with #
                // are skipped, and an unlisted server falls back to AgentLess.
                File.WriteAllText(ini, "# comment\nsrv1=AgentOn\nsrv2=NoAgentOff\n");
                Assert.Equal(LogCollector.CollectMode.Agent, LogCollector.ReadCollectMode("SRV1", true));
                Assert.Equal(LogCollector.CollectMode.NoAgent, LogCollector.ReadCollectMode("srv2", true));
                Assert.Equal(LogCollector.CollectMode.AgentLess, LogCollector.ReadCollectMode("other", true));
            }
            finally
            {
                // Puts the ini back as it was, or removes it if this test created it.
                if (kept != null) File.WriteAllText(ini, kept); else File.Delete(ini);
            }
        }
    }
}
