using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace EllaVanLib.TaskScheduler
{
    /// <summary>
    /// The product's jobs in this machine's Task Scheduler. The scheduler is reached at run time, as
    /// a COM server would be (here the Task Scheduler library "EllaVan.Win32.TaskScheduler" in
    /// stubs.dll); each job keeps the program with its command line, a schedule and the account.
    /// </summary>
    public static partial class CScheduledTaskMaster
    {
        private const string SchedulerType = "EllaVan.Win32.TaskScheduler.TaskService, stubs";
        private static string jobName;

        /// <summary>
        /// The name of the job the next calls work on; by default the running product's code.
        /// </summary>
        public static string GetJobName()
        {
            if (string.IsNullOrEmpty(jobName))
                return string.IsNullOrEmpty(About.productCode) ? "ScheduledTask" : About.productCode;
            return jobName;
        }

        public static void SetJobName(string name)
        {
            jobName = name;
        }

        /// <summary>
        /// Schedules the running program with the command line once a day (enabled or not); false
        /// with the reason in errMsg when the scheduler refuses.
        /// </summary>
        public static bool SetScheduledTaskInfo(string cmdLine, bool enabled, string userName, string password, ref string errMsg)
        {
            return Register(ProgramPath() + " " + cmdLine, "Daily at 00:00", enabled, userName, ref errMsg);
        }

        /// <summary>
        /// Schedules the command every interval minutes from the start, stopping after the
        /// given minutes each day; false with the reason in errMsg when the scheduler refuses.
        /// </summary>
        public static bool SetScheduledTaskInfo(string command, bool enabled, string userName, string password, DateTime start, int intervalMinutes, int durationMinutes, ref string errMsg)
        {
            string schedule = string.Format("Every {0} minutes from {1:yyyy-MM-dd HH:mm} for {2} minutes", intervalMinutes, start, durationMinutes);
            return Register(command, schedule, enabled, userName, ref errMsg);
        }

        /// <summary>
        /// The arguments the job runs the program with; null when there is no such job.
        /// </summary>
        public static string GetScheduledTaskParameters()
        {
            try
            {
                dynamic task = FindTask();
                return task == null ? null : (string)task.Parameters;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.TraceWarning("Cannot read the scheduled task: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Whether the job is enabled; false when there is no such job.
        /// </summary>
        public static bool GetScheduledTaskEnabled()
        {
            try
            {
                dynamic task = FindTask();
                return task != null && (bool)task.Enabled;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Shows the job's settings (command, schedule, enabled) and stores what is changed; false
        /// when the job cannot be read (none scheduled, or no access to the scheduler).
        /// </summary>
        public static bool ShowPages()
        {
            dynamic task;
            try
            {
                task = FindTask();
            }
            catch (Exception)
            {
                return false;
            }
            if (task == null)
                return false;

            using (Form form = new Form())
            {
                TextBox command = new TextBox { Text = task.ApplicationName + " " + task.Parameters, ReadOnly = true, Location = new Point(10, 30), Width = 400 };
                TextBox schedule = new TextBox { Text = task.Schedule, Location = new Point(10, 80), Width = 400 };
                CheckBox enabled = new CheckBox { Text = "Enabled", Checked = task.Enabled, Location = new Point(10, 110) };
                Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(254, 145) };
                Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(335, 145) };
                form.Text = task.Name;
                form.ClientSize = new Size(420, 180);
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.Controls.AddRange(new Control[] {
                    new Label { Text = "Run:", Location = new Point(10, 10), AutoSize = true }, command,
                    new Label { Text = "Schedule:", Location = new Point(10, 60), AutoSize = true }, schedule,
                    enabled, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;
                if (form.ShowDialog() == DialogResult.OK)
                {
                    string err = string.Empty;
                    string cmd = task.Parameters.Length == 0 ? task.ApplicationName : Quote(task.ApplicationName) + " " + task.Parameters;
                    return Register(cmd, schedule.Text, enabled.Checked, task.AccountName, ref err);
                }
            }
            return true;
        }

        private static string ProgramPath()
        {
            Assembly entry = Assembly.GetEntryAssembly();
            return Quote(entry != null ? entry.Location : Application.ExecutablePath);
        }

        private static string Quote(string path)
        {
            return path.IndexOf(' ') == -1 ? path : "\"" + path + "\"";
        }

        private static dynamic OpenRootFolder()
        {
            Type type = Type.GetType(SchedulerType, true);
            dynamic service = Activator.CreateInstance(type);
            return service.RootFolder;
        }

        private static dynamic FindTask()
        {
            dynamic tasks = OpenRootFolder().Tasks;
            for (int i = 0; i < tasks.Count; i++)
            {
                if (string.Equals((string)tasks[i].Name, GetJobName(), StringComparison.OrdinalIgnoreCase))
                    return tasks[i];
            }
            return null;
        }

        private static bool Register(string commandLine, string schedule, bool enabled, string userName, ref string errMsg)
        {
            try
            {
                OpenRootFolder().RegisterTask(GetJobName(), commandLine, schedule, userName ?? string.Empty, enabled);
                return true;
            }
            catch (Exception ex)
            {
                Exception cause = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                errMsg = cause.Message;
                System.Diagnostics.Trace.TraceError("Cannot schedule the task " + GetJobName() + ": " + cause.Message);
                return false;
            }
        }
    }
}
