/*
 * Checks a local server for IIS and turns on an IIS diagnostics registry setting. IsIISInstalled
 * looks for dllhost.exe under the system folder's inetsrv directory. Any error there is logged and
 * reported as false.
 */
using SCMLib.IIS;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

internal sealed class LocalIisChecker : IISChecker
{
    public override bool IsIISInstalled()
    {
        Trace.TraceInformation("The dllhost_executable_path is:");
        try
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"inetsrv\dllhost.exe");
            return File.Exists(path);
        }
        catch (Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
        return false;
    }

    public override void EnableAudit()
    {
        try
        {
            // The registry write runs on a background thread so that a hung command can be
            // abandoned after the wait below.
            Thread thread = new Thread(new ThreadStart(this.SetAuditKey));
            thread.IsBackground = true;
            thread.Start();
            // Always waits the full 30 seconds, even when the thread finishes sooner; a thread
            // still alive after that is aborted.
            Thread.Sleep(new TimeSpan(0, 0, 30));
            if (thread.IsAlive)
            {
                thread.Abort();
            }
        }
        catch (Exception exception)
        {
            Trace.TraceError("Failed to enable IIS IP Chaeck Audit, Exception: " + exception.ToString());
            // Errors are gathered in Warning, one message per line, rather than thrown.
            this.Warning = this.Warning + exception.Message + Environment.NewLine;
        }
    }

    private void SetAuditKey()
    {
        try
        {
            Trace.TraceInformation("Enabeling IIS IP check audit...");
            ProcessStartInfo info = new ProcessStartInfo();
            // Runs REG ADD through cmd to set the DWORD CustomLogRotation under the W3SVC
            // Diagnostics key to 2; /f overwrites an existing value without prompting.
            info.Arguments = @"/c REG ADD HKLM\SYSTEM\CurrentControlSet\Services\W3SVC\Diagnostics /v CustomLogRotation /t Reg_DWORD /d 2 /f";
            info.CreateNoWindow = true;
            info.ErrorDialog = false;
            info.FileName = "CMD";
            info.UseShellExecute = true;
            info.WindowStyle = ProcessWindowStyle.Hidden;
            info.WorkingDirectory = Environment.GetFolderPath(Environment.SpecialFolder.System);
            // The process handle is released at once; the thread does not wait for the command to
            // exit, so "has been set" only means the command was launched.
            using (Process.Start(info))
            {
            }
            Trace.TraceInformation("IIS Ip Audit Key has been set!");
        }
        catch (ThreadAbortException)
        {
            Trace.TraceError("Enable IIS Ip Audit Timeout, So try to kill the thread.");
        }
        catch (Exception exception)
        {
            Trace.TraceError("Failed to enable IIS IP Chaeck Audit, Exception: " + exception.ToString());
            this.Warning = this.Warning + exception.Message + Environment.NewLine;
        }
    }
}
