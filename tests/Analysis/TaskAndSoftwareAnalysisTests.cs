/*
 * Checks that scheduled task and installed software changes take their who and when from the Task
 * Scheduler and Application events. Analyse builds the snapshots and both event logs for one case,
 * runs SnapshotAnalysis, and returns the changes read back. AssertAttributed then checks the
 * task's change type and both attributions. The two facts differ in whether the task is added or
 * removed, in the Task Scheduler event id, and in whether the installer event names the product
 * bare or with its version.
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
using SCMLib.TaskInfo.Version2;
using Xunit;

namespace Security.Tests.Analysis
{
    /// <summary>Scheduled tasks and installed software: who added them comes from the Task Scheduler and installer logs.</summary>
    public class TaskAndSoftwareAnalysisTests
    {
        /// <summary>
        /// InstallTime is one hour after TaskTime. The sessions are taken an hour before the first
        /// and an hour after the second, so both events fall between them.
        /// </summary>
        private static readonly DateTime TaskTime = new DateTime(2024, 7, 1, 8, 0, 0), InstallTime = TaskTime.AddHours(1);

        [Fact]
        public void TaskSchedulerAndInstallerEvents_TellWhoAddedTheTaskAndTheProduct()
        {
            AssertAttributed(Analyse(false, 106, "Foo"), ChangeType.Added);
        }

        [Fact]
        public void TaskSchedulerAndInstallerEvents_TellWhoRemovedTheTaskAndWhoAddedAProductNamedWithItsVersion()
        {
            AssertAttributed(Analyse(true, 141, "Foo v. 1.0"), ChangeType.Removed);
        }

        /// <summary>
        /// Analyses the task Backup (in the snapshot before or after) and the product Foo (added), with a
        /// Task Scheduler event of the given id by DOM\ops and an installer event naming the product by DOM\installer.
        /// </summary>
        private static List<SCChangeElem> Analyse(bool taskBefore, int taskEventId, string productText)
        {
            using (AnalysisData d = new AnalysisData())
            {
                // The same operating system line sits in both snapshots, so it yields no change of
                // its own.
                string os = AnalysisData.Line("Win32_OperatingSystem.Name=\"Windows\"", "CSName", "SRV1", "Caption", "Windows Server");
                string task = AnalysisData.Line("WindowsTask.InternalFlags=0,ItemName='Backup'", "ItemName", "Backup", "ApplicationName", "backup.exe");
                string product = AnalysisData.Line("Win32_Product.Name=\"Foo\"", "Name", "Foo", "Version", "1.0");
                // taskBefore moves Backup between the snapshots: present only before gives a
                // removed task, present only after gives an added one. The product is only in the
                // after snapshot, so it is added in both cases.
                SystemSnapshotFile before = taskBefore ? d.Snapshot("before.sccrf", os, task) : d.Snapshot("before.sccrf", os);
                SystemSnapshotFile after = taskBefore ? d.Snapshot("after.sccrf", os, product) : d.Snapshot("after.sccrf", os, task, product);

                // The event's own user field is empty. The task name and the user sit in two data
                // fields whose keys come from StringResolver.axq, so DOM\ops can only come from
                // the event data.
                EventLogFile tasks = d.EventFile("TaskScheduler", TaskTime, TaskTime,
                    AnalysisData.Event(taskEventId, TaskTime, "", StringResolver.axq(1787414700) + "~\\Backup", StringResolver.axq(1787414737) + "~DOM\\ops"));
                // The channel name is set on the file after it is made, replacing the name it was
                // created with.
                tasks.LogName = "Microsoft-Windows-TaskScheduler/Analytic";
                // 11707 is the installer's event for a completed installation. Its first string is
                // productText, either bare or followed by a version.
                EventLogFile application = d.EventFile("Application", InstallTime, InstallTime,
                    AnalysisData.Event(11707, InstallTime, "DOM\\installer", "STR0~" + productText));

                Configuration conf = new Configuration(EditionType.FullEdition);
                conf.Audit = AuditType.AllSettings;
                List<Error> errors = new List<Error>();
                Accumulator<SCChangeElem> acc = new SnapshotAnalysis(AnalysisData.Server, d.Dir, conf, Globals.Edition, new SidTranslator(new SidResolver()))
                    .AnalyseData(AnalysisData.Session(TaskTime.AddHours(-1), before), AnalysisData.Session(InstallTime.AddHours(1), after, tasks, application), d.Dir, errors);
                Assert.Empty(errors);
                return new List<SCChangeElem>(new ChangesFileReader(new ChangesFile(acc), d.Dir));
            }
        }

        private static void AssertAttributed(List<SCChangeElem> changes, ChangeType taskChange)
        {
            // Single also proves that no second change was produced for Backup.
            SCChangeElem task = changes.Single(c => c.strObjectPath == "Scheduled Task://Backup");
            Assert.Equal(taskChange, task.ctChangeType);
            Assert.Equal("DOM\\ops", task.GetWhoChangedString());
            Assert.Equal(TaskTime, task.when);

            SCChangeElem product = changes.Single(c => c.strObjectPath == "Software://Foo");
            Assert.Equal("DOM\\installer", product.GetWhoChangedString());
            Assert.Equal(InstallTime, product.when);
        }
    }
}
