/*
 * Runs each change filter on its own over hand-built changes and checks what comes out. Run writes
 * the items into the filter's output conveyer, which feeds a CollectionOutput over a list. The
 * filters covered are the modify and add/remove combiners, the period filter, the user stub, the
 * omit-report and omit-upgrade filters, and the audit filter. Changes are built through
 * ChangesReportTests.Change with the fixed time T, so their times line up with the periods and
 * stamps the asserts expect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib;
using SCMLib.EventAnalysis;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Impl;
using SCMLib.TaskInfo.Version2;
using Xunit;

namespace Security.Tests.Analysis
{
    /// <summary>The rules of the change filters: combiners, audit filters, omit lists.</summary>
    public class FilterTests
    {
        private static readonly DateTime T = new DateTime(2024, 6, 1, 10, 0, 0);

        private static List<T> Run<T>(Filter<T> filter, params T[] items)
        {
            List<T> result = new List<T>();
            OutputConveyer<T> conveyer = filter.CreateOutputConveyer(new CollectionOutput<T>(result));
            foreach (T item in items)
                conveyer.Write(item);
            // Flush runs after the last write so that items the filter still holds reach the list.
            conveyer.Flush();
            return result;
        }

        private static SCChangeElem Change(string path, ChangeType type, string who, params SCChangeDetails[] details)
        {
            return ChangesReportTests.Change(path, type, who, T, details);
        }

        [Fact]
        public void ModifyCombiner_MergesOnlyTheSameUsersChangesOfOneObject()
        {
            // Modify, ctModified and Modified are all treated as modifications; u1's two changes
            // become one with two details, and u2's stays apart because its user differs.
            List<SCChangeElem> result = Run<SCChangeElem>(new ModifyCombiner(100),
                Change("Service://A", ChangeType.Modify, "DOM\\u1", new SCChangeDetails("Start Mode", "Auto", "Manual")),
                Change("Service://A", ChangeType.ctModified, "DOM\\u1", new SCChangeDetails("Path", "a", "b")),
                Change("Service://A", ChangeType.Modified, "DOM\\u2", new SCChangeDetails("Path", "b", "c")));

            Assert.Equal(2, result.Count);
            Assert.Equal(2, result[0].arrDetails.Count);
            Assert.Equal("DOM\\u2", result[1].GetWhoChangedString());
        }

        [Fact]
        public void AddOrRemoveCombiner_JoinsAddsOfOneObjectButNotModifications()
        {
            // Built with no user, then given the not-applicable entry by hand.
            SCChangeElem na = Change("Service://B", ChangeType.Added, null, new SCChangeDetails("Start Mode", null, "Auto"));
            na.hWhoChanged[SCMLib.Properties.Resources.NotApplicable] = T;
            // The Added and Create changes of B join into one with both details and u1 as the
            // user; the Modify change is not joined, so two results remain.
            List<SCChangeElem> result = Run<SCChangeElem>(new AddOrRemoveCombiner(100),
                na,
                Change("Service://B", ChangeType.Create, "DOM\\u1", new SCChangeDetails("Path", null, "x.exe")),
                Change("Service://B", ChangeType.Modify, "DOM\\u1", new SCChangeDetails("Path", "x.exe", "y.exe")));

            Assert.Equal(2, result.Count);
            SCChangeElem added = result.Single(c => c.ctChangeType == ChangeType.Added);
            Assert.Equal(2, added.arrDetails.Count);
            // A real user replaces the "not applicable" stand-in.
            Assert.Equal("DOM\\u1", added.GetWhoChangedString());
        }

        [Fact]
        public void TimeFilter_KeepsChangesInPeriodOrWithADetailInIt()
        {
            // Its only detail carries no time in the period, so it is dropped in both runs.
            SCChangeElem old = Change("Service://Old", ChangeType.Modify, "DOM\\u", new SCChangeDetails("Path", "a", "b"));
            old.when = new DateTime(2000, 1, 1);
            // The change is dated 2000, but its detail is at T, which keeps it.
            SCChangeElem oldWithRecentDetail = Change("Service://Mixed", ChangeType.Modify, "DOM\\u", new SCChangeDetails("Path", "a", "b") { when = T });
            oldWithRecentDetail.when = new DateTime(2000, 1, 1);
            // Has no user and no details; it is kept when the last argument is false and dropped
            // when it is true.
            SCChangeElem nobody = Change("Service://Nobody", ChangeType.Modify, null);
            nobody.when = new DateTime(2000, 1, 1);

            Assert.Equal(new[] { "Service://Mixed", "Service://Nobody" },
                Run<SCChangeElem>(new TimeFilter(T.AddDays(-1), T.AddDays(1), false), old, oldWithRecentDetail, nobody).Select(c => c.strObjectPath));
            Assert.Equal(new[] { "Service://Mixed" },
                Run<SCChangeElem>(new TimeFilter(T.AddDays(-1), T.AddDays(1), true), old, oldWithRecentDetail, nobody).Select(c => c.strObjectPath));
        }

        [Fact]
        public void UserStub_ReplacesSystemAccountAndFillsUnknown()
        {
            // The SYSTEM account is replaced by the unknown description, stamped with the change's
            // own time T rather than the stub's T+1h; other users stay as they are.
            List<SCChangeElem> result = Run<SCChangeElem>(new UserStub(T.AddHours(1)),
                Change("Service://S", ChangeType.Modify, "NT AUTHORITY\\SYSTEM"),
                Change("Service://U", ChangeType.Modify, "DOM\\u"));
            Assert.Equal(LocalizedData.Current.Description_Unknown, result[0].GetWhoChangedString());
            Assert.Equal(T, result[0].hWhoChanged[LocalizedData.Current.Description_Unknown]);
            Assert.Equal("DOM\\u", result[1].GetWhoChangedString());
        }

        [Fact]
        public void OmitReportEntries_DropUsersPropertiesOrWholeChanges()
        {
            // In these lines the second field is a user, the fifth an object path and the sixth a
            // property; "too,few" has too few fields and is not read.
            ICollection<OmitReportEntry> entries = OmitReportFilter.ReadLines(new[] { ",robot,,,,Path", ",,,,Service://C,Description", "too,few" });
            SCChangeElem twoUsers = Change("Service://A", ChangeType.Modify, "DOM\\robot", new SCChangeDetails("Path", "a", "b"));
            twoUsers.hWhoChanged["DOM\\u"] = T;
            // A loses robot and keeps u, and "robot" matches "DOM\\robot". B has only robot, so it
            // goes. The first C loses Description and keeps Path. The second C had only
            // Description, so it goes.
            List<SCChangeElem> result = Run<SCChangeElem>(new OmitReportFilter(entries, "Profile", "SRV"),
                twoUsers,
                Change("Service://B", ChangeType.Modify, "DOM\\robot"),
                Change("Service://C", ChangeType.Modify, "DOM\\u", new SCChangeDetails("Description", "a", "b"), new SCChangeDetails("Path", "a", "b")),
                Change("Service://C", ChangeType.Modify, "DOM\\u", new SCChangeDetails("Description", "a", "b")));

            Assert.Equal(new[] { "Service://A", "Service://C" }, result.Select(c => c.strObjectPath));
            Assert.Equal("DOM\\u", result[0].GetWhoChangedString());
            Assert.Equal("Path", ((SCChangeDetails)result[1].arrDetails.Cast<SCChangeDetails>().Single()).strPropName);
            // The line with too few fields is left out.
            Assert.Equal(2, entries.Count);
        }

        [Fact]
        public void OmitUpgradeFilter_DropsPropertiesTheOlderVersionDidNotCollect()
        {
            ExtChange upgraded = new ExtChange(new SCChangeDetails("Path", "a", "b"));
            upgraded.Change.strObjectType = "Service";
            upgraded.Change.strObjectPath = "Service://A";
            ExtChange both = new ExtChange(new SCChangeDetails("Path", "a", "b"));
            both.Change.arrDetails.Add(new SCChangeDetails("Start Mode", "Auto", "Manual"));
            both.Change.strObjectType = "Service";
            both.Change.strObjectPath = "Service://B";

            // With version 3.0 the Path detail is removed, so A, which had only Path, goes, and B
            // keeps Start Mode.
            List<ExtChange> fromOld = Run<ExtChange>(new OmitUpgradeFilter(new Version(3, 0)), upgraded, both);
            Assert.Equal(new[] { "Service://B" }, fromOld.Select(e => e.Change.strObjectPath));
            Assert.Equal("Start Mode", ((SCChangeDetails)fromOld[0].Change.arrDetails[0]).strPropName);
            // With version 1.0 both changes pass.
            Assert.Equal(2, Run<ExtChange>(new OmitUpgradeFilter(new Version(1, 0)), upgraded, both).Count);
        }

        [Fact]
        public void AuditFilter2_KeepsChangesOfAuditedCategoriesOnly()
        {
            // Only the Services category is audited.
            Configuration conf = new Configuration(EditionType.FullEdition);
            conf.Audit = (AuditType)ReportFlags.Services;
            ExtChange service = new ExtChange(new SCChangeDetails("Start Mode", "a", "b"));
            service.Audit = (AuditType)ReportFlags.Services;
            ExtChange software = new ExtChange(new SCChangeDetails("Version", "1", "2"));
            software.Audit = (AuditType)ReportFlags.Software;
            // Audited as Services, but its rule's flags are Hardware, and the rule decides: the
            // change is dropped.
            ExtChange ruled = new ExtChange(new SCChangeDetails("Start Mode", "a", "b"));
            ruled.Audit = (AuditType)ReportFlags.Services;
            ruled.Rule = new Rule();
            ruled.Rule.flags = (AuditType)ReportFlags.Hardware;

            // Software is not audited, so only the plain service change is left.
            Assert.Equal(new[] { service }, Run<ExtChange>(new AuditFilter2(conf), service, software, ruled));
        }
    }
}
