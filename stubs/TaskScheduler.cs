/*
 * Stand-in for the Task Scheduler (taskschd.dll and its managed interop, V2Interop, with the
 * TaskService / TaskFolder / Task wrapper the code reads it through). This scheduler keeps this
 * machine's jobs as files: a folder of the scheduler is a directory, a job is a "<name>.job" file
 * of "Key=Value" lines (CommandLine, Schedule, and optionally WorkingDirectory, AccountName,
 * Creator, Comment, Enabled, Hidden, Priority, MaxRunTime, IdleWaitMinutes, IdleDeadlineMinutes,
 * LastRunTime, NextRunTime). The root
 * directory is named by the TASK_SCHEDULER_DIR environment setting, or is "Tasks" beside this
 * assembly. Only this machine can be opened; other computers cannot be reached (error 53).
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;

namespace EllaVan.Win32.TaskScheduler
{
    public enum TaskActionType
    {
        Execute = 0,
        ComHandler = 5,
        SendEmail = 6,
        ShowMessage = 7
    }

    public enum TaskState
    {
        Unknown = 0,
        Disabled = 1,
        Queued = 2,
        Ready = 3,
        Running = 4
    }

    public class TaskService : IDisposable
    {
        private readonly bool forceV1;

        public TaskService() : this(null, false)
        {
        }

        public TaskService(string targetServer) : this(targetServer, false)
        {
        }

        public TaskService(string targetServer, bool forceV1)
        {
            // Any computer other than this one fails here with Win32 error 53, whereas the real
            // TaskService connects to the Task Scheduler of a remote machine named by
            // targetServer.
            if (!IsThisMachine(targetServer))
                throw new Win32Exception(53);
            this.forceV1 = forceV1;
        }

        /// <summary>The directory that holds this machine's jobs.</summary>
        public static string StoreDirectory
        {
            get
            {
                string dir = Environment.GetEnvironmentVariable("TASK_SCHEDULER_DIR");
                if (!string.IsNullOrEmpty(dir))
                    return dir;
                return Path.Combine(Path.GetDirectoryName(typeof(TaskService).Assembly.Location), "Tasks");
            }
        }

        /// <summary>Library version: 1.1 for the old interface, 1.2 otherwise.</summary>
        public Version HighestSupportedVersion
        {
            get { return forceV1 ? new Version(1, 1) : new Version(1, 2); }
        }

        public TaskFolder RootFolder
        {
            get
            {
                Directory.CreateDirectory(StoreDirectory);
                return new TaskFolder(StoreDirectory, "\\");
            }
        }

        /// <summary>
        /// Empty in this stub because nothing is held between calls; the real TaskService releases
        /// its connection to the scheduler service here.
        /// </summary>
        public void Dispose()
        {
        }

        private static bool IsThisMachine(string name)
        {
            return string.IsNullOrEmpty(name) || name == "." || string.Equals(name, Environment.MachineName, StringComparison.OrdinalIgnoreCase)
                || string.Equals(name, "localhost", StringComparison.OrdinalIgnoreCase);
        }
    }

    public class TaskFolder
    {
        private readonly string directory;
        private readonly string path;

        internal TaskFolder(string directory, string path)
        {
            this.directory = directory;
            this.path = path;
        }

        public string Name
        {
            get { return path == "\\" ? "\\" : System.IO.Path.GetFileName(directory); }
        }

        public string Path
        {
            get { return path; }
        }

        public TaskCollection Tasks
        {
            get
            {
                string[] files = Directory.GetFiles(directory, "*.job");
                Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                return new TaskCollection(files, this);
            }
        }

        public TaskFolderCollection SubFolders
        {
            get
            {
                List<TaskFolder> folders = new List<TaskFolder>();
                string[] dirs = Directory.GetDirectories(directory);
                Array.Sort(dirs, StringComparer.OrdinalIgnoreCase);
                foreach (string dir in dirs)
                    folders.Add(new TaskFolder(dir, (path == "\\" ? "" : path) + "\\" + System.IO.Path.GetFileName(dir)));
                return new TaskFolderCollection(folders);
            }
        }

        /// <summary>Creates or replaces the job "name" in this folder: its command line, schedule, account and state.</summary>
        public Task RegisterTask(string name, string commandLine, string schedule, string accountName, bool enabled)
        {
            if (string.IsNullOrEmpty(name) || name.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) != -1)
                throw new ArgumentException("Invalid job name: " + name);
            string file = System.IO.Path.Combine(directory, name + ".job");
            File.WriteAllLines(file, new string[] {
                "CommandLine=" + commandLine, "Schedule=" + schedule, "AccountName=" + accountName,
                "Creator=" + Environment.UserName, "Enabled=" + enabled });
            return new Task(file, this);
        }

        /// <summary>Removes the job "name" from this folder; false when there is none.</summary>
        public bool DeleteTask(string name)
        {
            string file = System.IO.Path.Combine(directory, name + ".job");
            if (!File.Exists(file))
                return false;
            File.Delete(file);
            return true;
        }
    }

    /// <summary>
    /// The jobs of a folder; a job is read when it is asked for, so a job file that cannot be
    /// read fails only its own read.
    /// </summary>
    public class TaskCollection
    {
        private readonly string[] files;
        private readonly TaskFolder folder;

        internal TaskCollection(string[] files, TaskFolder folder)
        {
            this.files = files;
            this.folder = folder;
        }

        public int Count
        {
            get { return files.Length; }
        }

        public Task this[int index]
        {
            get { return new Task(files[index], folder); }
        }
    }

    public class TaskFolderCollection
    {
        private readonly List<TaskFolder> folders;

        internal TaskFolderCollection(List<TaskFolder> folders)
        {
            this.folders = folders;
        }

        public int Count
        {
            get { return folders.Count; }
        }

        public TaskFolder this[int index]
        {
            get { return folders[index]; }
        }
    }

    /// <summary>
    /// One job as its file holds it.
    /// </summary>
    public class Task
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly string name;
        private readonly TaskFolder folder;

        internal Task(string file, TaskFolder folder)
        {
            this.name = System.IO.Path.GetFileNameWithoutExtension(file);
            this.folder = folder;
            foreach (string line in File.ReadAllLines(file))
            {
                int eq = line.IndexOf('=');
                if (eq <= 0)
                    continue;
                values[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
            }
            if (!values.ContainsKey("CommandLine"))
                throw new InvalidDataException(string.Format("The job {0} has no command line", file));
        }

        private string Get(string key)
        {
            string v;
            return values.TryGetValue(key, out v) ? v : string.Empty;
        }

        private DateTime GetTime(string key)
        {
            string v = Get(key);
            return v.Length == 0 ? DateTime.MinValue : DateTime.Parse(v, CultureInfo.InvariantCulture);
        }

        public string Name { get { return name; } }
        public string Path { get { return (folder.Path == "\\" ? "" : folder.Path) + "\\" + name; } }
        public TaskFolder Folder { get { return folder; } }

        /// <summary>The program, the command line up to its first blank (or closing quote).</summary>
        public string ApplicationName
        {
            get
            {
                string cmd = Get("CommandLine");
                if (cmd.StartsWith("\""))
                {
                    int end = cmd.IndexOf('"', 1);
                    return end < 0 ? cmd.Substring(1) : cmd.Substring(1, end - 1);
                }
                int blank = cmd.IndexOf(' ');
                return blank < 0 ? cmd : cmd.Substring(0, blank);
            }
        }

        /// <summary>The arguments, the command line after the program.</summary>
        public string Parameters
        {
            get
            {
                string cmd = Get("CommandLine");
                int start = cmd.StartsWith("\"") ? cmd.IndexOf('"', 1) + 1 : cmd.IndexOf(' ');
                return start <= 0 || start >= cmd.Length ? string.Empty : cmd.Substring(start).Trim();
            }
        }

        public string Schedule { get { return Get("Schedule"); } }
        public string WorkingDirectory { get { return Get("WorkingDirectory"); } }
        public string AccountName { get { return Get("AccountName"); } }
        public string Creator { get { return Get("Creator"); } }
        public string Comment { get { return Get("Comment"); } }
        public bool Enabled { get { return Get("Enabled").Length == 0 || bool.Parse(Get("Enabled")); } }
        public bool Hidden { get { return Get("Hidden").Length != 0 && bool.Parse(Get("Hidden")); } }
        public int Priority { get { return Get("Priority").Length == 0 ? 7 : int.Parse(Get("Priority")); } }
        public TimeSpan MaxRunTime { get { return Get("MaxRunTime").Length == 0 ? TimeSpan.FromHours(72) : TimeSpan.Parse(Get("MaxRunTime"), CultureInfo.InvariantCulture); } }
        public int IdleWaitMinutes { get { return Get("IdleWaitMinutes").Length == 0 ? 10 : int.Parse(Get("IdleWaitMinutes")); } }
        public int IdleDeadlineMinutes { get { return Get("IdleDeadlineMinutes").Length == 0 ? 60 : int.Parse(Get("IdleDeadlineMinutes")); } }
        public DateTime LastRunTime { get { return GetTime("LastRunTime"); } }
        public DateTime NextRunTime { get { return Enabled ? GetTime("NextRunTime") : DateTime.MinValue; } }

        public TaskState State
        {
            // This stub only ever gives Ready or Disabled, taken from the Enabled line of the job
            // file, whereas the real Task Scheduler also reports Running and Queued for jobs that
            // are executing or waiting to run.
            get { return Enabled ? TaskState.Ready : TaskState.Disabled; }
        }
    }
}

namespace EllaVan.Win32.TaskScheduler.V2Interop
{
    public interface IAction
    {
        string Id { get; set; }
        TaskActionType Type { get; }
    }

    public interface IExecAction : IAction
    {
    }

    public interface IComHandlerAction : IAction
    {
    }

    public interface IEmailAction : IAction
    {
    }

    public interface IShowMessageAction : IAction
    {
    }

    public interface IActionCollection
    {
        IAction Create(TaskActionType type);
    }

    public interface ITaskDefinition
    {
        IActionCollection Actions { get; }
    }
}
