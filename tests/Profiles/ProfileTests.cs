/*
 * Tests how profiles are read from command lines and from files in three format versions, and how
 * they become Version2 objects and are written back. TaskInfoLoader handles files, profile names
 * and Version0 command lines. CmdLineParser generates and parses the scheduled command line of the
 * console's CTaskInfo. Older files are built with their own types and serializers, so the loader
 * must detect the version and convert fields, such as the Version1 monitoring flags that become
 * report flags. Bad input is checked for its outcome: null, false or an exception.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using SCMLib;
using SCMLib.ConfigVersion;
using SCMLib.TaskInfo;
using SCMLib.TaskInfo.Version2;
using Xunit;
using V0 = SCMLib.TaskInfo.Version0;
using V1 = SCMLib.TaskInfo.Version1;
using V2 = SCMLib.TaskInfo.Version2;

namespace Security.Tests.Profiles
{
    public class ProfileTests
    {
        private static List<string> Servers(V2.CTaskInfo ti)
        {
            // GetServers gets a fresh error list that is then dropped; the tests compare only the
            // names.
            return ti.GetServers(new List<SCMLib.ServerSessions.Error>());
        }

        // A Version0 command line becomes a Version2 profile that saves and loads back.
        [Fact]
        public void Version0CommandLineLoadsAsVersion2AndSavesBack()
        {
            using (TempDir dir = new TempDir())
            {
                // Options are separated by semicolons, and the items after -SEVER= up to the next
                // option form the server list, here two names. The save path is URL-escaped and
                // must come back unescaped.
                string line = "-SEVER=localhost;127.0.0.1;-SSERV=localhost;-SPORT=2525;-EMAL=admin@localhost;-HSTP=" + Uri.EscapeDataString(dir.Path);
                V2.CTaskInfo ti = TaskInfoLoader.LoadTaskInfoFromArgs(line);

                Assert.Equal(new[] { "localhost", "127.0.0.1" }, Servers(ti));
                Assert.Equal("localhost", ti.SmtpServer);
                Assert.Equal(2525, ti.SmtpPort);
                Assert.Equal(new[] { "admin@localhost" }, ti.lstAdminAddrs);
                Assert.Equal(dir.Path, ti.strLocalSavePath);

                // A save followed by a load must keep the servers, port and path.
                TaskInfoLoader.SaveToFile(ti, dir.File("p.xml"));
                V2.CTaskInfo back = TaskInfoLoader.LoadFromFile(dir.File("p.xml"));
                Assert.Equal(new[] { "localhost", "127.0.0.1" }, Servers(back));
                Assert.Equal(2525, back.SmtpPort);
                Assert.Equal(dir.Path, back.strLocalSavePath);
            }
        }

        [Fact]
        public void Version1ProfileFileConvertsItsMonitoringFlagsToASetOfReports()
        {
            using (TempDir dir = new TempDir())
            {
                V1.CTaskInfo v1 = new V1.CTaskInfo();
                // The padded " srv2 " must come back trimmed.
                v1.ServerList = new List<string> { "localhost", " srv2 " };
                v1.mi = V1.Mon_Info.miGeneral | V1.Mon_Info.miRegistry;
                v1.SmtpServer = "localhost";
                v1.profileName = "old";
                Config c = new Config();
                c.Version = 1;
                c.DataType = v1.GetType().ToString();
                // Serialized with Mon_Info as an extra type and wrapped in a Config that records
                // version 1 and the full type name, which the loader reads to choose the
                // conversion.
                c.Data = c.WriteData(v1, new XmlSerializer(typeof(V1.CTaskInfo), new[] { typeof(V1.Mon_Info) }));
                Config.WriteConfig(c, dir.File("v1.xml"));

                V2.CTaskInfo ti = TaskInfoLoader.LoadFromFile(dir.File("v1.xml"));

                Assert.Equal(new[] { "localhost", "srv2" }, Servers(ti));
                Assert.Equal("old", ti.profileName);
                Assert.True(ti.Configuration.Audit[ReportFlags.General]);
                Assert.False(ti.Configuration.Audit[ReportFlags.Hardware]);
                // miRegistry stands for six registry reports, each its own flag
                foreach (ReportFlags f in new[] { ReportFlags.RegistryGeneral, ReportFlags.RegistryPatches, ReportFlags.RegistryRemoteDesktop,
                    ReportFlags.RegistrySecurity, ReportFlags.RegistryStartupAutorun, ReportFlags.RegistryWindowsFirewall })
                    Assert.True(ti.Configuration.Audit[f], f.ToString());
                // Seven flags in all, General plus the six registry ones, so nothing else from
                // Version1 turns into a report.
                Assert.Equal(7, ti.Configuration.Audit.Flags.Count);

                TaskInfoLoader.SaveToFile(ti, dir.File("v1.xml"));
                // Saving over the same file writes the Version2 form, and loading it back must
                // give an equal audit set.
                Assert.Equal(ti.Configuration.Audit, TaskInfoLoader.LoadFromFile(dir.File("v1.xml")).Configuration.Audit);
            }
        }

        [Fact]
        public void LegacyVersion0ProfileFileWithoutVersionLoads()
        {
            using (TempDir dir = new TempDir())
            {
                V0.CTaskInfo v0 = new V0.CTaskInfo();
                v0.ServerList = new List<string> { "localhost" };
                v0.lstAdminAddrs = new ArrayList { "a@localhost", "b@localhost" };
                // Written as plain XML of the Version0 type with no Config wrapper, so the loader
                // must accept a file without a version.
                Funcs.SaveToXml(v0, dir.File("v0.xml"), typeof(V0.Mon_Info));

                V2.CTaskInfo ti = TaskInfoLoader.LoadFromFile(dir.File("v0.xml"));
                Assert.Equal(new[] { "localhost" }, Servers(ti));
                // The untyped ArrayList of addresses ends as the same two strings in the same
                // order.
                Assert.Equal(new[] { "a@localhost", "b@localhost" }, ti.lstAdminAddrs);
            }
        }

        [Fact]
        public void Version0RemoveOddServersKeepsOnlyTheListedOnes()
        {
            V0.CTaskInfo v0 = new V0.CTaskInfo();
            v0.ServerList = new List<string> { "alpha", "beta", "gamma" };
            // Matching ignores case, the kept entry keeps the list's own spelling, and names found
            // only in the argument ("delta") are not added.
            v0.RemoveOddServers(new List<string> { "BETA", "delta" });
            Assert.Equal(new[] { "beta" }, v0.ServerList);
        }

        [Fact]
        public void ManagedObjectProfileSavesAndLoadsByName()
        {
            // A unique name keeps the test away from real profiles; the file is deleted at the end
            // through the same path lookup.
            string mo = "mo" + Guid.NewGuid().ToString("N");
            V2.CTaskInfo ti = new V2.CTaskInfo();
            ti.profileName = mo;
            ti.SmtpServer = "localhost";
            Assert.True(TaskInfoLoader.SaveFromManagedObject(ti, mo));
            Assert.Equal("localhost", TaskInfoLoader.Load(mo).SmtpServer);
            System.IO.File.Delete(new CmdLineParser(Globals.Edition).GetXmlConfigPath(mo));
        }

        [Fact]
        public void ProfileFilesThatCannotBeReadOrWritten()
        {
            using (TempDir dir = new TempDir())
            {
                System.IO.File.WriteAllText(dir.File("bad.xml"), "not a profile");
                // Unreadable content gives null, while a missing file raises FileNotFoundException
                // instead.
                Assert.Null(TaskInfoLoader.LoadFromFile(dir.File("bad.xml")));
                Assert.Throws<System.IO.FileNotFoundException>(() => TaskInfoLoader.LoadFromFile(dir.File("none.xml")));
                // a file where the profile folder should be: the save fails and says so
                string blocker = "blocker" + Guid.NewGuid().ToString("N");
                // The profile folder is created first so the blocking file can be written inside
                // it.
                System.IO.Directory.CreateDirectory(Funcs.GetXmlPath(Globals.Edition));
                System.IO.File.WriteAllText(System.IO.Path.Combine(Funcs.GetXmlPath(Globals.Edition), blocker), "");
                Assert.False(TaskInfoLoader.SaveFromManagedObject(new V2.CTaskInfo(), blocker + "/p"));
                System.IO.File.Delete(System.IO.Path.Combine(Funcs.GetXmlPath(Globals.Edition), blocker));
            }
        }

        [Fact]
        public void CommandLinesThatAreNotProfiles()
        {
            // Each line is rejected whole: an unknown option, a bare item before the first option,
            // and an option without a value.
            Assert.Null(TaskInfoLoader.LoadTaskInfoFromArgs("-SEVER=localhost;-BOGUS=1"));
            Assert.Null(TaskInfoLoader.LoadTaskInfoFromArgs("stray;-SEVER=localhost"));
            Assert.Null(TaskInfoLoader.LoadTaskInfoFromArgs("-PROF"));
        }

        // The scheduled command line of the console's profile reads back into a profile.
        [Fact]
        public void ScheduledCommandLineReadsBackIntoTheProfile()
        {
            SCMLib.CTaskInfo ti = new SCMLib.CTaskInfo();
            ti.ServerList = new List<string> { "localhost", "127.0.0.2" };
            ti.strSmtpServer = "localhost";
            ti.nSmtpPort = 2525;
            ti.strSmtpPass = "pa ss";
            ti.lstAdminAddrs = new ArrayList { "admin@localhost" };
            ti.strLocalSavePath = "/tmp/save dir";
            ti.bSaveHistory = true;

            string line = CmdLineParser.GenerateCmdLine(ti);
            // A value containing a space is quoted together with its option, so it stays one
            // argument.
            Assert.Contains("\"-SPASS=pa ss\"", line);

            SCMLib.CTaskInfo read = new SCMLib.CTaskInfo();
            // Splits the line into quoted runs or runs without spaces and then strips the quotes,
            // so the quoted option arrives as a single argument.
            string[] args = System.Text.RegularExpressions.Regex.Matches(line, "\"[^\"]*\"|\\S+").Cast<System.Text.RegularExpressions.Match>()
                .Select(m => m.Value.Trim('"')).ToArray();
            Assert.True(CmdLineParser.ParseParams(args, ref read));

            Assert.Equal(ti.ServerList, read.ServerList);
            Assert.Equal(2525, read.nSmtpPort);
            Assert.Equal("pa ss", read.strSmtpPass);
            Assert.Equal(new ArrayList { "admin@localhost" }, read.lstAdminAddrs);
            Assert.Equal("/tmp/save dir", read.strLocalSavePath);
            // history options are full-edition settings: the free edition leaves them as they were
            Assert.False(read.bSaveHistory);
        }

        [Fact]
        public void UnknownOptionLeavesTheProfileUnchanged()
        {
            SCMLib.CTaskInfo ti = new SCMLib.CTaskInfo();
            ti.strSmtpServer = "localhost";
            // ParseParams reports false, and the earlier -SSERV=other is not kept either.
            Assert.False(CmdLineParser.ParseParams(new[] { "-SSERV=other", "-XXXX=1" }, ref ti));
            Assert.Equal("localhost", ti.strSmtpServer);
        }

        [Fact]
        public void FreeEditionDefaultsLeaveOutAccountsDnsAndRegistry()
        {
            AuditType free = AuditType.DefaultSettings(EditionType.FreeEdition);
            // Sorted by enum value so the comparison does not depend on the order of the set.
            Assert.Equal(new[] { ReportFlags.General, ReportFlags.Hardware, ReportFlags.Software, ReportFlags.Startup, ReportFlags.Services, ReportFlags.ScheduledTasks },
                free.Flags.OrderBy(f => f).ToArray());
            // The full edition's default is the whole set, compared with the type's == operator.
            Assert.True(AuditType.DefaultSettings(EditionType.FullEdition) == AuditType.AllSettings);
        }
    }
}
