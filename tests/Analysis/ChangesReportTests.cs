/*
 * Checks that changes from a session's analysed snapshot and from a second changes file of the
 * same session come out of one filter chain already merged, limited to the report period, given a
 * user and trimmed by an omit list. Change and Detail build the elements by hand, and FilterTests
 * reuses them too. ReadReport stacks the two combiners, the time filter, the user stub and the
 * omit filter over a reader of the files. The test then drains the result into a list and asserts
 * on paths, merged values and users.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EllaVanLib.DataBase;
using EllaVanLib.DataBase.SC;
using SCMLib.EventAnalysis.Filters;
using SCMLib.EventAnalysis.Streams;
using SCMLib.Impl;
using SCMLib.ServerSessions;
using SCMLib.ServerSessions.Version0;
using Xunit;

namespace Security.Tests.Analysis
{
    public class ChangesReportTests
    {
        /// <summary>
        /// Who is added only when non-null, so passing null leaves hWhoChanged empty; when is
        /// stamped both on that entry and on the element.
        /// </summary>
        internal static SCChangeElem Change(string path, ChangeType type, string who, DateTime when, params SCChangeDetails[] details)
        {
            SCChangeElem e = new SCChangeElem();
            e.strObjectPath = path;
            e.strObjectType = "Service";
            e.ctChangeType = type;
            if (who != null)
                e.hWhoChanged[who] = when;
            e.when = when;
            e.arrDetails.AddRange(details);
            return e;
        }

        internal static SCChangeDetails Detail(string name, string oldVal, string newVal)
        {
            return new SCChangeDetails(name, oldVal, newVal);
        }

        /// <summary>The report's reading of a session's changes files, as the report builder joins it.</summary>
        internal static List<SCChangeElem> ReadReport(List<ChangesFile> files, string dir, DateTime sessionStart, DateTime from, DateTime to, params string[] omitLines)
        {
            // The list order here is the order handed to FilterChain: both combiners, then the
            // period, user and omit filters.
            List<Filter<SCChangeElem>> filters = new List<Filter<SCChangeElem>>();
            filters.Add(new ModifyCombiner(6000));
            filters.Add(new AddOrRemoveCombiner(6000));
            filters.Add(new TimeFilter(from, to, false));
            filters.Add(new UserStub(sessionStart));
            // ReadLines parses the omit lines, and the profile name and server are given to the
            // filter with them.
            filters.Add(new OmitReportFilter(OmitReportFilter.ReadLines(omitLines), "Profile1", AnalysisData.Server));
            FilterChain<SCChangeElem> chain = new FilterChain<SCChangeElem>(filters);
            ChangesFileReader reader = new ChangesFileReader(files, dir);
            // ReaderToConveyer wraps the file reader, the chain's input conveyer sits over it, and
            // ConveyerToReader turns the result back into a sequence that the List constructor
            // drains.
            return new List<SCChangeElem>(new ConveyerToReader<SCChangeElem>(chain.CreateInputConveyer(new ReaderToConveyer<SCChangeElem>(reader))));
        }

        [Fact]
        public void AnalysedChanges_ReadBackThroughTheReportFilters()
        {
            using (AnalysisData d = new AnalysisData())
            {
                ServerSession current;
                ChangesFile analysed = SnapshotAnalysisTests.Analyse(d, out current, new List<Error>());

                // A later run's changes file for the same session: more on the same objects, one
                // change outside the report period, one the omit list drops.
                DateTime t = SnapshotAnalysisTests.TModified;
                // A second accumulator in the same folder, so the reader finds both files under
                // one dir.
                Accumulator<SCChangeElem> acc = new Accumulator<SCChangeElem>(System.IO.Path.Combine(d.Dir, "later.sccrch"));
                acc.Write(Change("Service://Spooler", ChangeType.Modified, "DOM\\alice", t, Detail("Start Mode", "Disabled", "Manual")));
                acc.Write(Change("Service://NewSvc", ChangeType.Added, "DOM\\dave", SnapshotAnalysisTests.T1, Detail("Path", null, "C:\\new.exe")));
                // Dated 2000, outside the 2024 period, so TimeFilter drops it.
                acc.Write(Change("Service://Ancient", ChangeType.Modified, "DOM\\eve", new DateTime(2000, 1, 1), Detail("Start Mode", "Auto", "Manual")));
                acc.Write(Change("Service://Noise", ChangeType.Modified, "DOM\\eve", t, Detail("Start Mode", "Auto", "Manual")));
                acc.Close();

                List<SCChangeElem> report = ReadReport(new List<ChangesFile> { analysed, new ChangesFile(acc) }, d.Dir,
                    current.StartTime, new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), ",,,,Service://Noise,");

                // Ancient and Noise are gone, and OldSvc comes only from the analysed file.
                Assert.Equal(new[] { "Service://NewSvc", "Service://OldSvc", "Service://Spooler" },
                    report.Select(c => c.strObjectPath).OrderBy(p => p).ToArray());

                SCChangeElem spooler = report.Single(c => c.strObjectPath == "Service://Spooler");
                SCChangeDetails mode = (SCChangeDetails)spooler.arrDetails[0];
                // The single Spooler entry shows the two changes merged with values joined by
                // commas: Auto→Disabled plus Disabled→Manual give "Auto,Disabled" and
                // "Disabled,Manual".
                Assert.Equal("Auto,Disabled", mode.strOldVal);
                Assert.Equal("Disabled,Manual", mode.strNewVal);

                SCChangeElem added = report.Single(c => c.strObjectPath == "Service://NewSvc");
                // The analysed add and the later add of NewSvc are joined, so both details and
                // both users appear.
                Assert.Equal(new[] { "Path", "Start Mode" }, added.arrDetails.Cast<SCChangeDetails>().Select(x => x.strPropName).OrderBy(x => x).ToArray());
                Assert.Equal("DOM\\bob, DOM\\dave", added.GetWhoChangedString());

                SCChangeElem removed = report.Single(c => c.strObjectPath == "Service://OldSvc");
                // The removal carries no user, so UserStub writes the unknown description, and its
                // time is the session start.
                Assert.Equal(LocalizedData.Current.Description_Unknown, removed.GetWhoChangedString());
                Assert.Equal(current.StartTime, removed.when);
            }
        }
    }
}
