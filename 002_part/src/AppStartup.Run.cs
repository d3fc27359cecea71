using System.Windows.Forms;
using SCMLib;

public static partial class AppStartup
{
    static partial void RunScheduledCheck(string[] args)
    {
        new TaskRunner(new CTaskInfo()).Execute(args);
    }

    static partial void OpenReportWindow(CTaskInfo info, ref Form form)
    {
        form = new ServiceForm(info);
    }
}
