/*
 * Tests TaskSchedulerReader.EnumerateTaskRecords against jobs written as key=value lines into .job
 * files under the folder that TASK_SCHEDULER_DIR names. Each test points that process-wide
 * variable at its own temporary folder and restores the previous value in finally. This keeps
 * other tests from seeing the folder. A job becomes a record whose ToString holds "#Field~value"
 * pairs, such as the parameters after the program path, the schedule as triggers and a disabled
 * status. A job without a command line yields no record. Asking for any host other than localhost
 * throws.
 */
using System;
using System.IO;
using System.Linq;
using SCMLib.DataCollecting;
using Xunit;

namespace Security.Tests.CollectionRun
{
    /// <summary>
    /// Every test class marked with this collection name runs one at a time. Their changes to
    /// TASK_SCHEDULER_DIR and other shared settings therefore never overlap.
    /// </summary>
    [CollectionDefinition("TaskSchedulerStore", DisableParallelization = true)]
    public class TaskSchedulerStoreCollection
    {
    }

    /// <summary>
    /// The scheduled-task records of a snapshot, read through the Task Scheduler (stand-in: jobs
    /// kept as files) by TaskSchedulerReader.
    /// </summary>
    [Collection("TaskSchedulerStore")]
    public class TaskStoreTests
    {
        [Fact]
        public void EachJobOfEachFolderBecomesARecordWithItsCommandLineAndSchedule()
        {
            using (TempDir tmp = new TempDir())
            {
                // Saves the old value, which may be null, so that finally can put it back.
                string old = Environment.GetEnvironmentVariable("TASK_SCHEDULER_DIR");
                Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", tmp.Path);
                try
                {
                    // The program path is quoted, so only /full after it is expected as the
                    // parameters.
                    File.WriteAllLines(Path.Combine(tmp.Path, "Backup.job"), new[] { "CommandLine=\"C:\\Tools\\backup.exe\" /full", "Schedule=daily 02:00", "Creator=admin" });
                    // The job sits in a subfolder, so enumeration also walks folders below the
                    // root. Enabled=false is expected to show up as Status~Disabled.
                    File.WriteAllLines(Path.Combine(tmp.Sub("Maint"), "Defrag.job"), new[] { "CommandLine=defrag.exe C:", "Schedule=weekly", "Enabled=false" });

                    // Compares the records through their text. The callback always returns true.
                    string[] records = TaskSchedulerReader.EnumerateTaskRecords("localhost", (m, c, r, p) => true).Select(r => r.ToString()).ToArray();

                    // The root folder's job comes first, then the subfolder's.
                    Assert.Equal(2, records.Length);
                    Assert.Contains("Backup", records[0]);
                    Assert.Contains("#Parameters~/full", records[0]);
                    Assert.Contains("#Triggers~daily 02:00", records[0]);
                    Assert.Contains("Defrag", records[1]);
                    Assert.Contains("#Status~Disabled", records[1]);
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", old);
                }
            }
        }

        [Fact]
        public void AJobWithoutACommandLineIsSkippedAndAnotherComputerCannotBeRead()
        {
            using (TempDir tmp = new TempDir())
            {
                string old = Environment.GetEnvironmentVariable("TASK_SCHEDULER_DIR");
                Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", tmp.Path);
                try
                {
                    // Has a schedule but no CommandLine line, which is enough for the job to be
                    // skipped.
                    File.WriteAllLines(Path.Combine(tmp.Path, "Broken.job"), new[] { "Schedule=daily" });

                    Assert.Empty(TaskSchedulerReader.EnumerateTaskRecords("localhost", (m, c, r, p) => true));
                    // ToList forces the enumeration, so the error for the other host is raised
                    // inside the lambda even if the records are produced lazily.
                    Assert.ThrowsAny<Exception>(() => TaskSchedulerReader.EnumerateTaskRecords("otherhost", (m, c, r, p) => true).ToList());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", old);
                }
            }
        }
    }
}
