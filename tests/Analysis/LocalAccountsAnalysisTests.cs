/*
 * Writes two snapshots of one server and a Security event file, then runs
 * SnapshotAnalysis.AnalyseData over a before session and an after session. The after session
 * carries the event file. The changes are read back from the accumulator with ChangesFileReader.
 * The test checks that the added user, the modified user and the new group member each take their
 * user and time from the matching account event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Impl;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using SCMLib.TaskInfo.Version2;
using Xunit;

namespace Security.Tests.Analysis
{
    /// <summary>Local users and groups: who changed them comes from the Security log's account events.</summary>
    public class LocalAccountsAnalysisTests
    {
        private static string K(int id) { return StringResolver.axq(id); }

        /// <summary>
        /// A local account line whose Disabled value ("True" or "False") is the only difference
        /// between snapshots.
        /// </summary>
        private static string User(string name, string disabled)
        {
            return AnalysisData.Line("Win32_UserAccount.Domain=\"SRV1\",Name=\"" + name + "\"", "Name", name, "Domain", "SRV1", "LocalAccount", "True", "Disabled", disabled);
        }

        /// <summary>
        /// A membership link of a user to Administrators; the Id keeps each link's path distinct,
        /// and the SID is the value the group change shows.
        /// </summary>
        private static string Member(int id, string name, string sid)
        {
            return AnalysisData.Line("Win32_GroupUser.Id=" + id,
                "GroupComponent", "\\\\SRV1\\Win32_Group.Domain=\"SRV1\",Name=\"Administrators\"",
                "PartComponent", "\\\\SRV1\\Win32_UserAccount.Domain=SRV1,Name=" + name + ",SID=" + sid);
        }

        [Fact]
        public void AccountEvents_TellWhoCreatedChangedAndAddedToGroup()
        {
            using (AnalysisData d = new AnalysisData())
            {
                string group = AnalysisData.Line("Win32_Group.Domain=\"SRV1\",Name=\"Administrators\"", "Name", "Administrators", "Domain", "SRV1");
                // Before: alice is enabled and is the only member.
                SystemSnapshotFile before = d.Snapshot("before.sccrf", User("alice", "False"), group, Member(1, "alice", "S-1-5-21-7-7-7-1001"));
                // After: alice is disabled, bob exists, and bob is a second member.
                SystemSnapshotFile after = d.Snapshot("after.sccrf", User("alice", "True"), User("bob", "False"), group,
                    Member(1, "alice", "S-1-5-21-7-7-7-1001"), Member(2, "bob", "S-1-5-21-7-7-7-1002"));

                DateTime created = new DateTime(2024, 4, 2, 9, 0, 0), disabled = created.AddMinutes(3), added = created.AddMinutes(5);
                // The events are a creation of bob by admin, a change to alice by admin2 three
                // minutes later, and bob's SID added to Administrators by admin two minutes after
                // that.
                EventLogFile security = d.EventFile("Security", created, added,
                    AnalysisData.Event(4720, created, "DOM\\admin", K(1787414700) + "~bob"),
                    AnalysisData.Event(4738, disabled, "DOM\\admin2", K(1787414737) + "~alice"),
                    AnalysisData.Event(4732, added, "DOM\\admin", K(1787414746) + "~Administrators", K(1787414737) + "~S-1-5-21-7-7-7-1002"));

                Configuration conf = new Configuration(EditionType.FullEdition);
                conf.Audit = AuditType.AllSettings;
                List<Error> errors = new List<Error>();
                // The sessions start an hour before the first event and an hour after the last, so
                // all three events fall between them.
                Accumulator<SCChangeElem> acc = new SnapshotAnalysis(AnalysisData.Server, d.Dir, conf, Globals.Edition, new SidTranslator(new SidResolver()))
                    .AnalyseData(AnalysisData.Session(created.AddHours(-1), before), AnalysisData.Session(added.AddHours(1), after, security), d.Dir, errors);
                List<SCChangeElem> changes = new List<SCChangeElem>(new ChangesFileReader(new ChangesFile(acc), d.Dir));

                Assert.Empty(errors);
                SCChangeElem newUser = changes.Single(c => c.strObjectPath == "User://bob");
                Assert.Equal(ChangeType.Added, newUser.ctChangeType);
                Assert.Equal("DOM\\admin", newUser.GetWhoChangedString());
                Assert.Equal(created, newUser.when);

                SCChangeElem disabledUser = changes.Single(c => c.strObjectPath == "User://alice");
                Assert.Equal(ChangeType.Modified, disabledUser.ctChangeType);
                Assert.Equal("DOM\\admin2", disabledUser.GetWhoChangedString());

                SCChangeElem groupChange = changes.Single(c => c.strObjectPath == "Group://Administrators");
                // Only the added member shows up, as a Members detail with no old value and bob's
                // SID as the new one.
                SCChangeDetails member = (SCChangeDetails)groupChange.arrDetails.Cast<SCChangeDetails>().Single();
                Assert.Equal("Members", member.strPropName);
                Assert.Null(member.strOldVal);
                Assert.Equal("S-1-5-21-7-7-7-1002", member.strNewVal);
                Assert.Equal("DOM\\admin", groupChange.GetWhoChangedString());
                // The group change's time is the member-added event's time.
                Assert.Equal(added, groupChange.when);
            }
        }
    }
}
