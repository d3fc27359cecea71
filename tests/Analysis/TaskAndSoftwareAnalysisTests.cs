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
        [Fact]
        public void TaskSchedulerAndInstallerEvents_TellWhoAddedTheTaskAndTheProduct()
        {
            using (AnalysisData d = new AnalysisData())
            {
                string os = AnalysisData.Line("Win32_OperatingSystem.Name=\"Windows\"", "CSName", "SRV1", "Caption", "Windows Server");
                SystemSnapshotFile before = d.Snapshot("before.sccrf", os);
                SystemSnapshotFile after = d.Snapshot("after.sccrf", os,
                    AnalysisData.Line("WindowsTask.InternalFlags=0,ItemName='Backup'", "ItemName", "Backup", "ApplicationName", "backup.exe"),
                    AnalysisData.Line("Win32_Product.Name=\"Foo\"", "Name", "Foo", "Version", "1.0"));

                DateTime taskTime = new DateTime(2024, 7, 1, 8, 0, 0), installTime = taskTime.AddHours(1);
                EventLogFile tasks = d.EventFile("TaskScheduler", taskTime, taskTime,
                    AnalysisData.Event(106, taskTime, "", StringResolver.axq(1787414700) + "~\\Backup", StringResolver.axq(1787414737) + "~DOM\\ops"));
                tasks.LogName = "Microsoft-Windows-TaskScheduler/Analytic";
                EventLogFile application = d.EventFile("Application", installTime, installTime,
                    AnalysisData.Event(11707, installTime, "DOM\\installer", "STR0~Foo"));

                Configuration conf = new Configuration(EditionType.FullEdition);
                conf.Audit = AuditType.AllSettings;
                List<Error> errors = new List<Error>();
                Accumulator<SCChangeElem> acc = new SnapshotAnalysis(AnalysisData.Server, d.Dir, conf, Globals.Edition, new SidTranslator(new SidResolver()))
                    .AnalyseData(AnalysisData.Session(taskTime.AddHours(-1), before), AnalysisData.Session(installTime.AddHours(1), after, tasks, application), d.Dir, errors);
                List<SCChangeElem> changes = new List<SCChangeElem>(new ChangesFileReader(new ChangesFile(acc), d.Dir));

                Assert.Empty(errors);
                SCChangeElem task = changes.Single(c => c.strObjectPath == "Scheduled Task://Backup");
                Assert.Equal(ChangeType.Added, task.ctChangeType);
                Assert.Equal("DOM\\ops", task.GetWhoChangedString());
                Assert.Equal(taskTime, task.when);

                SCChangeElem product = changes.Single(c => c.strObjectPath == "Software://Foo");
                Assert.Equal("DOM\\installer", product.GetWhoChangedString());
                Assert.Equal(installTime, product.when);
            }
        }
    }
}
