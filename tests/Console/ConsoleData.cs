using System;
using System.Collections.Generic;
using System.IO;
using SCMLib;

namespace Security.Tests.Console
{
    /// <summary>
    /// A folder of the test's own holding the Task Scheduler stand-in's jobs (Tasks) and the save
    /// path of the snapshots (Save); the process-wide settings pointing at them are put back after.
    /// </summary>
    internal sealed class ConsoleData : IDisposable
    {
        public readonly string Root = Path.Combine(Path.GetTempPath(), "console-" + Guid.NewGuid().ToString("N"));
        private readonly string oldTasks = Environment.GetEnvironmentVariable("TASK_SCHEDULER_DIR");
        private readonly string oldSavePath = CTaskInfo.strSavePath;

        public ConsoleData()
        {
            Directory.CreateDirectory(Save);
            Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", Tasks);
        }

        public string Tasks
        {
            get { return Path.Combine(Root, "Tasks"); }
        }

        public string Save
        {
            get { return Path.Combine(Root, "Save"); }
        }

        /// <summary>A hand-made snapshot of the server (services with their start modes), as SaveSnapshot writes it.</summary>
        public string Snapshot(string server, DateTime utc, params string[] servicesAndModes)
        {
            Directory.CreateDirectory(Path.Combine(Save, server));
            List<string> lines = new List<string>();
            for (int i = 0; i < servicesAndModes.Length; i += 2)
                lines.Add(SCSnapshot.FormatDumpLine(server, "Win32_Service.Name=\"" + servicesAndModes[i] + "\"", new[] {
                    new KeyValuePair<string, string>("Name", servicesAndModes[i]), new KeyValuePair<string, string>("StartMode", servicesAndModes[i + 1]) }));
            string path = Path.Combine(Path.Combine(Save, server), SCSnapshot.ConstructFileName(utc));
            SCSnapshot.WriteDump(path, lines);
            return path;
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("TASK_SCHEDULER_DIR", oldTasks);
            CTaskInfo.strSavePath = oldSavePath;
            Directory.Delete(Root, true);
        }
    }
}
