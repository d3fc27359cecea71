using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using EllaVanLib;
using EllaVanLib.TaskScheduler;
using SCMLib;

/// <summary>
/// The console's start. With the command line the settings window schedules it runs the check
/// (TaskRunner); with "-REPORT" it opens the report window; with none it opens the settings window
/// on the scheduled task's settings (or new ones). The edition comes from the licence.
/// </summary>
public static class AppStartup
{
    public const string ReportSwitch = "-REPORT";

    public static readonly string ProductCode = Globals.ProductCode;
    public static readonly string ProductName = Globals.ProductName;
    public static readonly int ProductId = Globals.ProductId;
    public static readonly int DatabaseVersion = Globals.DBVersion;
    public static readonly LicenseHelper LicenseHelper = new LicenseHelper(ProductCode, ProductName, new string[0], true, false, 1, 0);
    public static readonly bool IsFullVersion = LicenseHelper.CheckLicense();
    /// <summary>Update notices are offered to licensed installations.</summary>
    public static readonly bool UpdateRequested = IsFullVersion;

    [STAThread]
    public static int Main(string[] args)
    {
        CScheduledTaskMaster.SetJobName(ProductName);
        Program.LoadTextFiles();

        if (args.Length > 0 && !string.Equals(args[0], ReportSwitch, StringComparison.OrdinalIgnoreCase))
        {
            new TaskRunner(new CTaskInfo()).Execute(args);
            return 0;
        }

        Application.EnableVisualStyles();
        CTaskInfo info = ReadScheduledTask();
        Form form = args.Length > 0 ? (Form)new ServiceForm(info) : new TaskSettingsForm(info);
        if (!form.IsDisposed)
            Application.Run(form);
        return 0;
    }

    /// <summary>
    /// The settings the scheduled task runs with, read back from its command line; new settings
    /// when no task is scheduled or its command line cannot be read.
    /// </summary>
    public static CTaskInfo ReadScheduledTask()
    {
        CTaskInfo info = new CTaskInfo(true);
        string parameters = CScheduledTaskMaster.GetScheduledTaskParameters();
        if (!string.IsNullOrEmpty(parameters))
        {
            CTaskInfo scheduled = new CTaskInfo(true);
            if (CmdLineParser.ParseParams(SplitCommandLine(parameters), ref scheduled))
            {
                scheduled.bTaskScheduled = CScheduledTaskMaster.GetScheduledTaskEnabled();
                info = scheduled;
            }
        }
        return info;
    }

    /// <summary>
    /// The arguments of a command line: separated by blanks, a quoted part kept whole without its quotes.
    /// </summary>
    public static string[] SplitCommandLine(string commandLine)
    {
        List<string> args = new List<string>();
        StringBuilder arg = new StringBuilder();
        bool quoted = false, any = false;
        foreach (char c in commandLine)
        {
            if (c == '"')
            {
                quoted = !quoted;
                any = true;
            }
            else if (c == ' ' && !quoted)
            {
                if (any)
                    args.Add(arg.ToString());
                arg.Length = 0;
                any = false;
            }
            else
            {
                arg.Append(c);
                any = true;
            }
        }
        if (any)
            args.Add(arg.ToString());
        return args.ToArray();
    }
}
